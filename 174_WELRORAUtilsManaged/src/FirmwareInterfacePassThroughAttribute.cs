using System;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// How the values of an enum marked with <see cref="FirmwareInterfacePassThroughAttribute"/> are shown
    /// when the firmware vocabulary is passed through to the firmware side.
    /// </summary>
    public enum EnumValueDisplayMode
    {
        IndexAndName,
        NameOnly,
        NameAndHex,
        IndexAndNameWithDescription,
    }

    /// <summary>
    /// Marks a type of the firmware interface (protocol enums, message classes) as shared with the firmware.
    /// A pure marker: it carries how the values are shown and whether each value is prefixed with the type name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class FirmwareInterfacePassThroughAttribute : Attribute
    {
        public EnumValueDisplayMode EnumValueDisplayMode { get; set; } = EnumValueDisplayMode.IndexAndName;

        public bool PrefixEachValue { get; set; }
    }
}
