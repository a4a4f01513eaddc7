/*
 * Holds the wafer loader's per-user settings on ApplicationSettingsBase: the network endpoint, the
 * buffer size, the vacuum and reporting options, and the export and form names. Each property
 * reads and writes the base indexer under its own name. When no stored value exists, the string in
 * DefaultSettingValue is converted to the property's type.
 */
namespace WELRORA.Rorze.WaferLoader.Properties
{
    using System.Configuration;

    /// <summary>The loader link and the loading options, stored per user. The loader connects to the tester's listener.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that access to the settings from several
        /// threads is serialised.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            // The key comes from nameof, so a renamed property still finds its value. The cast
            // unboxes to the declared type, which must match the setting's type.
            get { return (bool)this[nameof(UpgradeSettings)]; }
            set { this[nameof(UpgradeSettings)] = value; }
        }

        /// <summary>
        /// Off by default, so the IPAddress value below is used.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AnyIPAddress
        {
            get { return (bool)this[nameof(AnyIPAddress)]; }
            set { this[nameof(AnyIPAddress)] = value; }
        }

        /// <summary>
        /// The default is the loopback address, which only reaches this machine.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string IPAddress
        {
            get { return (string)this[nameof(IPAddress)]; }
            set { this[nameof(IPAddress)] = value; }
        }

        /// <summary>
        /// The text "10001" becomes the int 10001.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("10001")]
        public int Port
        {
            get { return (int)this[nameof(Port)]; }
            set { this[nameof(Port)] = value; }
        }

        /// <summary>
        /// The vacuum and reporting options below all default to off.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ApplyVacuumToPinsBeforeReceivingWafer
        {
            get { return (bool)this[nameof(ApplyVacuumToPinsBeforeReceivingWafer)]; }
            set { this[nameof(ApplyVacuumToPinsBeforeReceivingWafer)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ApplyVacuumToWorkholderBeforePinsAreDown
        {
            get { return (bool)this[nameof(ApplyVacuumToWorkholderBeforePinsAreDown)]; }
            set { this[nameof(ApplyVacuumToWorkholderBeforePinsAreDown)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SendMeasurementResultsToWaferLoader
        {
            get { return (bool)this[nameof(SendMeasurementResultsToWaferLoader)]; }
            set { this[nameof(SendMeasurementResultsToWaferLoader)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SendIOStatusAsyncToWaferLoader
        {
            get { return (bool)this[nameof(SendIOStatusAsyncToWaferLoader)]; }
            set { this[nameof(SendIOStatusAsyncToWaferLoader)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool KeepTrackOfWafer
        {
            get { return (bool)this[nameof(KeepTrackOfWafer)]; }
            set { this[nameof(KeepTrackOfWafer)] = value; }
        }

        /// <summary>
        /// The default is 65536, which is 64 × 1024.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("65536")]
        public int ReceiveBufferSize
        {
            get { return (int)this[nameof(ReceiveBufferSize)]; }
            set { this[nameof(ReceiveBufferSize)] = value; }
        }

        /// <summary>
        /// Empty strings are the defaults of both names.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ExportFileFormatName
        {
            get { return (string)this[nameof(ExportFileFormatName)]; }
            set { this[nameof(ExportFileFormatName)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FormNameForLotIdWaferId
        {
            get { return (string)this[nameof(FormNameForLotIdWaferId)]; }
            set { this[nameof(FormNameForLotIdWaferId)] = value; }
        }

        /// <summary>
        /// Stored as a plain int; it defaults to 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int WaferTypeSupportValue
        {
            get { return (int)this[nameof(WaferTypeSupportValue)]; }
            set { this[nameof(WaferTypeSupportValue)] = value; }
        }
    }
}
