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

        internal static string Helptext_method => ResourceManager.GetString("Helptext_method", Culture);
        internal static string AO_Method_MonitorTitle => ResourceManager.GetString("AO_Method_MonitorTitle", Culture);
        internal static string AOI_Method_Warning => ResourceManager.GetString("AOI_Method_Warning", Culture);
    }
}
