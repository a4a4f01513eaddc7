/*
 * Two structuring element shapes; Rectangle is zero, so it is the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENStructuringElements
    {
        Rectangle,
        Circle
    }
}
