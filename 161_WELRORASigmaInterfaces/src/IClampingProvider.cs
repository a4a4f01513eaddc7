/*
 * Switches the clamp on the touchdown tool on or off.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IClampingProvider
    {
        void ClampTouchdownTool(bool clampOn);
    }
}
