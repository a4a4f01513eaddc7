/*
 * Keeps per-user options through ApplicationSettingsBase. Each property reads and writes the
 * settings store under its own name, so renaming a property also renames its stored key. When no
 * user value exists, the DefaultSettingValue string is parsed to the property's type.
 */
using System.Configuration;

namespace WELRORA.SecsGemUsingFabLink.Properties
{
    /// <summary>The SECS/GEM module's user settings (bin codes of the strip maps, export and start options).</summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that access from several threads is
        /// serialized. Changed values stay in memory until Save is called on it.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>The bin codes of the host's maps that mark cells to test, comma separated, in priority order.</summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public string BincodesIncomingMapData
        {
            // The getter's cast expects a string; the default "1" holds a single code, and more
            // are separated by commas.
            get { return (string)this[nameof(BincodesIncomingMapData)]; }
            set { this[nameof(BincodesIncomingMapData)] = value; }
        }

        /// <summary>
        /// A single character with default "T"; the char cast in the getter needs the stored value
        /// to parse to exactly one character.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("T")]
        public char BincodeInspect
        {
            get { return (char)this[nameof(BincodeInspect)]; }
            set { this[nameof(BincodeInspect)] = value; }
        }

        /// <summary>
        /// A single character with default "S", kept apart from BincodeInspect.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("S")]
        public char BincodeNonInspect
        {
            get { return (char)this[nameof(BincodeNonInspect)]; }
            set { this[nameof(BincodeNonInspect)] = value; }
        }

        /// <summary>
        /// A plain integer with default 0; no range is enforced here, so any int can be stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ExportMode
        {
            get { return (int)this[nameof(ExportMode)]; }
            set { this[nameof(ExportMode)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IfOnlineRemoteRecipeStartRequiresApprovalFromHost
        {
            get { return (bool)this[nameof(IfOnlineRemoteRecipeStartRequiresApprovalFromHost)]; }
            set { this[nameof(IfOnlineRemoteRecipeStartRequiresApprovalFromHost)] = value; }
        }

        /// <summary>
        /// Defaults to True, unlike the other flags, which default to False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool MoveToUnloadAutomatically
        {
            get { return (bool)this[nameof(MoveToUnloadAutomatically)]; }
            set { this[nameof(MoveToUnloadAutomatically)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseUserUnitsForForce
        {
            get { return (bool)this[nameof(UseUserUnitsForForce)]; }
            set { this[nameof(UseUserUnitsForForce)] = value; }
        }
    }
}
