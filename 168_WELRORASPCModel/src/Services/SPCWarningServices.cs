/*
 * Shows the fail, warning and block messages of an SPC statistics object together in one message
 * box. It also runs the operator block through the SPC warning window services, setting a public
 * flag while that runs so other code can avoid opening a second engineer login.
 */
using WELRORA.MeasurementResultStats;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    /// For Showing SPC Warnings and Blocks information
    /// </summary>
    public static class SPCWarningServices
    {

        /// <summary>
        /// For stopping successive EngineerLogin ShowDialog() calls when an EngineerLogin window is already open.
        /// </summary>
        public static bool EngineerLoginBusy = false;

        public static void ShowSPCWarnings(MeasurementResultStatistics measurementResultStatistics)
        {
            // With no statistics object nothing is shown.
            if (measurementResultStatistics != null)
            {
                Utils.MessageBoxImpl.MessageBoxShow(UtilsParentWindowTracking.GetCurrentParent(), "Considered fails:\r\n" + measurementResultStatistics.SPCFailMessage + "\r\nConsidered warnings:\r\n" + measurementResultStatistics.SPCWarningMessage + "\r\nConsidered unlock by engineer:\r\n" + measurementResultStatistics.SPCBlockMessage, "SPC Warnings",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.OK, false);
            }

        }

        public static string PerformBlockForOperators()
        {
            string retrieval = null;
            try
            {
                // The flag stays set for the whole call and is cleared in the finally block, so it
                // is false again even if the service throws.
                EngineerLoginBusy = true;
                retrieval = SPCModel.GetSPCWarningWindowServices().PerformBlockForOperators(UtilsParentWindowTracking.GetCurrentParent());
                return retrieval;
            }
            finally
            {
                EngineerLoginBusy = false;
            }
        }

    }
}
