/*
 * Nine lowercase region feature names, with anisometry as zero and default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENFeatures
    {
        anisometry,
        area,
        compactness,
        convexity,
        inner_circle,
        outer_circle,
        phi,
        ra,
        rb   
    }
}
