// Settings of the uEye camera plug-in (user scope), with the entries the code reads.
namespace WELRORA.xuEye.Properties {
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int I2CDeviceAddress {
            get {
                return ((int)(this["I2CDeviceAddress"]));
            }
            set {
                this["I2CDeviceAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int I2CRegisterAddress {
            get {
                return ((int)(this["I2CRegisterAddress"]));
            }
            set {
                this["I2CRegisterAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int MinNumberOfCamerasForPixelReduction {
            get {
                return ((int)(this["MinNumberOfCamerasForPixelReduction"]));
            }
            set {
                this["MinNumberOfCamerasForPixelReduction"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public byte[] MultipleCameraStorages {
            get {
                return ((byte[])(this["MultipleCameraStorages"]));
            }
            set {
                this["MultipleCameraStorages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlaySounds {
            get {
                return ((bool)(this["PlaySounds"]));
            }
            set {
                this["PlaySounds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReduceMaxPixelClock {
            get {
                return ((bool)(this["ReduceMaxPixelClock"]));
            }
            set {
                this["ReduceMaxPixelClock"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RestoreParametersAtStartup {
            get {
                return ((bool)(this["RestoreParametersAtStartup"]));
            }
            set {
                this["RestoreParametersAtStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SystemwideMaxPixelClockInMHz {
            get {
                return ((int)(this["SystemwideMaxPixelClockInMHz"]));
            }
            set {
                this["SystemwideMaxPixelClockInMHz"] = value;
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
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseHFRelatedFlipX {
            get {
                return ((bool)(this["UseHFRelatedFlipX"]));
            }
            set {
                this["UseHFRelatedFlipX"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseHighestResolution {
            get {
                return ((bool)(this["UseHighestResolution"]));
            }
            set {
                this["UseHighestResolution"] = value;
            }
        }
    }
}
