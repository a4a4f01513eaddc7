using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The group an optional plug-in assembly is listed under when the main program (117) offers its
    /// optional MEF assemblies for selection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyGroupNameAttribute : Attribute
    {
        public string GroupName { get; }

        public AssemblyGroupNameAttribute(string groupName)
        {
            GroupName = groupName;
        }
    }
}
