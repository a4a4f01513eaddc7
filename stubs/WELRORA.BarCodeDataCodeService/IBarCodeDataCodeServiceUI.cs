// Stand-in for WELRORA.BarCodeDataCodeService.IBarCodeDataCodeServiceUI (bar-code/data-code product, absent from
// the code base): the member that image processing (078) calls. 117 resolves an implementation only when that service runs.
using System.Collections.Generic;

namespace WELRORA.BarCodeDataCodeService
{
    public interface IBarCodeDataCodeServiceUI
    {
        /// <summary>Evaluates the codes read by an image processing run; returns the result text.</summary>
        string GetAnalysysResults(List<string> textElements);
    }
}
