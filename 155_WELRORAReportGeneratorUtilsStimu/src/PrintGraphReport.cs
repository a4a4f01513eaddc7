/*
 * Wraps one Stimulsoft report built from the ReportGraph.mrt template in the report directory and
 * fills its graph picture path and title variables. It then shows that report for preview or
 * editing through shared helper methods, and Dispose releases it.
 */
using Stimulsoft.Report;
using Stimulsoft.Report.Components;
using System;
using System.IO;
using System.Windows;
using WELRORA.SharedClasses;

namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    public class PrintGraphReport : IDisposable
    {
        private bool disposedValue;
        /// <summary>
        /// Created empty for each instance; it keeps no template when the directory source is null.
        /// </summary>
        private StiReport report = new StiReport();

        public PrintGraphReport()
        {
        }

        public PrintGraphReport(Window parent, IApplicationDirectories applicationDirectories, string graphtitle) : this()
        {
            // With a null directory source, no template is loaded and no variables are set.
            if (null != applicationDirectories)
            {
                LoadGraphReport(parent, applicationDirectories.ReportDir);
                // Variables are filled after loading so they go into the loaded template's
                // dictionary; the picture path points to graph.png beside the template.
                report.Dictionary.Variables["GraphPictureName"].Value = Path.Combine(applicationDirectories.ReportDir, "graph.png");
                report.Dictionary.Variables["GraphTitle"].Value = graphtitle;
            }
        }

        public void LoadPrinterPreview()
        {
            UtilsStimulsoftReports.ShowReportWithLimitedToolbar(report);
        }

        public void LoadReportEditor()
        {
            UtilsStimulsoftReports.EditReportWithLimitedToolbar(report);
        }

        /* Loads a StimulsoftReport (.mrt) from the application Report directory and inserts it
         * into the StiReport object that the application can edit or view at run time.
        * parent - The main window currently running for this application.
        */

        private void LoadGraphReport(Window parent, string reportDir)
        {
            UtilsStimulsoftReports.LoadStimulSoftReport(parent, report, reportDir, "ReportGraph.mrt", "ReportGraph.mrt");
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    report?.Dispose();
                }
                // Cleared even when disposing is false, so preview and editor calls must come
                // before Dispose.
                report = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
