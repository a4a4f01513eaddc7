/*
 * Upgrades the user settings once when flagged, then writes a few configured values to the trace
 * log.
 */
using System.Diagnostics;
using System.Text;
using AutomationModel.Properties;

namespace AutomationModel
{
    internal static class PlaceHolderSettings
    {
        internal static void UpgradeUserSettings()
        {
            var set = Settings.Default;
            // Upgrade copies user settings from the previous application version. Clearing the
            // flag and saving keeps it from running again until the flag is set again.
            if (set.UpgradeSettings)
            {
                set.Upgrade();
                set.UpgradeSettings = false;
                set.Save();
            }
            Trace.WriteLine("App.config (" + set.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var set = Settings.Default;
            var sb = new StringBuilder();
            // Names are left-aligned in a 45-character column so the values line up in the trace
            // output.
            const string format = "{0,-45}: {1}";

            sb.AppendLine(string.Format(format, "NrOfAutomations", set.NrOfAutomations));
            sb.AppendLine(string.Format(format, "WarnForUnclosedSamplesBeforeClosingWindow", set.WarnForUnclosedSamplesBeforeClosingWindow));
            sb.AppendLine(string.Format(format, "MaxNrOfRetriesToFindFiducial", set.MaxNrOfRetriesToFindFiducial));
            return sb.ToString();
        }
    }
}
