/*
 * Eight lowercase shape types, with convex as zero and the default value.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENShapeTypes
    {
        convex,
        ellipse,
        outer_circle,
        inner_circle,
        rectangle1,
        rectangle2,
        inner_rectangle1,
        inner_center
    }
}
