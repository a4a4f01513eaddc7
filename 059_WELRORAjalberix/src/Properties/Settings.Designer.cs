namespace WELRORA.jalberix.Properties {
    // User settings that jalberix reads and writes.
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
        public string CultureInfoName {
            get {
                return ((string)(this["CultureInfoName"]));
            }
            set {
                this["CultureInfoName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("800, 600")]
        public global::System.Drawing.Size BitmapSize {
            get {
                return ((global::System.Drawing.Size)(this["BitmapSize"]));
            }
            set {
                this["BitmapSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastThreshold {
            get {
                return ((double)(this["LastThreshold"]));
            }
            set {
                this["LastThreshold"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.00980665")]
        public double cnvGrForceToNewton {
            get {
                return ((double)(this["cnvGrForceToNewton"]));
            }
            set {
                this["cnvGrForceToNewton"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDirGraphFiles {
            get {
                return ((string)(this["LastDirGraphFiles"]));
            }
            set {
                this["LastDirGraphFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int LastFilterIndexGraphFiles {
            get {
                return ((int)(this["LastFilterIndexGraphFiles"]));
            }
            set {
                this["LastFilterIndexGraphFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AdvancedSelection {
            get {
                return ((bool)(this["AdvancedSelection"]));
            }
            set {
                this["AdvancedSelection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CompanyString {
            get {
                return ((string)(this["CompanyString"]));
            }
            set {
                this["CompanyString"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CompanyLogoLocation {
            get {
                return ((string)(this["CompanyLogoLocation"]));
            }
            set {
                this["CompanyLogoLocation"] = value;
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
    }
}
