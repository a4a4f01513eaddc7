/*
 * Two anisotropic modes with lowercase names; parabolic is zero, so it is the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENAnisotropicMode
    {
        parabolic,
        weickert,
    }
}
