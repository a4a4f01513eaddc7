/*
 * Four lowercase smoothing filter names; deriche1 is zero and the default.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENSmoothFilters
    {
        deriche1,
        deriche2,
        gauss,
        shen
    }
}
