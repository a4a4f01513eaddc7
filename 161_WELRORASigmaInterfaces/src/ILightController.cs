/*
 * Applies a master light intensity and builds a light UI element from a master-light provider.
 */
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    public interface ILightController
    {
        void ApplyMasterLight(double masterLightIntensity);
        UIElement GetUIElementLight(IMasterLightProvider masterLightProvider);

        string LightControllerDescription { get; }
    }
}
