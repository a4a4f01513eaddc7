namespace WELRORA.SafetyDoor_StackLight_IOExtension.Properties
{
    /// <summary>
    /// User settings of the optional-extensions PLC (no settings designer file came with the part):
    /// its address and the waits for the gripper and mask sensors in seconds. The address defaults
    /// to this machine; the PLC's own address is set per machine.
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
        [global::System.Configuration.DefaultSettingValue("5")]
        public double MaxWaitTimeClampGrippers
        {
            get => (double)this[nameof(MaxWaitTimeClampGrippers)];
            set => this[nameof(MaxWaitTimeClampGrippers)] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public double MaxWaitTimeClampMask
        {
            get => (double)this[nameof(MaxWaitTimeClampMask)];
            set => this[nameof(MaxWaitTimeClampMask)] = value;
        }
    }
}
