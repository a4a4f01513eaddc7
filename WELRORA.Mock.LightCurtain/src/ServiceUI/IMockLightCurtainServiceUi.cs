using WELRORA.LightCurtain.ServiceUI;

namespace WELRORA.Mock.LightCurtain.ServiceUI
{
    /// <summary>
    /// A simulated light curtain: the maintenance panel interrupts and restores its two beams (the
    /// main one and the redundant one) by hand; the tester uses it as its light curtain.
    /// </summary>
    public interface IMockLightCurtainServiceUi : ILightCurtainServiceUi
    {
        bool IsLightDetected();

        bool IsRedundantLightDetected();

        void SetLightDetected(bool lightDetected);

        void SetRedundantLightDetected(bool lightDetected);
    }
}
