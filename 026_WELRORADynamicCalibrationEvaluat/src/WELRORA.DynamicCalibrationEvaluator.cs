/*
 * Loads a CSV of force samples, turns each sample into a distance measured from the first sample
 * and corrected by a deflection constant, and shows the result as two graphs or as a spreadsheet.
 * UserControlDisplayMeasurementFile drives the flow: Load reads and converts on a background task,
 * Convert builds ForceGraphDataExtended items, and GetControl then builds the graphs on the UI
 * thread. The last file path and the deflection constant live in application settings, and the
 * control reloads the saved file once it is loaded. Small filter types adapt an IDigitalFilter to
 * a one-argument Apply or smooth a signal by averaging neighbouring samples.
 */
namespace WELRORA.DynamicCalibrationEvaluator
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using WELRORA.Interfaces;
    using WELRORA.SharedClasses;
    using WELRORA.CondorSigma;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Every GetControl call builds a new control for the given measurement; nothing is cached
    /// between calls.
    /// </summary>
    public class DynamicCalibrationEvaluatorImplementation : IDynamicCalibrationEvaluator
    {
        public Control GetControl(IMeasurement measurement)
        {
            return new UserControlDynamicCalibration(measurement);
        }
    }

    /// <summary>
    /// Ties a filter to one sample frequency so it can be used where only Apply(source) is
    /// available; Filter must be assigned before Apply is called.
    /// </summary>
    class FilterAdapter : IDigitalFilter0
    {
        public IDigitalFilter Filter;
        public double SampleFrequency;
        public double[] Apply(double[] source)
        {
            return Filter.Apply(source, SampleFrequency);
        }
    }

    public partial class GenericDigitalFilter : IDigitalFilter0
    {
        private List<double> denominator;
        private List<double> numerator;

        /// <summary>
        /// ToList copies the coefficient arrays, so the filter holds its own lists apart from the
        /// definition object read from the file.
        /// </summary>
        public static GenericDigitalFilter FromFile(string path)
        {
            var definition = DspFilterDefinedByCoefficients.ReadFilterDefinition(path);
            var f = new GenericDigitalFilter() { numerator = definition.Numerator.ToList(), denominator = definition.Denominator.ToList() };
            return f;
        }
    }

    public class SimpleMovingAverage2PositiveTimeShift : IDigitalFilter0
    {
        const int windowSize = 2;

        /// <summary>
        /// Each output is the mean of a sample and the one after it, so the output leads the input
        /// by half a sample; the last sample has no successor and is copied unchanged. Example: [2,
        /// 4, 8] gives [3, 6, 8]. An empty input returns an empty array.
        /// </summary>
        public double[] Apply(double[] source)
        {
            var result = new double[source.Length];
            if (source.Length == 0)
                return result;

            for (int i = 0; i < source.Length - 1; ++i)
            {
                result[i] = (source[i] + source[i + 1]) / 2;
            }
            result[source.Length - 1] = source[source.Length - 1];

            return result;
        }
    }

    /// <summary>
    /// Interaction logic for UserControlDisplayMeasurementFile.xaml
    /// </summary>
    public partial class UserControlDisplayMeasurementFile : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The setter raises PropertyChanged only when the reference changes; Load assigns it
        /// inside Task.Run, so the notification is raised on that background thread.
        /// </summary>
        public List<ForceGraphDataExtended> ForceGraphDatasExtended
        {
            get { return _forceGraphDatasExtended; }
            private set { if (_forceGraphDatasExtended != value) { _forceGraphDatasExtended = value; OnPropertyChanged(); } }
        }
        /// <summary>
        /// Each change is saved at once, so the path survives a restart and is reloaded by the
        /// Loaded handler.
        /// </summary>
        public string File
        {
            get { return Properties.Settings.Default.LastFile; }
            set { if (Properties.Settings.Default.LastFile != value) { Properties.Settings.Default.LastFile = value; Properties.Settings.Default.Save(); OnPropertyChanged(); } }
        }
        /// <summary>
        /// Multiplies the force to give the deflection in Convert; changing it does not recompute
        /// anything until Load runs again.
        /// </summary>
        public double DeflectionConstant
        {
            get { return Properties.Settings.Default.DeflectionConstant; }
            set { if (Properties.Settings.Default.DeflectionConstant != value) { Properties.Settings.Default.DeflectionConstant = value; Properties.Settings.Default.Save(); OnPropertyChanged(); } }
        }


        public UserControlDisplayMeasurementFile()
        {
            InitializeComponent();
            // The handler is an async lambda, so its exceptions are sent to Utils.HandleException
            // here instead of escaping the event.
            Loaded += async (s, e) => { try { if (!string.IsNullOrEmpty(File)) await Load(File); } catch (Exception ex) { Utils.HandleException(ex); } };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Settings.Upgrade copies values from an earlier application version; clearing the flag
        /// and saving makes this happen only once.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            var settings = Properties.Settings.Default;
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Null samples give null, which clears the placeholder. The graph implementation is
        /// created lazily and shared by every instance through the static field. Both graphs use
        /// the same samples, and only the distance graph passes true as the last argument.
        /// </summary>
        private FrameworkElement GetControl(IList<ForceGraphDataExtended> measurementSamples)
        {
            if (measurementSamples == null)
                return null;

            if (UserControlDisplayMeasurementFile.simpleGraphImpl == null)
                UserControlDisplayMeasurementFile.simpleGraphImpl = new WELRORA.ViewGraphsImplSyncFusion.SimpleGraphImplSyncFusion();

            var panel = new StackPanel();

            var controls = new List<Control>();

            controls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count, "Force graph", "Time", "Time", "Force", "Force", false));
            controls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count, "Distance force graph with hysteresis", "Distance", "Distance", "Force", "Force", true));

            foreach (var c in controls)
            {
                c.Height = 200;
                panel.Children.Add(c);
            }

            return panel;
        }

        private async Task Load(string fileName)
        {
            Trace.WriteLine($"{Utils45.GetNameOfCallingFunction()}('{fileName}')");

            // The old cursor is restored in finally, so a failed read still clears the wait
            // cursor.
            var oldCursor = Cursor;
            Cursor = Cursors.Wait;
            try
            {
                // Reading and conversion run off the UI thread; after the await, execution resumes
                // on the WPF context, where building the controls is allowed.
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask("Loading file");
                    Utils.ReportProgress("Reading '" + fileName + "' ...");
                    forceGraphDatas = ForceGraphData.ReadSamplesFromCSV(fileName, 55);
                    Utils.ReportProgress("Calculating distance from deflection ...");
                    ForceGraphDatasExtended = Convert(forceGraphDatas, DeflectionConstant);
                    Utils.ReportProgress("Rendering ...");
                });
                placeHolderGraphs.Content = GetControl(ForceGraphDatasExtended);
                Utils.ReportProgress("Rendered");
            }
            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// An empty list gives null, which GetControl and ShowResultsInSpreadsheet treat as nothing
        /// to show. The first sample is the reference for every item, so its own distance is always
        /// 0.
        /// </summary>
        private static List<ForceGraphDataExtended> Convert(IList<ForceGraphData> inputData, double deflectionConstant)
        {
            if (inputData.Count < 1)
                return null;

            var first = inputData[0];

            var result = new List<ForceGraphDataExtended>();
            foreach (var item in inputData)
            {
                result.Add(new ForceGraphDataExtended(item, first, deflectionConstant));
            }
            return result;
        }

        /// <summary>
        /// The CSV goes to a fresh temp directory and is opened by its file extension before the
        /// file and the directory are deleted. Directory.Delete without recursion throws if
        /// anything else is left there.
        /// </summary>
        private static void ShowResultsInSpreadsheet(IList<ForceGraphDataExtended> data)
        {
            if (data == null)
                return;

            var tempDirectory = Utils.GetTempDirectory();
            System.IO.Directory.CreateDirectory(tempDirectory);

            var path = System.IO.Path.Combine(tempDirectory, "forceGraphDataExtended.csv");
            ForceGraphDataExtended.SaveAsCSV(data, path);
            Utils.LaunchByExtension(path, true);
            System.IO.File.Delete(path);
            System.IO.Directory.Delete(tempDirectory);
        }

        private async void btnBrowseMeasurementFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.RestoreDirectory = true;
                dlg.Filter = "Csv file (*.csv)|*.csv|All files (*.*)|*.*";
                if (dlg.ShowDialog() == true)
                {
                    // The path is stored before loading, so it is remembered even if Load throws.
                    File = dlg.FileName;
                    await Load(File);
                }
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        /// <summary>
        /// Reloading the current file is how a changed DeflectionConstant gets applied to the
        /// graphs.
        /// </summary>
        private async void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                try
                {
                    await Load(File);
                }
                catch (Exception ex) { Utils.HandleException(ex); }
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }

        private void btnShowResultsInSpreadSheet_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                ShowResultsInSpreadsheet(ForceGraphDatasExtended);
            }
            catch (Exception ex) { Utils.HandleException(ex); }
        }
    }

    /// <summary>
    /// Copies index, positions and force from a sample and adds Distance, computed against the
    /// reference sample p0.
    /// </summary>
    public class ForceGraphDataExtended : ForceGraphData
    {
        public double Distance { get; set; }

        public ForceGraphDataExtended(ForceGraphData p, ForceGraphData p0, double deflectionConstant)
        {
            this.Index = p.Index;
            xPos = p.xPos;
            yPos = p.yPos;
            zPos = p.zPos;
            Force = p.Force;
            Distance = CalcDistanceMethodRefactoredForThisCase(p, p0, deflectionConstant);
        }

        /// <summary>
        /// Travel along y minus deflection, scaled by 1e6. Example: travel 0.0003, constant 0.0001
        /// and force 2 give (0.0003 − 0.0002)·1e6 = 100.
        /// </summary>
        private static double CalcDistanceMethod(ForceGraphData p, ForceGraphData p0, double deflectionConstant)
        {
            var distance = Math.Abs(p.yPos - p0.yPos);
            var deflection = deflectionConstant * p.Force;

            return 1e6 * (distance - deflection);
        }


        /// <summary>
        /// When the travel is smaller than the size of the deflection, the travel is returned
        /// uncorrected. Example: p0.yPos 0.001, p.yPos 0.0013, constant 0.0001: force 2 gives
        /// (0.0003 − 0.0002)·1e6 = 100, while force 5 gives deflection 0.0005 &gt; 0.0003, so the
        /// result is 300.
        /// </summary>
        private static double CalcDistanceMethodRefactoredForThisCase(ForceGraphData p, ForceGraphData p0, double deflectionConstant)
        {
            double distance = Math.Abs(p0.yPos - p.yPos);
            double deflection = deflectionConstant * p.Force;

            return (distance < Math.Abs(deflection) ? distance : distance - deflection) * 1e6;
        }

        /// <summary>
        /// Writes the header, then one row per item; the rows come from the instance overload.
        /// </summary>
        public static void SaveAsCSV(IList<ForceGraphDataExtended> data, string path)
        {
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.WriteLine("Index, xPos, yPos, zPos, Force, Distance");
                foreach (var i in data)
                {
                    i.SaveAsCSV(sw);
                }
            }
        }

        /// <summary>
        /// The invariant culture keeps '.' as the decimal point, so numbers never clash with the
        /// comma separator whatever the machine locale.
        /// </summary>
        public void SaveAsCSV(TextWriter textWriter)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", Index);
            sb.Append(',');
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", xPos);
            sb.Append(',');
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", yPos);
            sb.Append(',');
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", zPos);
            sb.Append(',');
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", Force);
            sb.Append(',');
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", Distance);
            textWriter.WriteLine(sb.ToString());
        }
    }


    public partial class UserControlDisplayMeasurementFile : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one graph implementation is shared by every instance of the control;
        /// GetControl creates it on first use.
        /// </summary>
        private static WELRORA.UtilsManaged.ISimpleGraph simpleGraphImpl;
        private List<ForceGraphData> forceGraphDatas;
        private List<ForceGraphDataExtended> _forceGraphDatasExtended;
    }
}
