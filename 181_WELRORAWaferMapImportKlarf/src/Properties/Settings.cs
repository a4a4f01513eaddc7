namespace WELRORA.WaferMapImportKlarf.Properties
{
    /// <summary>
    /// User settings of the KLARF import: the bin code table last opened or saved.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPathBinCodesProperties
        {
            get { return ((string)(this["LastPathBinCodesProperties"])); }
            set { this["LastPathBinCodesProperties"] = value; }
        }
    }
}
