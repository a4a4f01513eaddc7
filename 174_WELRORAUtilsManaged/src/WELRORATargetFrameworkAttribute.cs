using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Names the .NET Framework version ("v4.8") an assembly of the program was built for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class WELRORATargetFrameworkAttribute : Attribute
    {
        public WELRORATargetFrameworkAttribute(string frameworkVersion)
        {
            FrameworkVersion = frameworkVersion;
        }

        public string FrameworkVersion { get; }
    }
}
