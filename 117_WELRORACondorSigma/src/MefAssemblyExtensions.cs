using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Set operations on assemblies and assembly names by simple name, and assembly paths relative to the
    /// program, as the MEF composition (LocalMefUtils, Mef) uses them.
    /// </summary>
    internal static class MefAssemblyExtensions
    {
        /// <summary>True when one of the names has the simple name <paramref name="name"/> (case-insensitive).</summary>
        internal static bool ContainsByName(this IEnumerable<AssemblyName> assemblyNames, string name) =>
            assemblyNames != null && assemblyNames.Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The assembly names whose simple name is not among <paramref name="namesToSubtract"/>.</summary>
        internal static List<AssemblyName> Subtract(this IEnumerable<AssemblyName> assemblyNames, IEnumerable<string> namesToSubtract) =>
            assemblyNames.Where(a => !namesToSubtract.Contains(a.Name, StringComparer.OrdinalIgnoreCase)).ToList();

        /// <summary>The assemblies whose simple name is not among <paramref name="assemblyNamesToSubtract"/>.</summary>
        internal static List<Assembly> Subtract(this IEnumerable<Assembly> assemblies, IEnumerable<AssemblyName> assemblyNamesToSubtract) =>
            assemblies.Where(a => !assemblyNamesToSubtract.ContainsByName(a.GetName().Name)).ToList();

        /// <summary>The assemblies whose AssemblyCompany attribute is <paramref name="companyName"/>.</summary>
        internal static IEnumerable<Assembly> FilterAssemblyByCompanyName(this IEnumerable<Assembly> assemblies, string companyName) =>
            assemblies.Where(a => (Attribute.GetCustomAttribute(a, typeof(AssemblyCompanyAttribute), false) as AssemblyCompanyAttribute)?.Company == companyName);

        /// <summary>Each assembly's file, relative to the program's file <paramref name="absUri"/>.</summary>
        internal static List<string> AssembliesToRelativePaths(this IEnumerable<Assembly> assemblies, Uri absUri) =>
            assemblies.Select(a => Uri.UnescapeDataString(absUri.MakeRelativeUri(new Uri(a.Location)).ToString())
                                      .Replace('/', Path.DirectorySeparatorChar)).ToList();
    }
}
