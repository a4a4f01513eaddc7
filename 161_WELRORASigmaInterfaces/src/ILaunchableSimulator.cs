using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// A simulator of a device that the assembly launcher starts and shows.
    /// </summary>
    [InheritedExport(typeof(ILaunchableSimulator))]
    public interface ILaunchableSimulator : ILaunchableAssemblyBase
    {
    }
}
