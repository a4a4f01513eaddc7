/*
 * Adds homing, stopping and a width setting to a leadframe module, and MEF exports each
 * implementing class under this contract.
 */
using System.ComponentModel.Composition;


namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IAdjustableLeadframeHandlingModule))]
    public interface IAdjustableLeadframeHandlingModule : ILeadframeHandlingModule
    {
        bool MustBeHomed { get; }
        void Home();
        void SetLeadframeWidth(double width);
        void Stop();
    }    
}
