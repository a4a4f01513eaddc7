/*
 * Twelve lowercase color names, with black as zero and so the default value.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENColors
    {
        black,
        white,
        red,
        blue,
        green,
        cyan,
        magenta,
        yellow,
        gray,
        orange,
        coral,
        pink
    }
}
