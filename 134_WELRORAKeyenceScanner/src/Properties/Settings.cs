/*
 * Keeps the single reader's connection settings per user. They are the address, a command port, an
 * optional separate data socket with its port, and the reader's availability flag.
 */
namespace WELRORA.Keyence.Scanner.Properties
{
    using System.Configuration;

    /// <summary>The reader's connection settings, stored per user.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized on this one shared object.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            // The key is the property name, so renaming a property makes values saved under the
            // old name unreachable.
            get { return (bool)this[nameof(UpgradeSettings)]; }
            set { this[nameof(UpgradeSettings)] = value; }
        }

        /// <summary>
        /// The reader counts as unavailable until this is set to true.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Available
        {
            get { return (bool)this[nameof(Available)]; }
            set { this[nameof(Available)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string IPAddress
        {
            get { return (string)this[nameof(IPAddress)]; }
            set { this[nameof(IPAddress)] = value; }
        }

        /// <summary>
        /// Both ports default to 9004, so the command and data ports are the same unless one of
        /// them is changed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("9004")]
        public int CommandPort
        {
            get { return (int)this[nameof(CommandPort)]; }
            set { this[nameof(CommandPort)] = value; }
        }

        /// <summary>
        /// When false, DataPort is left at its default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseDataSocket
        {
            get { return (bool)this[nameof(UseDataSocket)]; }
            set { this[nameof(UseDataSocket)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("9004")]
        public int DataPort
        {
            get { return (int)this[nameof(DataPort)]; }
            set { this[nameof(DataPort)] = value; }
        }
    }
}
