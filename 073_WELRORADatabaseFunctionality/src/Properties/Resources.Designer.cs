namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// The texts of Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new System.Resources.ResourceManager("WELRORA.DatabaseFunctionality.Properties.Resources", typeof(Resources).Assembly));

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static string DatabaseNone => ResourceManager.GetString("DatabaseNone", Culture);

        internal static string Please_wait_while_the_database_is_being_updated => ResourceManager.GetString("Please_wait_while_the_database_is_being_updated", Culture);
    }
}
