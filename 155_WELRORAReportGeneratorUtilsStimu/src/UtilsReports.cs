using System.Windows;
using Stimulsoft.Report;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    public static class UtilsReports
    {
        /// <summary>
        /// Only a non-null user flagged IsWELRORAUser gets the editor; a null user sees it
        /// collapsed.
        /// </summary>
        public static Visibility IsReportEditorAllowed(User user)
        {
            if (user != null && user.IsWELRORAUser)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
    }
}
