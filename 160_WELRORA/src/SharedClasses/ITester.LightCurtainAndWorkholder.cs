using WELRORA.LightCurtain.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public partial interface ITester
    {
        // The automation turns the light curtain on for a run and drives the lead frame workholder
        // (clamp, index) through the tester.
        ILightCurtainServiceUi LightCurtain { get; }
        IWorkholderForLeadframes WorkholderForLeadframes { get; }
    }
}
