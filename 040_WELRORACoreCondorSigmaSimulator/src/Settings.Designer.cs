namespace WELRORA.CoreCondorSigmaSimulator {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ContinuouslySendForceMeasurementsEvents {
            get {
                return ((bool)(this["ContinuouslySendForceMeasurementsEvents"]));
            }
            set {
                this["ContinuouslySendForceMeasurementsEvents"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("106")]
        public int versionOfMotorDriverConfigurationFile {
            get {
                return ((int)(this["versionOfMotorDriverConfigurationFile"]));
            }
            set {
                this["versionOfMotorDriverConfigurationFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int SoftwareVersionMajor {
            get {
                return ((int)(this["SoftwareVersionMajor"]));
            }
            set {
                this["SoftwareVersionMajor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int RmuSoftwareVersionMajor {
            get {
                return ((int)(this["RmuSoftwareVersionMajor"]));
            }
            set {
                this["RmuSoftwareVersionMajor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8")]
        public int RmuSoftwareVersionMinor {
            get {
                return ((int)(this["RmuSoftwareVersionMinor"]));
            }
            set {
                this["RmuSoftwareVersionMinor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int RmuProtocolVersionMajor {
            get {
                return ((int)(this["RmuProtocolVersionMajor"]));
            }
            set {
                this["RmuProtocolVersionMajor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RmuProtocolVersionMinor {
            get {
                return ((int)(this["RmuProtocolVersionMinor"]));
            }
            set {
                this["RmuProtocolVersionMinor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int SoftwareVersionMinor {
            get {
                return ((int)(this["SoftwareVersionMinor"]));
            }
            set {
                this["SoftwareVersionMinor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeSettings {
            get {
                return ((bool)(this["UpgradeSettings"]));
            }
            set {
                this["UpgradeSettings"] = value;
            }
        }
    }
}
