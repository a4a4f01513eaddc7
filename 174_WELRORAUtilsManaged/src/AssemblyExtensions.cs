using System.Reflection;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Shortcuts for reading an assembly's name and version.
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Example of an extension method. Use like this: Assembly.GetExecutingAssembly().Name();
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static string Name ( this Assembly assembly )
        {
            return assembly.GetName ().Name;
        }

        /// <summary>
        /// Example of an extension method. Use like this: Assembly.GetExecutingAssembly().Version();
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static string Version ( this Assembly assembly )
        {
            // Throws if the assembly name has no version.
            return assembly.GetName ().Version.ToString ();
        }
    }
}
