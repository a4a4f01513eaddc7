/*
 * Per-user settings of the simulated wafer loader live in one synchronized default instance; each
 * property uses its own name through nameof as the stored key, so a rename loses the saved value.
 */
namespace SimulatorWaferloaderRorze.Properties
{
    using System.Configuration;

    /// <summary>The tester to connect to and the lot and wafer the simulated loader brings, stored per user.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Built once at type initialization; Synchronized wraps it so that Default is thread-safe.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            get { return (bool)this[nameof(UpgradeSettings)]; }
            set { this[nameof(UpgradeSettings)] = value; }
        }

        /// <summary>
        /// Loopback by default, so the tester is expected on the same machine until this is
        /// changed.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string IPAddress
        {
            get { return (string)this[nameof(IPAddress)]; }
            set { this[nameof(IPAddress)] = value; }
        }

        /// <summary>
        /// Port 10001 by default; together with IPAddress it names the tester endpoint.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10001")]
        public int Port
        {
            get { return (int)this[nameof(Port)]; }
            set { this[nameof(Port)] = value; }
        }

        /// <summary>
        /// A relative default, so when used as a path it resolves against the current working
        /// directory.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Downloads")]
        public string DownloadDirectory
        {
            get { return (string)this[nameof(DownloadDirectory)]; }
            set { this[nameof(DownloadDirectory)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("LOT1")]
        public string LotID
        {
            get { return (string)this[nameof(LotID)]; }
            set { this[nameof(LotID)] = value; }
        }

        /// <summary>
        /// LotID is text while WaferID is a number; they default to LOT1 and 1.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int WaferID
        {
            get { return (int)this[nameof(WaferID)]; }
            set { this[nameof(WaferID)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PassWaferSize
        {
            get { return (bool)this[nameof(PassWaferSize)]; }
            set { this[nameof(PassWaferSize)] = value; }
        }

        /// <summary>
        /// Defaults to 12; PassWaferSize is a separate flag and is off by default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("12")]
        public int WaferSize
        {
            get { return (int)this[nameof(WaferSize)]; }
            set { this[nameof(WaferSize)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseControlWaferTableSimulator
        {
            get { return (bool)this[nameof(UseControlWaferTableSimulator)]; }
            set { this[nameof(UseControlWaferTableSimulator)] = value; }
        }
    }
}
