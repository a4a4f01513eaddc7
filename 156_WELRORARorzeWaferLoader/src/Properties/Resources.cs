namespace WELRORA.Rorze.WaferLoader.Properties
{
    using System.Resources;

    /// <summary>The progress texts shown while the pusher centers a wafer (read from Resources.resx).</summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("WELRORA.Rorze.WaferLoader.Properties.Resources", typeof(Resources).Assembly));

        internal static string Pushing_wafer => ResourceManager.GetString("Pushing_wafer");

        internal static string Pushing_wafer_ready => ResourceManager.GetString("Pushing_wafer_ready");
    }
}
