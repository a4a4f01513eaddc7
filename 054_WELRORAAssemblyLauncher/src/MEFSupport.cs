/*
 * Builds relative search directories for plugin discovery, anchored at the "Core" folder found in
 * a given directory path. GetDirectoriesWithMethods and GetDirectoriesWithMeasurementForce each
 * pass a fixed list of subdirectories to ConvertToRelativeDirectories. That method counts how many
 * levels up "Core" sits via GetPrefixForPathRelativeToSubdirectory and GetIndex, then keeps only
 * the "<prefix><subdir>\bin\Release" paths that exist. If "Core" is not among the path parts,
 * GetIndex throws and no list is returned.
 */
namespace WELRORA.AssemblyLauncher
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Primitives;
    using System.IO;
    using System.Text;
    using WELRORA.UtilsManaged;
    using System.Diagnostics;
    using WELRORA.UtilsManaged45;

    public static class MEFSupport
    {
        /// <summary>
        /// Returns the position of the first case-insensitive ordinal match, so when "Core" appears
        /// more than once the earliest one decides the prefix.
        /// </summary>
        static int GetIndex(IEnumerable<string> strings, string searchValue)
        {
            int i = 0;
            foreach (string valueInThisList in strings) {
                if (valueInThisList.Equals(searchValue, StringComparison.OrdinalIgnoreCase)) {
                    return i;
                }
                i += 1;
            }
            throw new Exception($"string '{searchValue}' not found in '{strings}'");
        }

        /// <summary>
        /// For "C:\src\Core\App\bin" the parts are [C:, src, Core, App, bin], "Core" is at 2, and 5
        /// - 2 = 3 gives two "..\" steps. That leads from bin back up to Core itself.
        /// </summary>
        static string GetPrefixForPathRelativeToSubdirectory(string currentDirectory, string subDirectory)
        {
            // Splitting on both separators accepts either slash style, but a trailing separator
            // leaves an empty last part and adds one more step.
            string[] directoryParts = currentDirectory.Split('\\', '/');
            int idxSubDirectory = GetIndex(directoryParts, subDirectory);
            int numberOfDirectoriesToSubdirectory = directoryParts.Length - idxSubDirectory;
            var sb = new StringBuilder();
            for (int i = 0; i < numberOfDirectoriesToSubdirectory - 1; i++) {
                sb.Append(@"..\");
            }
            return sb.ToString();
        }

        static List<string> ConvertToRelativeDirectories(string currentDirectory, IEnumerable<string> subDirectories)
        {
            Utils45.LogFunctionCall($"'{currentDirectory}'");

            string prefix = MEFSupport.GetPrefixForPathRelativeToSubdirectory(currentDirectory, "Core");

            List<string> result = new List<string>();
            foreach (var subdirectory in subDirectories) {
                string relativeDirectory = prefix + subdirectory + @"\bin\Release";

                // The check uses a relative path, so it resolves against the process working
                // directory; callers pass that same directory.
                if (Directory.Exists(relativeDirectory)) {
                    result.Add(relativeDirectory);
                }
                else {
                    // Missing directories are only traced and dropped, so the result may be
                    // shorter than the input or empty.
                    Trace.WriteLine("  '" + relativeDirectory + "' does not exist ('" + Path.GetFullPath(relativeDirectory) + "')");
                }
            }
            return result;
        }

        internal static List<string> GetDirectoriesWithMeasurementForce(string currentDirectory)
        {
            Utils45.LogFunctionCall($"'{currentDirectory}'");  
            List<string> list = new List<string>() {
                @"Libraries WELRORA\MeasurementForce",
                @"Libraries WELRORA\MeasurementAOI",
            };
            return ConvertToRelativeDirectories(currentDirectory, list);
        }

        internal static List<string> GetDirectoriesWithMethods(string currentDirectory)
        {
            Utils45.LogFunctionCall($"'{currentDirectory}'"); 
            // This entry is returned as given, without the "Core" prefix or an existence check.
            List<string> result = new List<string>() {
                @"Components\Methods"
            };
            List<string> list = new List<string>() {
                @"Methods\MethodForceGaugeCalibration",
                @"Methods\MethodJigShearCalibration",
                @"Methods\MethodJustRecord",
                @"Methods\MethodPeel",
                @"Methods\MethodPull",
                @"Methods\MethodProbe",
                @"Methods\MethodLoopHeight",
                @"Methods\MethodScriptable",
                @"Methods\MethodShear",
                @"Methods\MethodShearWithScratch",
                @"Methods\MethodWeightCalibration",
                @"Methods\MethodAOI",
            };
            result.AddRange(ConvertToRelativeDirectories(currentDirectory, list));
            return result;
        }
    }
}
