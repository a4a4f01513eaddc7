namespace WELRORA.Methods
{
    /// <summary>
    /// The texts of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new System.Resources.ResourceManager("WELRORA.Methods.Resources", typeof(Resources).Assembly));

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static string Error_nulling_problem_Calibration_will_be_aborted => ResourceManager.GetString("Error_nulling_problem_Calibration_will_be_aborted", Culture);
        internal static string Error_Too_many_vibrations_during_measurement_etc => ResourceManager.GetString("Error_Too_many_vibrations_during_measurement_etc", Culture);
    }
}
