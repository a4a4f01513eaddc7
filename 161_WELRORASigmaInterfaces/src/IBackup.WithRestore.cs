using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Used by the customer Extension, this interface is used to enable the hosting extension to backup the Jobdescriptions in an arbitrary blob of data. 
    /// These blobs are then later on (After the Re-Deployment for instance) passAs soon as the extension is instantiated. Before that this instance will not exist.
    /// </summary>
    public interface IBackup : IRestore
    {
        /// <returns>The Binary data to be saved by data by an extension</returns>
        byte[] GetConfiguration();
    }
}
