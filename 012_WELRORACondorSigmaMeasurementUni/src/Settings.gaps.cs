namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// The setting the measurement unit reads that Settings.Designer.cs lacks.
    /// </summary>
    internal sealed partial class Settings
    {
        /// <summary>
        /// Allows a sensor to switch off the unit's internal touchdown and light control by using
        /// another touchdown provider.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisablableInternalTouchdownAndLightControl
        {
            get
            {
                return ((bool)(this["DisablableInternalTouchdownAndLightControl"]));
            }
        }
    }
}
