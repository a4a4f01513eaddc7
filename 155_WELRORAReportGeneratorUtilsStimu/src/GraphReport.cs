/*
 * Opens a graph report for a parent window under a wait cursor, either in the report editor or in
 * print preview.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    public static class GraphReport
    {
        public static void Show(Window parent, IApplicationDirectories applicationDirectories, string graphTitle, bool editMode)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                PrintGraphReport printReport = new PrintGraphReport(parent, applicationDirectories, graphTitle);
                if (printReport != null)
                {
                    if (editMode == true)
                    {
                        // The wait cursor is cleared before the editor opens so editing shows a
                        // normal cursor; the finally block clears it again on the preview path and
                        // after errors.
                        Mouse.OverrideCursor = null;
                        printReport.LoadReportEditor();
                    }
                    else
                    {
                        printReport.LoadPrinterPreview();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from building or loading the report go to Utils.HandleException instead
                // of reaching the caller.
                Utils.HandleException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
