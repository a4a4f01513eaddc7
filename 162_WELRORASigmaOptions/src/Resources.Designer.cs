namespace WELRORA.SigmaOptions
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
                    resourceMan = new ResourceManager("WELRORA.SigmaOptions.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Evaluation period has ended {0} days ago</summary>
        internal static string F1_Evaluation_period_has_ended_x_days_ago => ResourceManager.GetString("F1_Evaluation_period_has_ended_x_days_ago", Culture);

        /// <summary>Evaluation period ends in {0} days</summary>
        internal static string F1_Evaluation_period_ends_in_x_days => ResourceManager.GetString("F1_Evaluation_period_ends_in_x_days", Culture);
    }
}
