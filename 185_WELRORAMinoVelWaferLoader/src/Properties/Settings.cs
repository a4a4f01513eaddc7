/*
 * Keeps the loader's settings per user through ApplicationSettingsBase; every property reads and
 * writes the indexer under nameof its own name, so renaming a property also changes the key it is
 * stored under.
 */
namespace WELRORA.MinoVel.WaferLoader.Properties
{
    using System.Configuration;

    /// <summary>Where the tester listens for the loader, and the loading options, stored per user.</summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this instance thread-safe and returns it, so the cast holds and every
        /// caller shares the one Default.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            // The indexer returns object, so the stored value is cast back to the property's type.
            get { return (bool)this[nameof(UpgradeSettings)]; }
            set { this[nameof(UpgradeSettings)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool AnyIPAddress
        {
            get { return (bool)this[nameof(AnyIPAddress)]; }
            set { this[nameof(AnyIPAddress)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string IPAddress
        {
            get { return (string)this[nameof(IPAddress)]; }
            set { this[nameof(IPAddress)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10002")]
        public int Port
        {
            get { return (int)this[nameof(Port)]; }
            set { this[nameof(Port)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MovePinsUpEarlier
        {
            get { return (bool)this[nameof(MovePinsUpEarlier)]; }
            set { this[nameof(MovePinsUpEarlier)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FormNameForLotIdWaferId
        {
            get { return (string)this[nameof(FormNameForLotIdWaferId)]; }
            set { this[nameof(FormNameForLotIdWaferId)] = value; }
        }
    }
}
