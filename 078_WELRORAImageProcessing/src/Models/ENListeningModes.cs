/*
 * Five listening modes, with Complete as zero and the default value.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENListeningModes
    {
        Complete,
        Threshold1,
        Threshold2,
        Elips,
        Rectangle
    }
}
