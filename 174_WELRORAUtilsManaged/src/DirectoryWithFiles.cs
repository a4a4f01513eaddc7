using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// One base directory plus the resource file names to look for under it.
    /// </summary>
    public struct DirectoryWithFiles
    {
        public string Directory;
        public List<string> Files;

        /// <summary>
        /// Later directories override earlier ones. All existing paths are returned in directory
        /// order, so the caller must let the last match win.
        /// </summary>
        public static List<string> GetAllPaths(IEnumerable<DirectoryWithFiles> directoriesWithFiles, string subPath)
        {
            // Supports overriding of resouce file by the order of directories:
            // 1st resource directory has lowest priority
            // overwriting the same resource file with the following directory,
            // i.e., the last detected will be the one used.
            var allResourcePaths = new List<string>();
            foreach (var directoryWithFiles in directoriesWithFiles)
            {
                string directory = directoryWithFiles.Directory;
                // Missing directories and files are only traced and skipped, never an error.
                if (!System.IO.Directory.Exists(directory))
                {
                    Trace.WriteLine($"Directory '{directory}' does not exist");
                    continue;
                }
                string directory_ = Path.Combine(directory, subPath);
                foreach (var f in directoryWithFiles.Files)
                {
                    var path = Path.Combine(directory_, f);
                    if (!File.Exists(path))
                    {
                        Trace.WriteLine($"File '{f}' does not exist in '{directory_}'");
                        continue;
                    }
                    allResourcePaths.Add(path);
                }
            }

            return allResourcePaths;
        }
    }
}
