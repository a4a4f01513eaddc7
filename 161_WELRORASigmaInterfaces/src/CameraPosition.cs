/*
 * Enum of camera placements, with None as the default zero value.
 */
namespace WELRORA.SigmaInterfaces
{
    public enum CameraPosition
    {
        None,
        Left,
        Microscope,
        Right
    }
}
