namespace WELRORA.LightCurtain.ServiceUI
{
    /// <summary>
    /// The light curtain as an application service: the main window gives it to the tester, which
    /// turns it on and off (ILightCurtain). Implemented by LightCurtainServiceUi in
    /// WELRORA.LightCurtain.
    /// </summary>
    public partial interface ILightCurtainServiceUi : WELRORA.SigmaInterfaces.ILightCurtain
    {
    }
}
