/*
 * Selects the dark or light range; dark is zero, so it is the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENThresholdRange
    {
        dark,
        light
    }
}
