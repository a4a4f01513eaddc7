namespace WELRORA.LightCurtain.ServiceUI
{
    /// <summary>
    /// The light curtain service (ILightCurtainServiceUi) over the two digital inputs (light
    /// detected and its redundant twin) of <see cref="LightCurtain"/>.
    /// </summary>
    public class LightCurtainServiceUi : LightCurtain, ILightCurtainServiceUi
    {
    }
}
