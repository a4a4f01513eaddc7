/*
 * Holds two user-scoped drawing settings, text size and stroke thickness, with defaults 14 and 2.
 * Each is read and written through the ApplicationSettingsBase indexer by its property name.
 */
namespace ImageMeasurementTool
{
    using System.Configuration;

    /// <summary>
    /// The user's drawing settings of the measurement tool.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance for use from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("14")]
        public double TextSize
        {
            get { return (double)this[nameof(TextSize)]; }
            set { this[nameof(TextSize)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public double StrokeThickness
        {
            get { return (double)this[nameof(StrokeThickness)]; }
            set { this[nameof(StrokeThickness)] = value; }
        }
    }
}
