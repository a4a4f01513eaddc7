/*
 * Five lowercase subpixel modes; none comes last, so interpolation is the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENSubPixel
    {
        interpolation,
        least_squares,
        least_squares_high,
        least_squares_very_high,
        none
    }
}
