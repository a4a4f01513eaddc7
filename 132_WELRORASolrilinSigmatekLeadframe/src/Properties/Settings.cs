namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader.Properties
{
    /// <summary>
    /// User settings of the Sigmatek leadframe loader (no settings designer file came with the part):
    /// the PLC's address, the leadframe type last set up and whether the loader feeds and discharges
    /// magazines. The address defaults to this machine; the PLC's own address is set per machine.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            get => (bool)this[nameof(UpgradeSettings)];
            set => this[nameof(UpgradeSettings)] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("127.0.0.1")]
        public string IPAddress
        {
            get => (string)this[nameof(IPAddress)];
            set => this[nameof(IPAddress)] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string NameOfLastLeadframeParameters
        {
            get => (string)this[nameof(NameOfLastLeadframeParameters)];
            set => this[nameof(NameOfLastLeadframeParameters)] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool SupportsMagazineInfeedDischarge
        {
            get => (bool)this[nameof(SupportsMagazineInfeedDischarge)];
            set => this[nameof(SupportsMagazineInfeedDischarge)] = value;
        }
    }
}
