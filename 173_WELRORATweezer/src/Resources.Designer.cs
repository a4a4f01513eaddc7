namespace WELRORA.Tweezer
{
    /// <summary>
    /// The texts of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new System.Resources.ResourceManager("WELRORA.Tweezer.Resources", typeof(Resources).Assembly));

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static string Please_wait_until_the_configuration_data_has_been_flashed => ResourceManager.GetString("Please_wait_until_the_configuration_data_has_been_flashed", Culture);
        internal static string About_to_open_the_tweezer_to_facilitate_changing_the_tips => ResourceManager.GetString("About_to_open_the_tweezer_to_facilitate_changing_the_tips", Culture);
        internal static string Title_replace_tips => ResourceManager.GetString("Title_replace_tips", Culture);
        internal static string Please_change_the_tips_etc => ResourceManager.GetString("Please_change_the_tips_etc", Culture);
        internal static string No_force_is_sensed_etc => ResourceManager.GetString("No_force_is_sensed_etc", Culture);
    }
}
