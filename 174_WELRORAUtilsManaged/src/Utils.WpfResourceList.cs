using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Paths (relative to the assembly's component root, as WPF stores them: lower case, e.g.
        /// "resources/reportgraph.mrt") of the WPF resources of the assembly under resourceDir.
        /// </summary>
        public static List<string> GetListOfWpfResources(Assembly assembly, string resourceDir)
        {
            List<string> resources = new List<string>();
            string prefix = resourceDir.Trim('/').ToLowerInvariant() + "/";
            using (Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
            {
                if (stream == null)
                    return resources;
                using (ResourceReader reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        string name = (string)entry.Key;
                        if (name.StartsWith(prefix, StringComparison.Ordinal))
                            resources.Add(name);
                    }
                }
            }
            return resources;
        }

        /// <summary>
        /// Writes every WPF resource of the assembly under resourceDir into destinationDir; existing
        /// files are kept unless overwrite is set.
        /// </summary>
        public static void CopyAllResourcesToFiles(Assembly assembly, string resourceDir, string destinationDir, bool overwrite)
        {
            string pathToResources = TypeToResourceDirectoryInPackNotation(assembly);
            foreach (string resource in GetListOfWpfResources(assembly, resourceDir))
            {
                ExtractResource(new Uri(pathToResources + resource, UriKind.RelativeOrAbsolute), destinationDir, overwrite);
            }
        }
    }
}
