/*
 * Callers read LeadframeDetected or wait on the LeadframeDetectedChanged handle. They clamp or
 * release the mask and grippers with a bool.
 */
using System.ComponentModel.Composition;
using System.Threading;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(ILeadframeHandlingModule))]
    public interface ILeadframeHandlingModule
    {
        EventWaitHandle LeadframeDetectedChanged { get; }
        bool LeadframeDetected { get; }
        void ClampMask(bool clamp);
        void ClampGrippers(bool clamp);
    }
}
