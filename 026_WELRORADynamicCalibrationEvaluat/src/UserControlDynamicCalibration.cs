/*
 * Loads dynamic calibration samples, either from a measurement given to the constructor or from a
 * CSV file the user picks, and runs DynamicCalibrationData.ApplyCalculations on them with the
 * spring rate, mass, damping constant, filter and include-test-distance options. It then builds a
 * vertical stack of graphs against time, one for each enabled series. Every option property reads
 * and writes the application's user settings directly, saving on each change and raising
 * PropertyChanged for bindings. Loading and recalculation run on a background task, and graph
 * building runs back on the UI thread. A spreadsheet button writes the current samples to a
 * temporary CSV and opens it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.DynamicCalibrationEvaluator
{
    /// <summary>
    /// Interaction logic for UserControlDynamicCalibration.xaml
    /// </summary>
    public partial class UserControlDynamicCalibration : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances of the control and created lazily by GetControl on first use, so
        /// one graph implementation serves every graph built.
        /// </summary>
        static ISimpleGraph simpleGraphImpl = null;

        private ObservableCollection<DynamicCalibrationData> _samples;
        /// <summary>
        /// The collection is replaced as a whole on each load rather than cleared and refilled, and
        /// change notification fires only when the reference differs.
        /// </summary>
        public ObservableCollection<DynamicCalibrationData> Samples
        {
            get { return _samples; }
            private set
            {
                if (_samples != value)
                {
                    _samples = value;
                    OnPropertyChanged("Samples");
                }
            }
        }

        /// <summary>
        /// Path of the last CSV chosen in the browse dialog, kept in user settings so it persists
        /// between runs; the setter saves at once and notifies under the name "File" through
        /// CallerMemberName.
        /// </summary>
        public string File
        {
            get { return Properties.Settings.Default.LastFile; }
            set
            {
                if (Properties.Settings.Default.LastFile != value)
                {
                    Properties.Settings.Default.LastFile = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This and every option property below follow one pattern: no backing field, the setting
        /// is the store, and assigning an equal value skips both the save and the notification. The
        /// setter itself does not rerun ApplyCalculations; values only take effect the next time a
        /// load or calculate path runs.
        /// </summary>
        public double SpringRate
        {
            get { return Properties.Settings.Default.SpringRate; }
            set
            {
                if (Properties.Settings.Default.SpringRate != value)
                {
                    Properties.Settings.Default.SpringRate = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public double Mass
        {
            get { return Properties.Settings.Default.Mass; }
            set
            {
                if (Properties.Settings.Default.Mass != value)
                {
                    Properties.Settings.Default.Mass = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public double DampingConstant
        {
            get { return Properties.Settings.Default.DampingConstant; }
            set
            {
                if (Properties.Settings.Default.DampingConstant != value)
                {
                    Properties.Settings.Default.DampingConstant = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Each Show flag selects one graph in GetControl; changing it alone does not rebuild the
        /// panel until GetControl is called again, for example from btnAnySelection_Click.
        /// </summary>
        public bool ShowMeasuredForce
        {
            get { return Properties.Settings.Default.ShowMeasuredForce; }
            set
            {
                if (Properties.Settings.Default.ShowMeasuredForce != value)
                {
                    Properties.Settings.Default.ShowMeasuredForce = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowVelocityForce
        {
            get { return Properties.Settings.Default.ShowVelocityForce; }
            set
            {
                if (Properties.Settings.Default.ShowVelocityForce != value)
                {
                    Properties.Settings.Default.ShowVelocityForce = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowAccelerationForce
        {
            get { return Properties.Settings.Default.ShowAccelerationForce; }
            set
            {
                if (Properties.Settings.Default.ShowAccelerationForce != value)
                {
                    Properties.Settings.Default.ShowAccelerationForce = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowTestDistance
        {
            get { return Properties.Settings.Default.ShowTestDistance; }
            set
            {
                if (Properties.Settings.Default.ShowTestDistance != value)
                {
                    Properties.Settings.Default.ShowTestDistance = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowTestVelocity
        {
            get { return Properties.Settings.Default.ShowTestVelocity; }
            set
            {
                if (Properties.Settings.Default.ShowTestVelocity != value)
                {
                    Properties.Settings.Default.ShowTestVelocity = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowTestAcceleration
        {
            get { return Properties.Settings.Default.ShowTestAcceleration; }
            set
            {
                if (Properties.Settings.Default.ShowTestAcceleration != value)
                {
                    Properties.Settings.Default.ShowTestAcceleration = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowTestAccelerationForce
        {
            get { return Properties.Settings.Default.ShowTestAccelerationForce; }
            set
            {
                if (Properties.Settings.Default.ShowTestAccelerationForce != value)
                {
                    Properties.Settings.Default.ShowTestAccelerationForce = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowTrueForce
        {
            get { return Properties.Settings.Default.ShowTrueForce; }
            set
            {
                if (Properties.Settings.Default.ShowTrueForce != value)
                {
                    Properties.Settings.Default.ShowTrueForce = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Used twice: as an input to ApplyCalculations, and in GetControl as the switch for the
        /// TrueForceIncludingTestDistance graph.
        /// </summary>
        public bool IncludeTestDistance
        {
            get { return Properties.Settings.Default.IncludeTestDistance; }
            set
            {
                if (Properties.Settings.Default.IncludeTestDistance != value)
                {
                    Properties.Settings.Default.IncludeTestDistance = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Passed straight to ApplyCalculations as its filter option.
        /// </summary>
        public bool ApplyFilter
        {
            get { return Properties.Settings.Default.ApplyFilter; }
            set
            {
                if (Properties.Settings.Default.ApplyFilter != value)
                {
                    Properties.Settings.Default.ApplyFilter = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so any
        /// settings migration happens before a property getter reads the settings.
        /// </summary>
        static UserControlDynamicCalibration()
        {
            UpgradeUserSettings();
        }

        public UserControlDynamicCalibration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If reading the measurement or calculating throws, the exception is handled here and
        /// Samples stays null, so the graph placeholder is left unset.
        /// </summary>
        public UserControlDynamicCalibration(IMeasurement measurement) : this()
        {
            try
            {
                List<DynamicCalibrationData> measurementSamples = DynamicCalibrationData.FromMeasurement(measurement);
                DynamicCalibrationData.ApplyCalculations(measurementSamples, SpringRate, Mass, DampingConstant,
                    ApplyFilter, IncludeTestDistance);
                Samples = new ObservableCollection<DynamicCalibrationData>(measurementSamples);
                placeHolderGraphs.Content = GetControl(Samples);
            }

            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ApplicationSettingsBase.Upgrade migrates previously stored user values into the current
        /// store; clearing the flag and saving makes this happen only once per settings store.
        /// </summary>
        private static void UpgradeUserSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }
        }

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so the option setters pass
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Returns null for null samples, otherwise a StackPanel whose graphs appear in the fixed
        /// order of the checks below, not the order the flags were set. For example, with only
        /// ShowMeasuredForce and ShowTrueForce true, the panel holds the force graph above the true
        /// force graph, each 600 by 200, for 400 in total height.
        /// </summary>
        private FrameworkElement GetControl(IList<DynamicCalibrationData> measurementSamples)
        {
            if (measurementSamples == null)
                return null;

            // Created on first call only and then kept in the static field for every later call
            // and instance.
            if (simpleGraphImpl == null)
                simpleGraphImpl = new ViewGraphsImplSyncFusion.SimpleGraphImplSyncFusion();

            StackPanel panel = new StackPanel();
            List<Control> exposedControls = new List<Control>();
            if (ShowMeasuredForce)
            {
                // Every graph is plotted over the full sample count, with Time on the X axis and
                // the named series on the Y axis.
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "Force graph", "Time", "Time", "Force", "Force", false));
            }

            if (ShowVelocityForce)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "VelocityForce graph", "Time", "Time", "VelocityForce", "VelocityForce", false));
            }

            if (ShowAccelerationForce)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "AccelerationForce graph", "Time", "Time", "AccelerationForce", "AccelerationForce", false));
            }

            if (ShowTrueForce)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "TrueForce graph", "Time", "Time", "TrueForce", "TrueForce", false));
            }

            if (ShowTestDistance)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "TestDistance graph", "Time", "Time", "TestDistance", "TestDistance", false));
            }

            if (ShowTestVelocity)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "TestSpeed graph", "Time", "Time", "TestSpeed", "TestSpeed", false));
            }

            if (ShowTestAcceleration)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "TestAcceleration graph", "Time", "Time", "TestAcceleration", "TestAcceleration", false));
            }

            if (ShowTestAccelerationForce)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "TestAccelerationForce graph", "Time", "Time", "TestAccelerationForce", "TestAccelerationForce",
                    false));
            }

            // This graph is gated by the calculation option IncludeTestDistance, not by a Show
            // flag.
            if (IncludeTestDistance)
            {
                exposedControls.Add(simpleGraphImpl.GetControlXYGraph(measurementSamples, measurementSamples.Count,
                    "TrueForceIncludingTestDistance graph", "Time", "Time", "TrueForceIncludingTestDistance",
                    "TrueForceIncludingTestDistance", false));
            }

            // Every graph gets the same fixed size before it is stacked.
            foreach (Control ctl in exposedControls)
            {
                ctl.Height = 200;
                ctl.Width = 600;
                panel.Children.Add(ctl);
            }

            return panel;
        }

        /// <summary>
        /// Does nothing for null samples. The CSV goes into the directory from
        /// Utils.GetTempDirectory, which is created if absent. After the launch call, the file and
        /// then the directory are deleted. Directory.Delete without the recursive flag needs the
        /// directory to be empty, and any exception reaches the caller's handler.
        /// </summary>
        private static void ShowResultsInSpreadsheet(IList<DynamicCalibrationData> measurementSamples)
        {
            if (measurementSamples == null)
                return;

            string directionName = Utils.GetTempDirectory();
            Directory.CreateDirectory(directionName);
            string csvFileName = Path.Combine(directionName, "dynamicCalibration.csv");
            DynamicCalibrationData.SaveAsCSV(measurementSamples, csvFileName);
            Utils.LaunchByExtension(csvFileName, true);
            System.IO.File.Delete(csvFileName);
            Directory.Delete(directionName);
        }

        /// <summary>
        /// Cancelling the dialog changes nothing. On accept, the file is read and calculated off
        /// the UI thread, and Samples and the graphs are replaced only after both steps succeed.
        /// Any failure is passed to Utils.HandleException, and the finally block restores the
        /// cursor in every case.
        /// </summary>
        private async void btnBrowseMeasurementFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnBrowseMeasurementFile_Click");
            Cursor oldCursor = Cursor;

            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog {
                    RestoreDirectory = true,
                    Filter = "Csv file (*.csv)|*.csv|All files (*.*)|*.*"
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    // Stored before reading, so the chosen path is saved even if reading or
                    // calculating then fails.
                    File = openFileDialog.FileName;
                    Cursor = Cursors.Wait;
                    List<DynamicCalibrationData> measurementSamples = null;

                    // The lambda reads the option properties from settings on the background
                    // thread, so the values used are those current when the task runs.
                    await Task.Factory.StartNew(() => {
                        Utils45.LogStartBackgroundTask(null, "btnBrowseMeasurementFile_Click");
                        measurementSamples = DynamicCalibrationData.ReadFromCSV(File);
                        DynamicCalibrationData.ApplyCalculations(measurementSamples, SpringRate, Mass, DampingConstant,
                            ApplyFilter, IncludeTestDistance);
                    });

                    // After the await, execution continues on the UI thread's context, which
                    // touching Samples bindings and placeHolderGraphs.Content requires.
                    Samples = new ObservableCollection<DynamicCalibrationData>(measurementSamples);
                    placeHolderGraphs.Content = GetControl(Samples);
                }
            }

            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Recalculates the existing samples in place with the current option values. Because the
        /// Samples reference is unchanged, no Samples notification fires, so the graphs are rebuilt
        /// explicitly afterwards.
        /// </summary>
        private async void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnCalculate_Click");
            Cursor oldCursor = Cursor;

            try
            {
                Cursor = Cursors.Wait;

                await Task.Factory.StartNew(() => {
                    Utils45.LogStartBackgroundTask(null, "btnCalculate_Click");
                    DynamicCalibrationData.ApplyCalculations(Samples, SpringRate, Mass, DampingConstant,
                        ApplyFilter, IncludeTestDistance);
                });

                placeHolderGraphs.Content = GetControl(Samples);
            }

            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }

            finally
            {
                Cursor = oldCursor;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread; with no samples loaded it does nothing.
        /// </summary>
        private void btnShowResultsInSpreadSheet_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnShowResultsInSpreadSheet_Click");

            try
            {
                ShowResultsInSpreadsheet(Samples);
            }

            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }

        /// <summary>
        /// Only logs the slider change; the value itself reaches Mass through its binding.
        /// </summary>
        private void SliderMass_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this, "SliderMass_SourceUpdated");
        }

        /// <summary>
        /// Only logs; the binding updates DampingConstant, and recalculation waits for
        /// btnCalculate_Click.
        /// </summary>
        private void SliderDampingConstant_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            Utils45.OperatorLogSend(this, "SliderDampingConstant_SourceUpdated");
        }

        /// <summary>
        /// Rebuilds the graphs from the current samples without recalculating, so changed Show
        /// flags take effect.
        /// </summary>
        private void btnAnySelection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnAnySelection_Click");

            try
            {
                placeHolderGraphs.Content = GetControl(Samples);
            }

            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }
    }
}
