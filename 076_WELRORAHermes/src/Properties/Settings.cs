namespace WELRORA.Hermes.Properties
{
    /// <summary>
    /// User settings of the Hermes plug-in (no settings designer file came with the part); it
    /// only reads the flag that asks to upgrade the settings of an earlier version.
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
    }
}
