using Stimulsoft.Report;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Get the show graph report functioning
    /// </summary>
    public static class GraphReport
    {
        /// <summary>
        /// Graph report will produce a report with a graph only according the the ReportGraph file.
        /// </summary>
        /// <param name="graphTitle"></param>
        /// <param name="editMode"></param>
        public static void Show(string graphTitle, bool editMode)
        {
            // The wait cursor covers report loading, which may first copy the default templates
            // into the report directory.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                PrintGraphReport printGraphReport = new PrintGraphReport(graphTitle);
                if (printGraphReport != null)
                {
                    if (editMode)
                    {
                        // The editor is interactive, so the wait cursor is cleared before it opens
                        // rather than left until the finally block.
                        Mouse.OverrideCursor = null;

                        printGraphReport.LoadReportEditor();
                    }
                    else
                    {
                        printGraphReport.LoadPrinterPreview();
                    }
                }
            }             
            catch (Exception ex)
            {
                // Any failure while loading or showing the report is handled here, so callers
                // never see an exception from Show.
                Utils.HandleException(ex);
            }
            finally
            {
                // Clears the cursor on every path, including errors and the preview case.
                Mouse.OverrideCursor = null;
            }
        }
    }

    /// <summary>
    /// Print graph specific reports
    /// </summary>
    public class PrintGraphReport
    {
        StiReport report = new StiReport();
        /// <summary>
        /// Without machine parameters no template is loaded, and the report is shown empty with no
        /// variables set.
        /// </summary>
        MachineParameters machineParameters = App.MachineParameters;

        /// <summary>
        /// Default constructor
        /// </summary>      
        public PrintGraphReport() { }

        /// <summary>
        ///  PrintGraphReport Constructor
        /// </summary>
        ///  <param name="graphtitle"></param>
        public PrintGraphReport(string graphtitle)
            : this()
        {
            // Both variables are set only after a template has loaded, because the template
            // defines them.
            if (machineParameters != null)
            {
                // load report 

                if (LoadGraphReport(machineParameters.ReportDir))
                {
                    // set report parameters ..
                    report.Dictionary.Variables["GraphPictureName"].Value = Path.Combine(machineParameters.ReportDir, "graph.png");
                    report.Dictionary.Variables["GraphTitle"].Value = graphtitle;
                }
            }
        }

        /// <summary>
        /// Show graph report as read only
        /// </summary>
        public void LoadPrinterPreview()
        {
            UtilsStimulsoftReports.ShowReportWithLimitedToolbar(report);
        }

        /// <summary>
        /// Show graph report in editing mode
        /// </summary>
        public void LoadReportEditor()
        {
            UtilsStimulsoftReports.EditReportWithLimitedToolbar(report);
        }

        /// <summary>
        /// Loads the graph report from the report directory
        /// </summary>
        /// <param name="reportDir"></param>
        /// <returns></returns>
        private bool LoadGraphReport(string reportDir)
        {
            // load report either from either app setting or copy from resource to app setting and load again
            string reportFile = Path.Combine(reportDir, "ReportGraph.mrt");
            // A missing template is restored from defaults and loaded again from the same path.
            if (File.Exists(reportFile)) 
            {
                report.Load(reportFile); // load the graph report
                return true;
            }
            else
            {
                Trace.WriteLine("User report not available. Copy the report directory from the resources to the user directory.");
                // Loading after the copy assumes the copy placed ReportGraph.mrt in reportDir; if
                // it did not, Load fails and the exception reaches the handler in Show.
                if (UtilsStimulsoftReports.FillUserDirectoryWithReports())
                {
                    report.Load(reportFile); //load the graph report
                    return true;
                }
                else
                {
                    Trace.WriteLine("No reports available in the resource directory.");
                    // Returning false leaves the report without a template, and the graph picture
                    // and title are not set.
                    return false;
                }
            }
        }
    }
}
