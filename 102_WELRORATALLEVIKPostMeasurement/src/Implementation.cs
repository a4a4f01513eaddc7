/*
 * Provides a post-measurement step that exports a force measurement to CSV and rewrites the
 * measurement file, plus two WPF controls to configure and run it. PostMeasurementImpl keeps its
 * options in Settings.Default and saves every change at once, so they persist across runs.
 * Apply(string) reads a measurement file, and the private Apply trims the samples at the first
 * force-exceeded event. It then merges in the monitored input-port state, writes the CSV through
 * SaveAsCSV, can rename the source file, and writes the trimmed measurement back. Both controls
 * share one PostMeasurementImpl instance as their DataContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.Measurements;
using WELRORA.SigmaInterfaces;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged45;
using WELRORA.TALLEVIK.PostMeasurement.Properties;
using WELRORA.TesterInterface;

namespace WELRORA.TALLEVIK.PostMeasurement
{
    public partial class UserControlPostMeasurement : UserControlNotifyPropertyChanged
    {
        private PostMeasurementImpl _postMeasurementImpl;
        /// <summary>
        /// Raises a change notification only when a different instance is assigned, so bindings are
        /// not refreshed for the same object.
        /// </summary>
        public PostMeasurementImpl PostMeasurementImpl
        {
            get { return _postMeasurementImpl; }
            set
            {
                if (_postMeasurementImpl != value)
                {
                    _postMeasurementImpl = value;
                    OnPropertyChanged("PostMeasurementImpl");
                }
            }
        }
        /// <summary>
        /// The chosen measurement file is kept in user settings and saved on each change, so the
        /// last selection is restored next time.
        /// </summary>
        public string Location
        {
            get { return Settings.Default.LastLocation; }
            set
            {
                if (Settings.Default.LastLocation != value)
                {
                    Settings.Default.LastLocation = value;
                    OnPropertyChanged("Location");
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// A fixed false value, available for bindings.
        /// </summary>
        public bool IsDebug
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Candidate values for the time interval, in seconds. SaveAsCSV multiplies TimeInterval by
        /// 1000, so 0.005 means one CSV row every 5 ms.
        /// </summary>
        public double[] TimeIntervalChoices { get; set; } =
            new double[] { 0.001, 0.005, 0.01, 0.05, 0.1 };

        public UserControlPostMeasurement()
        {
            InitializeComponent();
        }

        public UserControlPostMeasurement(PostMeasurementImpl postMeasurementImpl)
            : this()
        {
            // The DataContext is the implementation object itself, so bindings go straight to its
            // setting-backed properties.
            DataContext = postMeasurementImpl;
            PostMeasurementImpl = postMeasurementImpl;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Runs the export on the file in Location. If CSV export is on, it then opens the
                // path formed by replacing Location's last extension with .csv.
                PostMeasurementImpl.Apply(Location);
                if (PostMeasurementImpl.ExportToCsv)
                {
                    Utils.LaunchByExtension(Path.ChangeExtension(Location, ".csv"), true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the apply or the launch are handled here rather than propagated
                // out of the click handler.
                Utils.HandleException(ex);
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // 3LR-408 PDE sends *.xml.gz files to PostMeasurementImpl.
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog()
                {
                    Filter = "Measurement files (*.xml.gz)|*.xml.gz|" +
                    "All files (*.*)|*.*"
                };
                // The dialog starts in the last location's folder only if that folder still
                // exists, and preselects the file only if the file still exists.
                if (!String.IsNullOrEmpty(Location) && Directory.Exists(Path.GetDirectoryName(Location)))
                {
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(Location);
                    if (File.Exists(Location))
                    {
                        openFileDialog.FileName = Location;
                    }
                }
                // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves
                // Location unchanged.
                if (openFileDialog.ShowDialog() == true)
                {
                    Location = openFileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnBrowseExportDirectory_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The WinForms folder dialog is disposable, and the using block releases it after
                // it closes.
                using (System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // A stale or empty export directory is not offered as the starting folder.
                    if (System.IO.Directory.Exists(PostMeasurementImpl.ExportDirectory))
                    {
                        folderDialog.SelectedPath = PostMeasurementImpl.ExportDirectory;
                    }
                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        PostMeasurementImpl.ExportDirectory = folderDialog.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }

    public partial class UserControlForPeripheralOverview : System.Windows.Controls.UserControl
    {
        private PostMeasurementImpl postMeasurementImpl;

        public UserControlForPeripheralOverview()
        {
            InitializeComponent();
        }

        public UserControlForPeripheralOverview(PostMeasurementImpl postMeasurementImpl)
            : this()
        {
            // The field holds the same instance that becomes the DataContext, so the configure
            // window below edits the same object.
            this.postMeasurementImpl = postMeasurementImpl;
            DataContext = postMeasurementImpl;
        }

        private void miConfigure_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Opens a non-modal window owned by this control's window, hosting a fresh
                // configuration control on the shared instance.
                Window window = Utils.GetSimpleWindowClose(
                    "Configure and test '" + postMeasurementImpl.Name + "'",
                    new UserControlPostMeasurement(postMeasurementImpl),
                    Window.GetWindow(this), true);
                window.Show();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }

    /// <summary>
    /// Holds the export options, most of them stored in Settings.Default, and runs the export when
    /// the host calls Apply.
    /// </summary>
    public class PostMeasurementImpl : SimpleINotifyPropertyChangedImplementation, IPostMeasurementAction,
        ILaunchableAssembly, ILaunchableAssemblyBase, IPeripheral, ISupportsSanityCheck,
        ISupportsReportConfiguration, ISupportsGetOverView
    {
        public System.Windows.UIElement UserControl
        {
            // A new control is built on every access, each bound to this instance.
            get { return new UserControlPostMeasurement(this); }
        }

        public string Name
        {
            get { return "TALLEVIK specific module for post measurement analysis and export"; }
        }

        /// <summary>
        /// The interval in seconds between exported CSV rows. It is persisted and saved
        /// immediately, like the other setting-backed properties.
        /// </summary>
        public double TimeInterval
        {
            get { return Settings.Default.TimeInterval; }
            set
            {
                if (Settings.Default.TimeInterval != value)
                {
                    Settings.Default.TimeInterval = value;
                    Settings.Default.Save();
                    OnPropertyChanged("TimeInterval");
                }
            }
        }

        public string ExportDirectory
        {
            get { return Settings.Default.ExportDirectory; }
            set
            {
                if (Settings.Default.ExportDirectory != value)
                {
                    Settings.Default.ExportDirectory = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ExportDirectory");
                }
            }
        }

        /// <summary>
        /// Unlike the other options, TriggerForce is kept only in memory and starts at 0.
        /// </summary>
        double _triggerForce;
        public double TriggerForce
        {
            get { return _triggerForce; }
            set
            {
                if (_triggerForce != value)
                {
                    _triggerForce = value;
                    OnPropertyChanged("TriggerForce");
                }
            }
        }

        public bool ExportToCsv
        {
            get { return Settings.Default.ExportToCsv; }
            set
            {
                if (Settings.Default.ExportToCsv != value)
                {
                    Settings.Default.ExportToCsv = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ExportToCsv");
                }
            }
        }

        public bool IncludeMetaData
        {
            get { return Settings.Default.IncludeMetaData; }
            set
            {
                if (Settings.Default.IncludeMetaData != value)
                {
                    Settings.Default.IncludeMetaData = value;
                    Settings.Default.Save();
                    OnPropertyChanged("IncludeMetaData");
                }
            }
        }

        /// <summary>
        /// A zero-based input port number, persisted as an int and read through InputPortToMonitor.
        /// </summary>
        public int ZeroBasedIndexInputPortToMonitor
        {
            get { return Settings.Default.ZeroBasedIndexInputPortToMonitor; }
            set
            {
                if (Settings.Default.ZeroBasedIndexInputPortToMonitor != value)
                {
                    Settings.Default.ZeroBasedIndexInputPortToMonitor = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ZeroBasedIndexInputPortToMonitor");
                }
            }
        }

        public bool ExportAllAxes
        {
            get { return Settings.Default.ExportAllAxes; }
            set
            {
                if (Settings.Default.ExportAllAxes != value)
                {
                    Settings.Default.ExportAllAxes = value;
                    Settings.Default.Save();
                    OnPropertyChanged("ExportAllAxes");
                }
            }
        }

        public bool KeepOriginalMeasurementFile
        {
            get { return Settings.Default.KeepOriginalMeasurementFile; }
            set
            {
                if (Settings.Default.KeepOriginalMeasurementFile != value)
                {
                    Settings.Default.KeepOriginalMeasurementFile = value;
                    Settings.Default.Save();
                    OnPropertyChanged("KeepOriginalMeasurementFile");
                }
            }
        }

        /// <summary>
        /// Casts the stored index straight to the GPIN_port enum, so 0 maps to the enum member
        /// whose value is 0.
        /// </summary>
        private GPIN_port InputPortToMonitor
        {
            get { return (GPIN_port)ZeroBasedIndexInputPortToMonitor; }
        }

        public EnForceUnit ForceUnit
        {
            // The force unit is stored as text and parsed on each read. The setter stores the
            // enum's name.
            get { return BackwardCompatibleParsers.s2EnForceUnit(Settings.Default.ForceUnit); }
            set
            {
                if (Settings.Default.ForceUnit != value.ToString())
                {
                    Settings.Default.ForceUnit = value.ToString();
                    Settings.Default.Save();
                    OnPropertyChanged("ForceUnit");
                }
            }
        }

        // Add reference to System.ComponentModel.Composition
        // The main program exports its container under the CompositionContainer contract.
        [Import(typeof(System.ComponentModel.Composition.Hosting.CompositionContainer), AllowDefault = true)]
        ICompositionService compositionService;

        /// <summary>
        /// Runs once per application domain before the type is first used. Errors from the settings
        /// upgrade are handled so the type still initializes.
        /// </summary>
        static PostMeasurementImpl()
        {
            try
            {
                UpgradeUserSettings();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        public void Apply(string pathName, WELRORA.CondorSigma.IMeasurement measurement,
            bool useCompression)
        {
            // The host entry point. The `as` cast passes on only a MeasurementForce.
            Apply(pathName, measurement as MeasurementForce, useCompression);
        }

        public void Initialize(CancellationToken cancellationToken) { }

        public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
        {
            return new UserControlForPeripheralOverview(this);
        }

        public void ReportConfiguration(XmlWriter writer)
        {
        }

        public void SanityCheck()
        {
        }

        /// <summary>
        /// Writes an optional metadata block, one header line, and one row per sample whose rounded
        /// millisecond time falls on a TimeInterval boundary. Positions are relative to the first
        /// sample.
        /// </summary>
        private void SaveAsCSV(TextWriter tw, double sampleFrequency, DateTimeOffset startTime,
            IList<ForceGraphDataWithInputPortEvent> forceGraphDatasWithInputPortEvent,
            IEnumerable<LinearAxis> axes, EnForceUnit forceUnit)
        {
            // Set as soon as Z appears among the measurement's axes. It picks the X/Y columns when
            // Z is absent and the Z column when Z is present, unless ExportAllAxes adds all three.
            bool isZAxisOnly = false;
            foreach (LinearAxis axis in axes)
            {
                if (axis == LinearAxis.Z)
                {
                    isZAxisOnly = true;
                    break;
                }
            }

            // A null or empty sample list writes nothing at all, not even metadata or a header.
            if (forceGraphDatasWithInputPortEvent == null)
            {
                return;
            }
            if (forceGraphDatasWithInputPortEvent.Count < 1)
            {
                return;
            }

            // The metadata is two lines, the start time and the sample frequency, followed by a
            // blank line before the header.
            if (IncludeMetaData)
            {
                List<string> lines = new List<string>();
                lines.Add(String.Format("Time,{0}", Utils.FormatDateTime(startTime)));
                lines.Add(String.Format(CultureInfo.InvariantCulture,
                    "Sample frequency [Hz],{0}", sampleFrequency));

                foreach (string line in lines)
                {
                    tw.WriteLine(line);
                }
                tw.WriteLine();
            }

            ForceGraphData first =
                forceGraphDatasWithInputPortEvent[0].ForceGraphData;

            StringBuilder sbHeader = new StringBuilder();
            sbHeader.Append("Time (h:m:s:f),Time (ms)");
            if (ExportAllAxes || isZAxisOnly == false)
            {
                sbHeader.Append(",Dist X (µm)");
                sbHeader.Append(",Dist Y (µm)");
            }
            if (ExportAllAxes || isZAxisOnly == true)
            {
                sbHeader.Append(",Dist Z (µm)");
            }
            sbHeader.Append($",Force ({forceUnit})");
            sbHeader.Append(",Input status");

            string header = sbHeader.ToString();
            tw.WriteLine(header);

            // The interval is converted to whole milliseconds, for example 0.005 s becomes 5.
            int timeInterval_ms = (int)Math.Round(TimeInterval * 1000.0);

            for (int i = 0; i < forceGraphDatasWithInputPortEvent.Count; i++)
            {
                ForceGraphDataWithInputPortEvent forceGraphDataWithInputPortEvent
                    = forceGraphDatasWithInputPortEvent[i];

                ForceGraphData forceGraphData =
                    forceGraphDataWithInputPortEvent.ForceGraphData;

                int milliseconds = (int)Math.Round(forceGraphData.Time * 1000);

                // Row decimation. With an interval of 5 ms, a sample at 0.0123 s rounds to 12 ms
                // and is skipped, and one at 0.015 s gives 15 ms and is written.
                if (milliseconds % timeInterval_ms == 0)
                {
                    // Each distance is an offset from the first exported sample. It is multiplied
                    // by 1,000,000 to match the µm column headers and written with three decimals.
                    double x = forceGraphData.xPos - first.xPos;
                    double y = forceGraphData.yPos - first.yPos;
                    double z = forceGraphData.zPos - first.zPos;


                    StringBuilder sb = new StringBuilder();
                    // The first column is the wall-clock time, start time plus the sample offset,
                    // with milliseconds after a colon. The second is the rounded offset in ms.
                    sb.Append(String.Format(CultureInfo.InvariantCulture, "{0},{1}",
                        (startTime + TimeSpan.FromSeconds(forceGraphData.Time)).
                        ToString("HH:mm:ss:fff"),
                        milliseconds));

                    if (ExportAllAxes || isZAxisOnly == false)
                    {
                        sb.Append(String.Format(CultureInfo.InvariantCulture,
                            ",{0:F3}", x * 1000000));
                        sb.Append(String.Format(CultureInfo.InvariantCulture,
                            ",{0:F3}", y * 1000000));
                    }

                    if (ExportAllAxes || isZAxisOnly == true)
                    {
                        sb.Append(String.Format(CultureInfo.InvariantCulture,
                            ",{0:F3}", z * 1000000));
                    }

                    // Force is written in newtons for N and divided by newtons per gram-force for
                    // Gf. Any other unit puts a placeholder in the column.
                    switch (forceUnit)
                    {
                        case EnForceUnit.Gf:
                            {
                                sb.Append(String.Format(CultureInfo.InvariantCulture,
                                    ",{0:F3}", forceGraphData.Force / SiUnitsBase.NewtonPerGramForce));
                            }
                            break;
                        case EnForceUnit.N:
                            {
                                sb.Append(String.Format(CultureInfo.InvariantCulture,
                                    ",{0:F3}", forceGraphData.Force));
                            }
                            break;
                        default:
                            {
                                sb.Append(",<unit?>");
                            }
                            break;
                    }
                    // The merged input-port flag becomes ON or OFF in the last column.
                    sb.Append(String.Format(CultureInfo.InvariantCulture, ",{0}", forceGraphDataWithInputPortEvent.inputportValue ? "ON" : "OFF"));
                    tw.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Loads the measurement file and passes it to the export with the .gz suffix removed.
        /// Missing files and a missing composition service are reported as exceptions before any
        /// reading.
        /// </summary>
        internal void Apply(string fileName)
        {
            Trace.WriteLine(Utils45.GetNameOfCallingFunction() + "('" + fileName + "')");
            if (File.Exists(fileName) == false)
            {
                throw new PostMeasurementImplException("'" + fileName + "' does not exist",
                    ApplicationErrors.CannotOpenFile);
            }

            // The composition service is imported with AllowDefault, so it can be null when the
            // host exports no container. Reading the file needs it.
            if (compositionService == null)
            {
                throw new ObjectFactoryException("no compositionService",
                    UtilsManagedApplicationErrors.CannotGetPart);
            }
            MeasurementForce measurement = MeasurementFileReader.ReadMeasurement(
                fileName, compositionService) as MeasurementForce;

            // For example, "run.xml.gz" gives the base name "run.xml" with compression on. A name
            // without .gz is used as is with compression off.
            string baseName = fileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase)
                ? fileName.Substring(0, fileName.Length - 3) : fileName;
            Apply(baseName, measurement, baseName != fileName);
        }

        /// <summary>
        /// Does nothing unless ExportToCsv is set. Otherwise it writes the CSV into
        /// ExportDirectory, optionally renames the source file, and rewrites the measurement at
        /// fileName with the trimmed samples.
        /// </summary>
        private void Apply(string fileName, MeasurementForce measurement, bool useCompression)
        {
            Utils45.LogFunctionCall("'" + fileName + "'", GetType());
            if (ExportToCsv)
            {
                List<ForceGraphData> forceGraphDatas = measurement.MeasurementSamples;
                List<MeasurementEventForceExceeded> mEvents =
                    MeasurementEvent.Filter<MeasurementEventForceExceeded>(
                    measurement.MeasurementEvents);
                // When at least one force-exceeded event exists, the samples are filtered against
                // the first one. Otherwise all samples are kept.
                if (mEvents != null && mEvents.Count > 0)
                {
                    forceGraphDatas = ForceGraphData.Filter<ForceGraphData>(
                        forceGraphDatas, mEvents[0]);
                }
                ForceGraphData.ResetTime(forceGraphDatas);

                // Only input events for the configured port are passed on to be merged into the
                // samples.
                List<MeasurementEventGeneralPurposeInput> mEventsGeneralPurposeInput =
                    MeasurementEventGeneralPurposeInput.Filter(
                    measurement.MeasurementEvents, InputPortToMonitor);

                List<ForceGraphDataWithInputPortEvent> forceGraphDatasWithInputPortEvent =
                    ForceGraphDataWithInputPortEvent.Merge(
                    forceGraphDatas, mEventsGeneralPurposeInput, InputPortToMonitor);

                // CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(ExportDirectory);

                // The CSV name comes from the sample and sequence numbers in the export folder.
                // ChangeExtension makes sure it ends in .csv.
                string measurementFileNameToLoad =
                    Path.ChangeExtension(BaseMeasurement.SuggestFileName(ExportDirectory,
                    measurement.SampleNr, measurement.SequenceNr, ".csv"), ".csv");

                // An existing CSV with the same name is overwritten, and the text is UTF-8.
                using (StreamWriter csvWriter = new StreamWriter(
                    measurementFileNameToLoad, false, Encoding.UTF8))
                {
                    SaveAsCSV(csvWriter, measurement.SampleFrequency,
                        measurement.StartTime, forceGraphDatasWithInputPortEvent,
                        measurement.Axes, ForceUnit);
                }

                Utils.ReportProgress("Exported to '" + measurementFileNameToLoad + "'");

                // The source file is renamed with "org" added before its extensions. The rename
                // must happen before the rewrite below, which would otherwise overwrite the source
                // file at the same path.
                if (KeepOriginalMeasurementFile)
                {
                    // Support .xml.gz (useCompression)
                    string compressedXmlName = fileName + (useCompression ? ".gz" : String.Empty);
                    string dir = Path.GetDirectoryName(compressedXmlName);
                    string extension = Utils.GetMultipleExtensions(compressedXmlName);
                    string fileNameWithoutMultipleExtensions =
                        Utils.GetFileNameWithoutMultipleExtensions(compressedXmlName);
                    string renameTo = Path.Combine(dir,
                        fileNameWithoutMultipleExtensions + "org") + extension;

                    Trace.WriteLine("Move('" + compressedXmlName + "', '" + renameTo + "')");
                    // File.Move fails if the target name already exists, so a second run on the
                    // same file with this option on raises an exception here.
                    File.Move(compressedXmlName, renameTo);
                }

                // The measurement saved back holds only the filtered samples, in the original file
                // format and compression.
                measurement.MeasurementSamples = forceGraphDatas;
                XmlUtils.XmlWriteWithTypeInfoFile(fileName,
                    "Measurement", measurement, useCompression);
            }
        }

        /// <summary>
        /// Runs from the static constructor. The UpgradeSettings flag is cleared and saved after
        /// one upgrade, so settings from an earlier install are carried over only once.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            Settings defaultSettings = Settings.Default;
            if (defaultSettings.UpgradeSettings)
            {
                // ApplicationSettingsBase.Upgrade copies the user's values from the previous
                // application version into the current one.
                defaultSettings.Upgrade();
                defaultSettings.UpgradeSettings = false;
                defaultSettings.Save();
            }
            Trace.WriteLine("App.config (" + defaultSettings.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            Settings defaultSettings = Settings.Default;

            StringBuilder sbAppConfig = new StringBuilder();

            // Names are padded to 47 characters, left-aligned, so values line up in the trace. f2
            // puts quotes around text values so empty strings stay visible.
            string nameFormat = "{0,-47}";
            string f = nameFormat + ": {1}";
            string f2 = nameFormat + ": '{1}'";

            sbAppConfig.AppendLine(String.Format(f, "ExportToCsv", defaultSettings.ExportToCsv));
            sbAppConfig.AppendLine(String.Format(f, "IncludeMetaData", defaultSettings.IncludeMetaData));
            sbAppConfig.AppendLine(String.Format(f, "TimeInterval", defaultSettings.TimeInterval));
            sbAppConfig.AppendLine(String.Format(f, "ZeroBasedIndexInputPortToMonitor", defaultSettings.ZeroBasedIndexInputPortToMonitor));
            sbAppConfig.AppendLine(String.Format(f2, "LastLocation", defaultSettings.LastLocation));
            sbAppConfig.AppendLine(String.Format(f2, "ForceUnit", defaultSettings.ForceUnit));

            return sbAppConfig.ToString();
        }
    }

    /// <summary>
    /// Carries the fixed Tallevik error category and passes the error enum on as its integer code.
    /// </summary>
    [Serializable]
    public class PostMeasurementImplException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.Tallevik;

        public PostMeasurementImplException(string message, ApplicationErrors error)
            : base(message, errorCategory, (int)error) { }
    }
}
