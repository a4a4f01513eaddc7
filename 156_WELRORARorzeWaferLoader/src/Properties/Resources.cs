namespace WELRORA.Rorze.WaferLoader.Properties
{
    /// <summary>The progress texts shown while the pusher centers a wafer.</summary>
    internal static class Resources
    {
        internal static string Pushing_wafer => "Pushing wafer ...";

        internal static string Pushing_wafer_ready => "Pushing wafer ready";
    }
}
