/*
 * Per-user SMEMA settings live in one synchronized default instance; every property reads and
 * writes the store under its own name through nameof, so renaming a property changes its key and
 * its saved value is no longer found.
 */
namespace WELRORA.Smema.Properties
{
    /// <summary>
    /// User settings of the SMEMA plug-in (no settings designer file came with the part): the
    /// handshake delays T3 and T7 in seconds and the selected recipe.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that calls on Default are thread-safe.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool UpgradeSettings
        {
            get => (bool)this[nameof(UpgradeSettings)];
            set => this[nameof(UpgradeSettings)] = value;
        }

        /// <summary>
        /// Seconds held as a double, so fractions such as 0.5 are allowed; T3 and T7 both default
        /// to 1.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1")]
        public double T3
        {
            get => (double)this[nameof(T3)];
            set => this[nameof(T3)] = value;
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1")]
        public double T7
        {
            get => (double)this[nameof(T7)];
            set => this[nameof(T7)] = value;
        }

        /// <summary>
        /// Stored as free text; nothing here checks that it names an existing recipe.
        /// </summary>
        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string SelectedRecipe
        {
            get => (string)this[nameof(SelectedRecipe)];
            set => this[nameof(SelectedRecipe)] = value;
        }
    }
}
