using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// Zip archives of exported automations: the archive holds the files by their names (no
    /// folders); extracting writes them into one folder, replacing files of the same name.
    /// </summary>
    public static class ZipUtils
    {
        public enum ArchiveAction
        {
            /// <summary>A new archive.</summary>
            Create,
            /// <summary>Files added to the archive there is.</summary>
            Update,
        }

        public enum Overwrite
        {
            /// <summary>An existing archive (Create) or entry of the same name (Update) is replaced.</summary>
            Yes,
            /// <summary>An existing archive or entry is an error.</summary>
            No,
        }

        public static void AddToArchive(string archivePathName, List<string> files, ArchiveAction action, Overwrite overwrite, CompressionLevel compression)
        {
            if (action == ArchiveAction.Create && File.Exists(archivePathName))
            {
                if (overwrite == Overwrite.No)
                {
                    throw new IOException("The archive '" + archivePathName + "' exists");
                }
                File.Delete(archivePathName);
            }
            using (ZipArchive archive = ZipFile.Open(archivePathName, action == ArchiveAction.Create ? ZipArchiveMode.Create : ZipArchiveMode.Update))
            {
                foreach (string file in files)
                {
                    string entryName = Path.GetFileName(file);
                    if (action == ArchiveAction.Update)
                    {
                        ZipArchiveEntry existing = archive.GetEntry(entryName);
                        if (existing != null)
                        {
                            if (overwrite == Overwrite.No)
                            {
                                throw new IOException("The archive '" + archivePathName + "' holds '" + entryName + "'");
                            }
                            existing.Delete();
                        }
                    }
                    archive.CreateEntryFromFile(file, entryName, compression);
                }
            }
        }

        public static void Extract(string archivePathName, string directory)
        {
            Directory.CreateDirectory(directory);
            using (ZipArchive archive = ZipFile.OpenRead(archivePathName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    entry.ExtractToFile(Path.Combine(directory, Path.GetFileName(entry.FullName)), true);
                }
            }
        }
    }
}
