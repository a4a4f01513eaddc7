/*
 * Contract for indexed air valves that are set or toggled. InheritedExport makes every
 * implementing class a MEF export.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel.Composition;

    [InheritedExport()]
    public interface IAirValve
    {
        void RegisterVacuumDetectSwitchActionProvider(IWaferTableHost vacuumDetectSwitchActionProvider);
        void Apply(int index, bool enable);
        void Toggle(int index);
    }
}
