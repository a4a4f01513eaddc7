namespace WELRORA.SigmaInterfaces
{
    using System.ComponentModel.Composition;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Interface for DLLs that have to save an restore files after a deploy. Usually associated with a jig.
    /// </summary>
    public interface IBackupWithFileNames : IBackup, IRestore
    {
        /// <summary>The Default Exension</summary>
        string DefaultExtension { get; }

        /// <returns>The Name of the BackupFile</returns>
        string BackupFileName { get; }
    }
}
