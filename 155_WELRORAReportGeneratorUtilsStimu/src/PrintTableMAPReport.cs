/*
 * Loads a Stimulsoft report template and binds the caller's data object under the name
 * TablemapData. It then opens the report in an editor with a limited toolbar, running under the
 * invariant culture and restoring the caller's culture afterwards.
 */
using System;
using Stimulsoft.Report;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.ReportGeneratorUtilsStimulsoft;

namespace WELRORA.ReportGeneratorUtilsStimulSoft
{
    /// <summary>
    /// StimulSoft의 StiReport를 생성하는 Class
    /// </summary>
    public class PrintTablemapReport
    {
        const double constZoomFactor = 1d;
        public void ShowReport(Window owner, string reportPath, string reportName, object printTableMapreport)
        {
            // The culture is saved first so that the finally block can restore it, even when
            // loading or editing throws.
            System.Globalization.CultureInfo originalCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // 스트로크의 색깔 지정 불가문제로 강제로 InvariantCulture로 변경
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                // The report is disposed as soon as LoadReportEditor returns.
                using (StiReport report = new StiReport())
                {
                    string path = System.IO.Path.Combine(reportPath, reportName);
                    // If the template file is missing, the data is still registered and the editor
                    // opens on an empty report.
                    if (System.IO.File.Exists(path) == true)
                    {
                        report.Load(path);
                    }
                    report.RegData("TablemapData", printTableMapreport);
                    // This is a process-wide static viewer option, so setting it to 1 also affects
                    // other viewers opened afterwards.
                    StiOptions.Viewer.Windows.Zoom = constZoomFactor;
                    this.LoadReportEditor(report);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Original Culture로 원복
                System.Threading.Thread.CurrentThread.CurrentCulture = originalCulture;
            }
        }
        void LoadReportEditor(StiReport report)
        {
            UtilsStimulsoftReports.EditReportWithLimitedToolbar(report);
        }
    }
}
