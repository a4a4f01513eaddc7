namespace WELRORA.ImageStoreImpl
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("WELRORA.ImageStoreImpl.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Please wait until flashing has finished</summary>
        internal static string Please_wait_until_flashing_has_finished => ResourceManager.GetString("Please_wait_until_flashing_has_finished", Culture);
    }
}
