using System.Configuration;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The library's user settings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Whether <see cref="WindowModalPleaseWait"/> shows the progress reports while it waits.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowProgressMessagesInModalDialog
        {
            get { return (bool)this[nameof(ShowProgressMessagesInModalDialog)]; }
            set { this[nameof(ShowProgressMessagesInModalDialog)] = value; }
        }
    }
}
