/*
 * Marks a position as belonging to the tool or the camera.
 */
namespace WELRORA.SigmaInterfaces
{
    public enum CameraOrToolPositions
    {
        ToolPosition,
        CameraPosition
    }
}
