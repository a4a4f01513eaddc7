namespace WELRORA.ViewGraphsImplDynamicDataDisplay
{
    internal static class Resources
    {
        public static string Force = "Force";

        public static string Distance = "Distance";

        public static string Time = "Time";
    }
}
