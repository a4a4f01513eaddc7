using System.ComponentModel.Composition;
using System.Drawing;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Interface providing a quality criterium for determining the best focus. Implementation is optional.
    /// </summary>
    /// <remarks>If no implementation is given, the algorithms that use this interface are using the standard focus quality criterium for determining the focus.</remarks>
    [InheritedExport]
    public interface IFocusApi
    {
        /// <summary>
        /// Higher means sharper for the algorithms that use it.
        /// </summary>
        double GetFocusValue(Bitmap bitmap);
    }
}
