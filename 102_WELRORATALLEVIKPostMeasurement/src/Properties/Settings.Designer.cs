namespace WELRORA.TALLEVIK.PostMeasurement.Properties {
    
    /// <summary>
    /// The user settings of the post-measurement module (the values it saves on every change).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeSettings {
            get {
                return ((bool)(this["UpgradeSettings"]));
            }
            set {
                this["UpgradeSettings"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLocation {
            get {
                return ((string)(this["LastLocation"]));
            }
            set {
                this["LastLocation"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.01")]
        public double TimeInterval {
            get {
                return ((double)(this["TimeInterval"]));
            }
            set {
                this["TimeInterval"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportDirectory {
            get {
                return ((string)(this["ExportDirectory"]));
            }
            set {
                this["ExportDirectory"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ExportToCsv {
            get {
                return ((bool)(this["ExportToCsv"]));
            }
            set {
                this["ExportToCsv"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IncludeMetaData {
            get {
                return ((bool)(this["IncludeMetaData"]));
            }
            set {
                this["IncludeMetaData"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ZeroBasedIndexInputPortToMonitor {
            get {
                return ((int)(this["ZeroBasedIndexInputPortToMonitor"]));
            }
            set {
                this["ZeroBasedIndexInputPortToMonitor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ExportAllAxes {
            get {
                return ((bool)(this["ExportAllAxes"]));
            }
            set {
                this["ExportAllAxes"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KeepOriginalMeasurementFile {
            get {
                return ((bool)(this["KeepOriginalMeasurementFile"]));
            }
            set {
                this["KeepOriginalMeasurementFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("N")]
        public string ForceUnit {
            get {
                return ((string)(this["ForceUnit"]));
            }
            set {
                this["ForceUnit"] = value;
            }
        }
    }
}
