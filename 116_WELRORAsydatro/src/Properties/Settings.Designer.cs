namespace WELRORA.sydatro.Properties {
    // User settings that the camera program reads and writes.
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDirectory {
            get {
                return ((string)(this["LastDirectory"]));
            }
            set {
                this["LastDirectory"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] WindowPlacement {
            get {
                return ((byte[])(this["WindowPlacement"]));
            }
            set {
                this["WindowPlacement"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastCameraDeviceSelected {
            get {
                return ((string)(this["LastCameraDeviceSelected"]));
            }
            set {
                this["LastCameraDeviceSelected"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::WELRORA.sydatro.LookupTableLastImageQualityParams LookupTableLastImageQualityParams {
            get {
                return ((global::WELRORA.sydatro.LookupTableLastImageQualityParams)(this["LookupTableLastImageQualityParams"]));
            }
            set {
                this["LookupTableLastImageQualityParams"] = value;
            }
        }
    }
}
