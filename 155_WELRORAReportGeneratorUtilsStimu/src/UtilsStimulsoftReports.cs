/*
 * Shows, edits, exports and loads Stimulsoft reports. Export either builds a timestamped PDF path
 * in the auto-print directory or asks for a path in a save dialog whose filter comes from the
 * format-to-extension and format-to-description helpers. The chosen file's extension is then
 * mapped back to an export format, so only the six mapped extensions lead to an export. Loading
 * falls back to a default report name and, when that default file is missing, fills the report
 * directory from the application's Resources/Reports folder before checking again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Stimulsoft.Report;
using Stimulsoft.Report.Export;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.ReportGeneratorUtilsStimulsoft
{
    /// <summary>
    /// Each mode carries a Description attribute text, and the enum is bound to the generic enum
    /// type converter.
    /// </summary>
    [TypeConverterAttribute(typeof(CustomEnumTypeConverter<ENReportModes>))]
    public enum ENReportModes
    {
        [Description("Print report")]
        Print,
        [Description("Edit report")]
        Edit,
        [Description("Export report")]
        Export,
        [Description("Direct export")]
        DirectExport
    };

    public static class UtilsStimulsoftReports
    {
        internal static void ShowReportWithLimitedToolbar(StiReport report)
        {
            // StiOptions.Viewer.Windows holds global settings, so these flags affect the viewer
            // opened by the ShowWithWpf call below.
            StiOptions.Viewer.Windows.ShowBookmarksPanel = false;
            StiOptions.Viewer.Windows.ShowEditorTool = false;
            StiOptions.Viewer.Windows.ShowOpenButton = false;
            StiOptions.Viewer.Windows.ShowPageDesignButton = false;
            StiOptions.Viewer.Windows.ShowPageNewButton = false;
            StiOptions.Viewer.Windows.ShowPageDeleteButton = false;
            StiOptions.Viewer.Windows.ShowPageSizeButton = false;
            StiOptions.Viewer.Windows.ShowSelectTool = false;
            report.ShowWithWpf();

            // The flags are set back to true afterwards, not to whatever they held before the
            // call.
            StiOptions.Viewer.Windows.ShowBookmarksPanel = true;
            StiOptions.Viewer.Windows.ShowEditorTool = true;
            StiOptions.Viewer.Windows.ShowOpenButton = true;
            StiOptions.Viewer.Windows.ShowPageDesignButton = true;
            StiOptions.Viewer.Windows.ShowPageNewButton = true;
            StiOptions.Viewer.Windows.ShowPageDeleteButton = true;
            StiOptions.Viewer.Windows.ShowPageSizeButton = true;
            StiOptions.Viewer.Windows.ShowSelectTool = true;
        }

        /// <summary>
        /// Maps exactly six formats to extensions without a dot. Every other format gives an empty
        /// string, which keeps it out of the save dialog filter.
        /// </summary>
        static string StiExportFormattoExtension(StiExportFormat format)
        {
            switch (format)
            {
                case StiExportFormat.Csv:
                    return "csv";
                case StiExportFormat.Excel:
                    return "xls";
                case StiExportFormat.Excel2007:
                    return "xlsx";
                case StiExportFormat.Pdf:
                    return "pdf";
                case StiExportFormat.Word2007:
                    return "docx";
                case StiExportFormat.PowerPoint2007:
                    return "pptx";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Path.GetExtension keeps the leading dot and the switch compares case-sensitively, so
        /// "report.pdf" gives Pdf while "report.PDF" gives None and is not exported.
        /// </summary>
        static StiExportFormat ExtensiontoStiExportFormat(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            switch (extension)
            {
                case ".csv":
                    return StiExportFormat.Csv;
                case ".xls":
                    return StiExportFormat.Excel;
                case ".xlsx":
                    return StiExportFormat.Excel2007;
                case ".pdf":
                    return StiExportFormat.Pdf;
                case ".docx":
                    return StiExportFormat.Word2007;
                case ".pptx":
                    return StiExportFormat.PowerPoint2007;
                default:
                    return StiExportFormat.None;
            }
        }

        /// <summary>
        /// The descriptions cover the same six formats as the extension mapping, so the filter step
        /// needs both to be non-empty.
        /// </summary>
        static string StiExportFormattoDescription(StiExportFormat format)
        {
            switch (format)
            {
                case StiExportFormat.Csv:
                    return "Csv file";
                case StiExportFormat.Excel:
                    return "Excel file";
                case StiExportFormat.Excel2007:
                    return "Excel 2007 file";
                case StiExportFormat.Pdf:
                    return "PDF file";
                case StiExportFormat.Word2007:
                    return "Word 2007 document";
                case StiExportFormat.PowerPoint2007:
                    return "Powerpoint 2007 file";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Opens the WPF designer directly and leaves the viewer options unchanged.
        /// </summary>
        internal static void EditReportWithLimitedToolbar(StiReport report)
        {
            report.DesignWithWpf();
        }

        /// <param name="createfilename">
        /// If true: The filename (in the autopring dir) will be automatically createfilename
        /// If false: The user has to choose a filename with a filebrowser window.
        /// </param>
        internal static void ExportReport(StiReport report, IApplicationDirectories applicationDirectories, bool createfilename)
        {
            string filename = string.Empty;
            if (createfilename)
            {
                // The name always ends in ".pdf", so the extension lookup below resolves it to Pdf
                // without asking the user.
                filename = Path.Combine(applicationDirectories.AutoPrintDir,
                    "AutoPrint_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture) + ".pdf");
            }
            else
            {
                SaveFileDialog sfd = new SaveFileDialog();
                string filter = "";
                // Only formats with both an extension and a description add a
                // "description|*.extension" pair. Csv is put at the front, so it becomes the first
                // and default filter entry. For example, if Pdf is reached before Csv, "PDF
                // file|*.pdf" becomes "Csv file|*.csv|PDF file|*.pdf".
                foreach (StiExportFormat format in Enum.GetValues(typeof(StiExportFormat)))
                {
                    string extension = StiExportFormattoExtension(format);
                    string description = StiExportFormattoDescription(format);
                    if (extension != "" && description != "")
                    {
                        if (filter == "")
                            filter = description + "|*." + extension;
                        else if (format == StiExportFormat.Csv)
                            filter = description + "|*." + extension + "|" + filter;
                        else
                            filter = filter + "|" + description + "|*." + extension;
                    }
                }

                sfd.Filter = filter;
                sfd.Title = "Export data to...";
                // The dialog result is ignored. A cancelled dialog leaves FileName empty, and the
                // IsNullOrEmpty check then skips the export.
                sfd.ShowDialog();

                filename = sfd.FileName;
            }

            if (!string.IsNullOrEmpty(filename))
            {
                // The format comes from the file name, not from the selected filter entry, so a
                // name typed with an unmapped extension is not exported.
                StiExportFormat format = ExtensiontoStiExportFormat(filename);
                if (format != StiExportFormat.None)
                {
                    // The report is rendered before ExportDocument, which exports the rendered
                    // pages.
                    report.RenderWithWpf();
                    Trace.WriteLine("Eporting to '" + filename + "'");
                    if (format == StiExportFormat.Pdf)
                    {
                        // Only PDF exports get explicit image quality and resolution settings. The
                        // other formats use the library defaults.
                        StiPdfExportSettings pdfSettings = new StiPdfExportSettings()
                        {
                            ImageQuality = 2.5f,
                            ImageResolution = 200
                        };
                        report.ExportDocument(format, filename, pdfSettings);
                    }
                    else
                    {
                        report.ExportDocument(format, filename);
                    }
                }
            }
        }

        internal static void LoadStimulSoftReport(Window parent, StiReport report, string reportDir, string reportName, string fallBackReport)
        {
            // A null, empty or whitespace name falls back to the default report.
            if (String.IsNullOrWhiteSpace(reportName))
                reportName = fallBackReport;
            
            string reportPath = Path.Combine(reportDir, reportName);
            if (!File.Exists(reportPath))
            {
                // Only the default report triggers the copy from resources. A missing custom
                // report goes straight to the error.
                if (reportName == fallBackReport)
                {
                    Trace.WriteLine("User report not available. Copy the report directory from the resources to the user directory.");
                    FillUserDirectoryWithReports(reportDir);
                }
                // The path is checked again because the copy may still not supply the file. In
                // that case the user sees the message and the caller gets a ReportException.
                if (!File.Exists(reportPath))
                {
                    string errorMessageText = string.Format(Resources.F1_report_file_does_not_exist, reportPath);
                    Utils.MessageBoxImpl.MessageBoxShow(parent, errorMessageText, null, MessageBoxButton.OK);
                    throw new ReportException(errorMessageText);
                }
            }

            Trace.WriteLine("LoadStimulSoftReport: Loading('" + reportPath + "')");

            // The report is loaded only once a file has been confirmed at reportPath.
            report.Load(reportPath);
        }

        /// <summary>
        /// In the user directory there should be at least the default report.
        /// Makes sure the report directory exists and copies the files of the resources' report
        /// directory into it.
        /// </summary>
        static void FillUserDirectoryWithReports(string directory)
        {
            Utils45.LogFunctionCallSmart("FillUserDirectoryWithReports");

            //Directory can already exist
            Directory.CreateDirectory(directory);
            // GetFiles takes only the top-level files of this folder, so its subfolders are not
            // copied.
            DirectoryInfo info = new DirectoryInfo(Path.Combine(Utils.BaseDir, "Resources", "Reports"));
            // Each file is copied with overwrite set to true, so an existing file with the same
            // name does not stop the loop. Without a resources report directory nothing is copied.
            foreach (FileInfo file in info.Exists ? info.GetFiles() : new FileInfo[0])
            {
                file.CopyTo(Path.Combine(directory, file.Name), true);
            }
        }
    }
}
