using System.ComponentModel.Composition;

namespace WELRORA.LightCurtain.ServiceUI
{
    /// <summary>
    /// The light curtain service (ILightCurtainServiceUi) over the two digital inputs (light
    /// detected and its redundant twin) of <see cref="LightCurtain"/>.
    /// The service is resolved from the application container, not found through MEF, so it is
    /// no second ILightCurtain export beside LightCurtain.
    /// </summary>
    [PartNotDiscoverable]
    public class LightCurtainServiceUi : LightCurtain, ILightCurtainServiceUi
    {
    }
}
