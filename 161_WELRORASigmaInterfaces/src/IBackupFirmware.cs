/*
 * Contract that lets firmware be read out and written back as a sequence of FileSpecifier entries.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    public interface IBackupFirmware
    {
        void SetFirmware(IEnumerable<FileSpecifier> fileSpecifiers);
        IEnumerable<FileSpecifier> GetFirmware();
    }
}
