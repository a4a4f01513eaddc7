/*
 * Generates Stimulsoft reports from templates in a Reports folder under the application base
 * directory, which is seeded from embedded WPF resources. Initialize, or the lazy check in the
 * calibration methods, copies any missing templates, and the settings control can restore one or
 * all of them with overwriting. Calibration reports load a template chosen by the caller, register
 * metadata, calibration objects and entries as data, then open the viewer or the designer. Image
 * reports fill ReportGraph.mrt with a title and a picture path, then show it or write it to PDF.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using WELRORA.ReportGeneratorUsingStimulsoft.Exceptions;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using Stimulsoft.Report;
using Stimulsoft.Report.Export;

namespace WELRORA.ReportGeneratorUsingStimulsoft
{
    public class ReportGenerator : SimpleINotifyPropertyChangedImplementation, IReportGenerator, ICalibrationReportGenerator, ILaunchableAssembly, ILaunchableAssemblyBase
    {
        /// <summary>
        /// A new control is built on every read, and each one lists the template folder as it is at
        /// that moment.
        /// </summary>
        public UIElement UserControl { get { return new UserControlReportGenerator(this); } }
        public string Name { get { return this.GetType().Name; } }

        /// <summary>
        /// Internal so the settings control can list the templates in this folder.
        /// </summary>
        internal string reportDir; 
        private readonly string pathToSimplePDFWrapper; 
        /// <summary>
        /// Static, so one Initialize on any instance stops the calibration calls of every instance
        /// in the process from copying templates again.
        /// </summary>
        private static bool initialized = false;

        /// <summary>
        /// Runs once before first use. UpgradeSettings defaults to True, so in a fresh user
        /// settings store Upgrade pulls in values from an earlier installed version, and the flag
        /// is saved as false so later starts skip this.
        /// </summary>
        static ReportGenerator()
        {
            Properties.Settings settings = Properties.Settings.Default;
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
        }

        public ReportGenerator()
        {
            // Example: with BaseDir C:\App the template folder is C:\App\Reports and the image
            // wrapper is C:\App\Reports\ReportGraph.mrt.
            string baseDir = Utils.BaseDir;
            reportDir = Path.Combine(baseDir, "Reports");
            pathToSimplePDFWrapper = Path.Combine(reportDir, "ReportGraph.mrt");
        }

        public void Initialize(CancellationToken cancellationToken)
        {
            Utils.CreateDirectories(reportDir);
            // overwrite is false, so templates a user has edited in the folder are kept and only
            // missing ones are written.
            CopyDefaultConfigurationFiles(reportDir, false);
            initialized = true;
        }

        internal void OverwriteDefaultReportFiles()
        {
            CopyDefaultConfigurationFiles(reportDir, true);
        }

        private void CopyDefaultConfigurationFiles(string destinationDir, bool overwrite)
        {
            // Uses the assembly of the runtime type and copies every resource under its Resources
            // folder into destinationDir.
            Assembly thisAssembly = Assembly.GetAssembly(GetType());
            const string RESOURCE_DIR = "Resources";
            Utils.CopyAllResourcesToFiles(thisAssembly, RESOURCE_DIR, destinationDir, overwrite);
        }

        internal void CopyResourceToFile(string templateFile)
        {
            // Example: C:\App\Reports\Calib.mrt splits into resource Calib.mrt and folder
            // C:\App\Reports, so the file name must match an embedded resource under Resources.
            string resource = Path.GetFileName(templateFile);
            string destinationDir = Path.GetDirectoryName(templateFile);
            Assembly thisAssembly = Assembly.GetAssembly(GetType());
            const string RESOURCE_DIR = "Resources";
            ReportGenerator.CopyResourceToFile(thisAssembly, resource, RESOURCE_DIR, destinationDir, true);
        }

        public static void CopyResourceToFile(Assembly assembly, string resource, string resourceDir, string destinationDir, bool overwrite)
        {
            string pathToResource = Utils.TypeToResourceDirectoryInPackNotation(assembly);
            foreach (string resourceName in Utils.GetListOfWpfResources(assembly, resourceDir))
            {
                Uri resourceUri = new Uri(pathToResource + resourceName, UriKind.RelativeOrAbsolute);
            }
            // Builds a pack URI from the assembly's resource path, then Resources/, then the file
            // name, and extracts that single resource into destinationDir.
            Uri resourceUri2 = new Uri(pathToResource + resourceDir + "/" + resource, UriKind.RelativeOrAbsolute);
            Utils.ExtractResource(resourceUri2, destinationDir, overwrite);
        }

        /// <param name="previousCalibrationData">not needed in this implementation</param>
        public void ShowCalibrationReport(string pathToTemplate, string reportTitle, string unit,
            ICalibrationDataForBrightnessReports previousCalibrationData,
            ICalibrationDataForBrightnessReports calibrationData, bool edit)
        {
            // Lazy setup, so the Reports folder and default templates exist even if the host never
            // called Initialize.
            if (!ReportGenerator.initialized) Initialize(default(CancellationToken));
            if (!File.Exists(pathToTemplate)) throw new ArgumentException("Cannot open '" + pathToTemplate + "'");
            StiReport report = new StiReport();
            Trace.WriteLine("ShowCalibrationReport: Loading('" + pathToTemplate + "')");
            report.Load(pathToTemplate);

            ReportMetaData metaData = new ReportMetaData() { Title = reportTitle, Unit = unit };
            report.RegBusinessObject("MetaData", "MetaData", metaData);

            // Registers the objects under the names the template's expressions refer to; in this
            // overload the LuxMeter object fills the CalibrationSheet slot.
            report.RegBusinessObject("Calibration", "Calibration", calibrationData);
            report.RegBusinessObject("CalibrationSheet", "CalibrationSheet",calibrationData.LuxMeter);
            // Statistics is read through the base interface that the calibration data is cast to.
            report.RegBusinessObject("Statistics", "Statistics", ((ICalibrationDataForReportsBase)calibrationData).Statistics);
                
            report.RegData("CalibrationEntries", calibrationData.CalibrationEntries);
            // Has to run before the viewer or designer opens so the hidden toolbar options apply
            // to it.
            SetGlobalSettingsOptimalForDisplay();
            if (edit) 
                report.DesignWithWpf();
            else
                report.ShowWithWpf();
        }

        /// <param name="previousCalibrationData">not needed for reports for this implementation</param>
        public void ShowCalibrationReport(string pathToTemplate, string reportTitle, string unit,
            ICalibrationDataForDimensionalReports previousCalibrationData,
            ICalibrationDataForDimensionalReports calibrationData, bool edit)
        {
            if (!ReportGenerator.initialized) Initialize(default(CancellationToken));
            if (!File.Exists(pathToTemplate)) throw new ArgumentException("Cannot open '" + pathToTemplate + "'");
            StiReport report = new StiReport();
            Trace.WriteLine("ShowCalibrationReport: Loading('" + pathToTemplate + "')");
            report.Load(pathToTemplate);

            ReportMetaData metaData = new ReportMetaData() { Title = reportTitle, Unit = unit };
            report.RegBusinessObject("MetaData", "MetaData", metaData);

            report.RegBusinessObject("Calibration", "Calibration", calibrationData);
            // Same steps as the brightness overload, except the calibration sheet comes from
            // CalibrationSheet rather than LuxMeter.
            report.RegBusinessObject("CalibrationSheet", "CalibrationSheet", calibrationData.CalibrationSheet);
            report.RegBusinessObject("Statistics", "Statistics", ((ICalibrationDataForReportsBase)calibrationData).Statistics);

            report.RegData("CalibrationEntries", calibrationData.CalibrationEntries);
            SetGlobalSettingsOptimalForDisplay();
            if (edit) 
                report.DesignWithWpf();
            else
                report.ShowWithWpf();
        }

        public void ExportImageAsPdf(string title, string pathToImage, string pathToExportedPdf)
        {
            // Uses ReportGraph.mrt, which must already be in the Reports folder; this path does
            // not call Initialize.
            StiReport report = this.GenerateReport(title, pathToImage);
            StiExportFormat stiExportFormat = StiExportFormat.Pdf;
            // The report is rendered first so the export has pages to write.
            report.RenderWithWpf();
            StiPdfExportSettings pdfSettings = new StiPdfExportSettings()
            {
                ImageQuality = (float)2.5,
                ImageResolution = (float)200
            };
            Trace.WriteLine("Eporting to '" + pathToExportedPdf + "'");
            report.ExportDocument(stiExportFormat, pathToExportedPdf, pdfSettings);
        }

        public void ShowReport(string title, string pathToImage)
        {
            StiReport report = this.GenerateReport(title, pathToImage);
            SetGlobalSettingsOptimalForDisplay();
            report.ShowWithWpf();
        }

        /// <summary>
        /// (CHANGING THE SETTINGS IS CUMBERSOME - NOT RECOMMENDED) 
        /// ...We does NOT recomment to change the defaults on the StiOptions level. Use it only on report level. The settings on the report level will override the global settings.
        /// The settings on Report Level is overriden by the settings on Viewer level.
        /// https://www.stimulsoft.com/en/forum/viewtopic.php?f=1&t=40484
        /// https://www.stimulsoft.com/en/documentation/online/programming-manual/navigation_panel_and_toolbar_management.html?search=HideViewerSearch
        /// </summary>
        private static void SetGlobalSettingsOptimalForDisplay()
        {
            // StiOptions is process-wide, so hiding these tools affects every viewer opened
            // afterwards, including viewers opened by other code.
            StiOptions.Viewer.Windows.ShowBookmarksPanel = false;
            StiOptions.Viewer.Windows.ShowEditorTool = false;
            StiOptions.Viewer.Windows.ShowOpenButton = false;
            StiOptions.Viewer.Windows.ShowPageDesignButton = false;
            StiOptions.Viewer.Windows.ShowPageNewButton = false;
            StiOptions.Viewer.Windows.ShowPageDeleteButton = false;
            StiOptions.Viewer.Windows.ShowPageSizeButton = false;
            StiOptions.Viewer.Windows.ShowSelectTool = false;
        }

        private StiReport GenerateReport(string title, string pathToImage)
        {
            StiReport report = new StiReport();
            Trace.WriteLine("GenerateReport: Loading('" + pathToSimplePDFWrapper + "')");
            // Each call loads a fresh report, so variable values never carry over between calls.
            report.Load(this.pathToSimplePDFWrapper);
            // The template has to define GraphPictureName and GraphTitle; the picture variable
            // receives the image file path, not the image data.
            report.Dictionary.Variables["GraphPictureName"].Value = pathToImage;
            report.Dictionary.Variables["GraphTitle"].Value = title;
            return report;
        }

    }
}
