/*
 * Collects dimensional calibration measurements for one camera, keeps them in a bindable list for
 * the grid, and turns them into statistics, XML files and reports. On Loaded it prepares the
 * report folder, takes the calibration properties provider from the bound Camera and creates a
 * fresh CalibrationData. The handlers that calculate, save, export or show a report first call
 * ViewModelToModel, which copies the grid list into CalibrationData and refreshes its statistics,
 * so the model matches what the operator sees. Opening a file replaces both CalibrationData and
 * the grid list with what was read. The handlers with a body log the operator action and pass any
 * exception to Utils.HandleException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Microsoft.Win32;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.SigmaInterfaces;
using WELRORA.Calibration;

namespace WELRORA.xuEye
{
    /// <summary>
    /// Interaction logic for UserControlCalibrateObjectDimensions.xaml
    /// </summary>
    public partial class UserControlCalibrateObjectDimensions : UserControlNotifyPropertyChanged
    {
        /// <summary>
        /// Set only in the Loaded handler; saving and the open dialog build their paths from it, so
        /// both need Loaded to have run.
        /// </summary>
        private string directoryCalibrationReports;
        /// <summary>
        /// Shared by saved file names and the open dialog filter, so a file saved here matches the
        /// pattern offered when opening.
        /// </summary>
        private const string prefixGRRDimensional = "GRRDimensional";

        // while these are not supposed to change while camera is active ... quick'n dirty to avoid callback hell: make them non-readonly:
        private string baseNameGRR;

        // A dependency property in WPF also allows a style to change its value and some other goodies...
        public static readonly DependencyProperty CameraProperty
            = DependencyProperty.Register(nameof(Camera), typeof(uEyeCamera), typeof(UserControlCalibrateObjectDimensions), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Stays null until the first entry is added or a file is opened; Index values are kept as
        /// 1..n by the add handler and Renumber.
        /// </summary>
        private ObservableCollection<CalibrationEntryWithTargetValue> _calibrationEntries;

        /// <summary>
        /// The model that receives the entries, computes statistics and is written to and read from
        /// XML.
        /// </summary>
        private CalibrationDataDimensional _calibrationData;
        /// <summary>
        /// When set, ShowGRRReport builds a second data set from it for comparison; when null, the
        /// report receives null in its place.
        /// </summary>
        private CalibrationDataDimensional _previousCalibrationData;
        private ICalibrationPropertiesProvider _calibrationPropertiesProvider;

        public ObservableCollection<CalibrationEntryWithTargetValue> CalibrationEntries
        {
            get => _calibrationEntries;
            set
            {
                // Reference comparison: assigning the same instance raises nothing, while adds,
                // removes and clears on the current collection are reported by
                // ObservableCollection itself.
                if (_calibrationEntries != value)
                {
                    _calibrationEntries = value;
                    OnPropertyChanged();
                }
            }
        }

        public CalibrationDataDimensional CalibrationData
        {
            get => _calibrationData;
            set
            {
                // Only replacing the object notifies; statistics updated inside the same instance
                // do not raise a change for this property.
                if (_calibrationData != value)
                {
                    _calibrationData = value;
                    OnPropertyChanged();
                }
            }
        }

        public CalibrationDataDimensional PreviousCalibrationData
        {
            get => _previousCalibrationData;
            set
            {
                if (_previousCalibrationData != value)
                {
                    _previousCalibrationData = value;
                    OnPropertyChanged();
                }
            }
        }

        public ICalibrationPropertiesProvider CalibrationPropertiesProvider
        {
            get => _calibrationPropertiesProvider;
            set
            {
                if (_calibrationPropertiesProvider != value)
                {
                    _calibrationPropertiesProvider = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Wird von etlichen internen und auch externen Funktionen verwendet, deshalb muss sie extra vorhanden sein.
        /// </summary>
        public uEyeCamera Camera
        {
            // Read through the WPF property system, so the value can come from a binding or a
            // style rather than a direct assignment.
            get => (uEyeCamera)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        public bool ShowDemoButton => false;

        public UserControlCalibrateObjectDimensions()
        {
            InitializeComponent();

            // Set before Loaded so bindings in the XAML resolve against this control from the
            // start.
            DataContext = this; // einige Controls verwenden das DataContext-Property als Grundlage für einen Binding-Pfad.
            // Camera-dependent setup waits for Loaded because a Camera supplied by a binding or an
            // object initializer is not yet available while the constructor runs.
            Loaded += (s, e) =>
            {
                try
                {
                    // The folder is created if missing, so the save and open handlers can use it
                    // without checking.
                    directoryCalibrationReports = Path.Combine(Utils.BaseDir, "CameraCalibrationReports");
                    Utils.CreateDirectories(directoryCalibrationReports);

                    CalibrationPropertiesProvider = Camera.CalibrationPropertiesProvider;

                    baseNameGRR = prefixGRRDimensional + '_' + Camera?.SerialNumber;

                    // If any step above throws, the remaining fields stay unset and the exception
                    // goes to Utils.HandleException.
                    CalibrationData = CalibrationDataDimensional.Init(Camera, CalibrationPropertiesProvider);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            };
        }

        private void btnCalibrationAddEntry_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Created lazily, so the first add works even before any file was opened.
                if (CalibrationEntries == null)
                {
                    CalibrationEntries = new ObservableCollection<CalibrationEntryWithTargetValue>();
                }

                // Index is Count + 1, so with three entries the new one gets 4; the target value
                // is taken from the calibration sheet at the moment of adding.
                CalibrationEntries.Add(
                    new CalibrationEntryWithTargetValue
                    {
                        Index = 1 + CalibrationEntries.Count,
                        Time = DateTime.Now,
                        TargetValue = CalibrationData.CalibrationSheet.TargetValue
                    });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationPrintReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ShowGRRReport(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationExportReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Export only pushes the entries into the model and refreshes the statistics; no
                // file is written here.
                ViewModelToModel();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationEditReport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                ShowGRRReport(true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationDemo_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCalculate_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Copies the grid entries into the model first, so the statistics are computed
                // from what is currently shown.
                ViewModelToModel();
                CalibrationData.UpdateStatistics();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSaveCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The file name uses the data set's own Time rather than the clock, so saving the
                // same data set again writes to the same name and XmlWriter.Create replaces the
                // earlier file.
                DateTime now = CalibrationData.Time;
                ViewModelToModel();

                // For serial 1234 the name becomes GRRDimensional_1234_ followed by the formatted
                // time.
                var filename = Path.Combine(directoryCalibrationReports, prefixGRRDimensional + '_' + CalibrationData.CameraSerialNumber + '_' + Utils.FormatDateTimeForFileName(now));
                // Adds .xml, or replaces whatever follows the last dot if the name already has
                // one.
                filename = Path.ChangeExtension(filename, ".xml");

                // The DimensionalCalibrationData wrapper is the same root element that
                // ReadStartElement skips when a file is opened.
                using (XmlWriter xmlWriter = XmlWriter.Create(filename, Utils.MyXmlWriterSettings))
                {
                    xmlWriter.WriteStartElement("DimensionalCalibrationData");
                    CalibrationData.WriteXml(xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                Utils.ReportProgress("Saved '" + Path.GetFileNameWithoutExtension(filename) + "'");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnOpenCalibration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var dlgOpen = new OpenFileDialog();
                dlgOpen.InitialDirectory = directoryCalibrationReports;
                // Offers only files for the current data set's serial number, for example
                // GRRDimensional_1234_*.xml, with an All files fallback.
                dlgOpen.Filter = "GR&R file (" + prefixGRRDimensional + "_" + CalibrationData.CameraSerialNumber + "_*.xml)|" + prefixGRRDimensional + "_" + CalibrationData.CameraSerialNumber + "_*.xml|All files (*.*)|*.*";
                // ShowDialog returns a nullable bool, so both cancel and null skip loading.
                if (dlgOpen.ShowDialog() == true)
                {
                    var filename = dlgOpen.FileName;
                    // Reading into a new object leaves CalibrationData untouched if the file fails
                    // to parse.
                    var newItem = new CalibrationDataDimensional();
                    using (XmlReader xmlReader = XmlReader.Create(filename))
                    {
                        xmlReader.ReadStartElement();
                        newItem.ReadXml(xmlReader);
                    }

                    CalibrationData = newItem;

                    // The grid gets its own collection built from the loaded entries; the model
                    // receives them again on the next ViewModelToModel.
                    CalibrationEntries = new ObservableCollection<CalibrationEntryWithTargetValue>(CalibrationData.CalibrationEntries);

                    Utils.ReportProgress("Opened '" + Path.GetFileNameWithoutExtension(filename) + "'");
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnDeleteSelectedEntry_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // funktioniert deshalb, weil ja dieser Button im DataContext des entsprechenden Daten-Grid-Items liegt.
                var item = (sender as Button).DataContext as CalibrationEntryWithTargetValue;

                // Removing and then renumbering keeps Index contiguous: deleting entry 2 of 1, 2,
                // 3 leaves 1, 2.
                CalibrationEntries.Remove(item);

                Renumber(CalibrationEntries);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnCalibrationNew_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The list is cleared in place, so the grid sees the change through collection
                // events and keeps the same instance.
                CalibrationData = CalibrationDataDimensional.Init(Camera, CalibrationPropertiesProvider);
                CalibrationEntries?.Clear();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Overwrites Index with 1, 2, 3 … in enumeration order; an empty sequence changes nothing.
        /// </summary>
        private static void Renumber<T>(IEnumerable<T> calibrationEntries)  where T : CalibrationEntryBase
        {
            int counter = 1;
            foreach (var item in calibrationEntries)
            {
                item.Index = counter++;
            }
        }

        /// <summary>
        /// ToList takes a snapshot, so later grid edits do not reach the model until this runs
        /// again; it needs CalibrationEntries to exist, which means an add or an open has happened
        /// first.
        /// </summary>
        private void ViewModelToModel()
        {
            CalibrationData.CalibrationEntries = CalibrationEntries.ToList();
            CalibrationData.UpdateStatistics();
        }

        /// <summary>
        /// The Edit button passes true and the Print button false; the report receives new objects
        /// built from the current and previous data with the argument 1e6, labelled in µm, rather
        /// than the bound objects themselves.
        /// </summary>
        private void ShowGRRReport(bool edit)
        {
            ViewModelToModel();
            var pathTemplate = Path.Combine(Utils.BaseDir, "Reports", "ReportGRRObjectDimensions.mrt");
            var reportGenerator = Camera.calibrationReportGenerator;

            var dataCurrent = new CalibrationDataDimensional(CalibrationData, 1e6);
            var dataPrevious = PreviousCalibrationData != null ? new CalibrationDataDimensional(PreviousCalibrationData, 1e6) : null;

            reportGenerator.ShowCalibrationReport(pathTemplate, "GR&R of object dimensions", "µm", dataPrevious, dataCurrent, edit);
        }
    }
}
