/*
 * Writes a message under the "Automation" log category only when the logAutomationSteps trace
 * switch is at Info or Verbose; the static constructor creates that switch once and calls
 * UpgradeUserSettings before first use.
 */
using System.Diagnostics;
using WELRORA.UtilsManaged45;


namespace AutomationModel
{
    public class AutomationLogging
    {
        private const string logcategoryname = "Automation";
        private static readonly TraceSwitch logAutomationSteps;

        static AutomationLogging()
        {
            logAutomationSteps = new TraceSwitch("logAutomationSteps", "");
            PlaceHolderSettings.UpgradeUserSettings();
        }

        public static void LogAutomation(string message)
        {
            if (logAutomationSteps.TraceInfo)
                Utils45.LogCategoryNameAndMessage(logcategoryname, message);
        }

    }

}
