/*
 * Picks one color channel or All; All is zero, so it is the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENColorChannel
    {
        All,
        Red,
        Green,
        Blue
    }
}
