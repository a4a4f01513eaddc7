// Stand-in for WELRORA.OCR.ServiceUI.IOCRServiceUI (OCR product, absent from the code base): the member that
// image processing (078) calls. The host (117) resolves an implementation only when the OCR service runs.
using System.Collections.Generic;

namespace WELRORA.OCR.ServiceUI
{
    public interface IOCRServiceUI
    {
        /// <summary>Evaluates the texts read by an image processing run; returns the result text.</summary>
        string GetAnalysysResults(List<string> textElements);
    }
}
