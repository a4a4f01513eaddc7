/*
 * Two lowercase threshold modes; max_separability is zero and the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENThresholdMode
    {
        max_separability,
        smooth_histo
    }
}
