using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A device plug-in of the machine (scanner, wafer table, valve, trigger, ...). The main
    /// window imports every implementer through MEF, initializes it, shows its overview and backs
    /// up its configuration under its Name.
    /// </summary>
    [InheritedExport(typeof(IPeripheral))]
    public interface IPeripheral : ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase
    {
    }
}
