using System.Threading;
using System.Windows;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Base contract for the compound assembly containing up to 3 contracts. Ask for an extended contract using:
    ///     proxyInject.Loader(out ILaunchableAssemblyExtended cax) 
    /// See the conract description on how to do this.
    /// </summary>
    public interface ILaunchableAssemblyBase
    {
        /// <summary>
        /// Originally introduced for showing what has been launched.
        /// </summary>
        UIElement UserControl { get; }
        /// <summary>
        /// Display name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Call before use; it can be cancelled.
        /// </summary>
        void Initialize(CancellationToken cancellationToken);
    }
}
