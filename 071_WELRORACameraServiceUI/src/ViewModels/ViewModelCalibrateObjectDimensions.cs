/*
 * Edits a dimensional gauge-repeatability calibration and the list of measurement entries behind
 * it. It can start one, add and delete entries, save it as JSON, reopen a JSON or older XML file,
 * and show or edit its report. Entries are edited in the bindable CalibrationEntries collection.
 * They reach CalibrationData only when UpdateCalibration copies them over and recomputes the
 * statistics, which happens before every save and report. NewCalibration also runs on demand from
 * AddCalibrationEntry, so the first added entry works even if no calibration was started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml;
using WELRORA.Calibration;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CameraService.UI.ViewModels
{
    public class ViewModelCalibrateObjectDimensions : BindableBase
    {
        /// <summary>
        /// Starts every saved file name and the open-dialog filter, so files saved here match that
        /// filter.
        /// </summary>
        private const string PrefixGrrDimensional = "GRRDimensional";

        private readonly CalibrationProperties _calibrationProperties;
        private readonly ICalibrationReportGenerator _reportGenerator;
        private readonly IDialogServiceUi _dialogService;
        private readonly ISerializationServiceUi _jsonSerializer;
        private readonly BackwardsCompatibleXmlReader _backwardsCompatibleXmlReader;
            
        private string _cameraSerialNumber;
        private CalibrationDataDimensional _calibrationData;
        /// <summary>
        /// Working copy of the entries for the view. CalibrationData.CalibrationEntries is
        /// overwritten from it on save or report, and it is rebuilt from the data on open.
        /// </summary>
        private ObservableCollection<CalibrationEntryWithTargetValue> _calibrationEntries;

        public string TesterSerialNumber => _calibrationProperties.TesterSerialNumber;

        public string CameraSerialNumber
        {
            get => _cameraSerialNumber;
            set => SetProperty(ref _cameraSerialNumber, value);
        }

        public CalibrationDataDimensional CalibrationData
        {
            get => _calibrationData;
            set => SetProperty(ref _calibrationData, value);
        }

        public ObservableCollection<CalibrationEntryWithTargetValue> CalibrationEntries
        {
            get => _calibrationEntries;
            set => SetProperty(ref _calibrationEntries, value);
        }

        public ICommand DeleteSelectedEntryCommand { get; private set; }

        public ICommand NewCalibrationCommand { get; private set; }

        public ICommand AddCalibrationEntryCommand { get; private set; }


        public ICommand PrintCalibrationReportCommand { get; private set; }

        public ICommand EditCalibrationReportCommand { get; private set; }

        public ICommand SaveCalibrationCommand { get; private set; }

        public ICommand OpenCalibrationCommand { get; private set; }

        public ViewModelCalibrateObjectDimensions(string cameraSerialNumber, CalibrationProperties calibrationProperties, ICalibrationReportGenerator reportGenerator)
        {
            CameraSerialNumber = cameraSerialNumber;
            _calibrationProperties = calibrationProperties;
            _reportGenerator = reportGenerator;

            _dialogService = new DialogServiceUi();
            _jsonSerializer = new SerializationServiceUi();
            _backwardsCompatibleXmlReader = new BackwardsCompatibleXmlReader();

            _dialogService.Initialize("Condor Sigma", "WELRORA");
            _jsonSerializer.Initialize(SerializationType.Json);

            InitializeCommands();
        }

        /// <summary>
        /// Folder used both to save calibrations and as the starting folder of the open dialog.
        /// </summary>
        private string _directoryCalibrationReports = System.IO.Path.Combine(Utils.BaseDir, "CameraCalibrationReports");

        private void InitializeCommands()
        {
            // DeleteSelectedEntry is called once here and returns the handler, which receives the
            // view's selected item as its parameter.
            DeleteSelectedEntryCommand = new DelegateCommand(DeleteSelectedEntry());
            NewCalibrationCommand = new RelayCommand(NewCalibration);
            AddCalibrationEntryCommand = new RelayCommand(AddCalibrationEntry);
            PrintCalibrationReportCommand = new RelayCommand(PrintCalibrationReport);
            EditCalibrationReportCommand = new RelayCommand(EditCalibrationReport);
            SaveCalibrationCommand = new RelayCommand(SaveCalibration);
            OpenCalibrationCommand = new RelayCommand(OpenCalibration);
        }

        private void NewCalibration()
        {
            DateTime now = DateTime.Now;

            // Builds fresh calibration data from the current time, with a due time 365 days later.
            // The certificate id is the camera serial, an underscore and the time as
            // yyyyMMdd_HHmm. With no calibration properties, the copied fields stay null.
            CalibrationData = new CalibrationDataDimensional
            {
                Time = now,
                DueTime = now + TimeSpan.FromDays(365),
                SoftwareVersion = _calibrationProperties?.SoftwareVersion,
                UserName = _calibrationProperties?.UserName,
                TesterName = _calibrationProperties?.TesterName,
                TesterSerialNumber = _calibrationProperties?.TesterSerialNumber,
                CustomerName = _calibrationProperties?.CustomerName,
                CertificateId = $"{CameraSerialNumber}_{now:yyyyMMdd_HHmm}",
                CameraSerialNumber = CameraSerialNumber,
                CalibrationSheet = new CalibrationToolSetWithTargetValue(),
            };

            // The existing collection is emptied rather than replaced, so bindings keep the same
            // instance; a null collection stays null.
            CalibrationEntries?.Clear();
        }

        private void AddCalibrationEntry()
        {
            // The collection and the calibration data must both exist before adding, because the
            // new entry takes its target value from CalibrationData.CalibrationSheet.
            if(CalibrationEntries == null)
            {
                CalibrationEntries = new ObservableCollection<CalibrationEntryWithTargetValue>();
            }
            if (CalibrationData == null)
            {
                NewCalibration();
            }

            // Index is read before the add, so it runs from 1: with two entries present, the new
            // one gets Index 3.
            CalibrationEntries.Add(new CalibrationEntryWithTargetValue()
            {
                Index = CalibrationEntries.Count + 1,
                Time = DateTime.Now,
                TargetValue = CalibrationData.CalibrationSheet.TargetValue,
            });
        }

        private Action<object> DeleteSelectedEntry()
        {
            return x =>
            {
                // Parameters that are not an entry, such as null when nothing is selected, are
                // ignored.
                if (x is CalibrationEntryWithTargetValue entry)
                {
                    CalibrationEntries.Remove(entry);
                    RenumberCalibrationEntries();
                }
            };
        }

        /// <summary>
        /// Restores a gap-free 1-based sequence after a delete: entries 1, 2, 3 with 2 removed
        /// become 1, 2.
        /// </summary>
        private void RenumberCalibrationEntries()
        {
            int firstIndex = 1;
            foreach (CalibrationEntryWithTargetValue entry in CalibrationEntries)
            {
                entry.Index = firstIndex++;
            }
        }

        private void PrintCalibrationReport()
        {
            ShowGrrReport(edit: false);
        }

        private void EditCalibrationReport()
        {
            ShowGrrReport(edit: true);
        }


        private void SaveCalibration()
        {
            // The file name uses the calibration's own start time, so repeated saves of one
            // calibration map to the same path.
            DateTime idTime = CalibrationData.Time;
            UpdateCalibration();
            string fileName = PrefixGrrDimensional + "_" + CalibrationData.CameraSerialNumber;
            // For camera serial X this gives GRRDimensional_X_ followed by the formatted time in
            // the reports folder; the extension is then set to .json.
            string reportPath = Path.Combine(_directoryCalibrationReports, fileName + "_" + Utils.FormatDateTimeForFileName(idTime));
            reportPath = Path.ChangeExtension(reportPath, ".json");
            _jsonSerializer.Serialize(reportPath, CalibrationData);

        }

        private void OpenCalibration()
        {
            // For camera serial X, the first filter shows GRRDimensional_X_*.xml and
            // GRRDimensional_X_*.json together, and the second shows all files.
            string fileNameFilterParameter = PrefixGrrDimensional + "_" + CalibrationData.CameraSerialNumber + "_";
            string fileName = _dialogService.GetFileDialog(_directoryCalibrationReports, "GR&R file (" + fileNameFilterParameter + "*.xml, " + fileNameFilterParameter + "*.json" + ")" + 
                "|" + fileNameFilterParameter + "*.xml;" + fileNameFilterParameter + "*.json" + "|All files (*.*)|*.*", @"*.*");
            OpenReport(fileName);
        }

        private void OpenReport(string fileName)
        {
            // A cancelled dialog or a path that no longer exists leaves the loaded calibration and
            // entries unchanged.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (!File.Exists(fileName))
            {
                return;
            }

            // The comparison is case-sensitive. A file that is neither .json nor .xml loads
            // nothing new, and the entries below are rebuilt from the data already held.
            string extension = Path.GetExtension(fileName);
            if (extension.Equals(".json"))
            {
                CalibrationData = _jsonSerializer.Deserialize<CalibrationDataDimensional>(fileName);
            }
            else if (extension.Equals(".xml"))
            {
                using (XmlReader reader = XmlReader.Create(fileName))
                {
                    // Moves past the document's root start tag, so the reader is placed on the
                    // calibration content it expects.
                    reader.ReadStartElement();
                    CalibrationData = _backwardsCompatibleXmlReader.ReadCalibrationDataDimensionalXml(reader);
                }
            }

            // The view's collection is replaced with one built from the loaded data's entries.
            CalibrationEntries = new ObservableCollection<CalibrationEntryWithTargetValue>(CalibrationData.CalibrationEntries);
            Utils.ReportProgress("Opened '" + Path.GetFileNameWithoutExtension(fileName) + "'");
        }

        private void ShowGrrReport(bool edit)
        {
            // The report must see the current entries and freshly computed statistics.
            UpdateCalibration();
            string pathReportTemplate = Path.Combine(Utils.BaseDir, "Reports", "ReportGRRObjectDimensions.mrt");

            // Builds a second data object from the current one with a factor of 1000000; the
            // report receives it together with the µm unit label.
            CalibrationDataDimensional calibrationDataInMicrometer = new CalibrationDataDimensional(CalibrationData, 1000000);
            _reportGenerator.ShowCalibrationReport(pathReportTemplate, "GR&R of object dimensions", "µm", null, calibrationDataInMicrometer, edit);
        }

        /// <summary>
        /// Writes the edited entries into the calibration data and recomputes its statistics; both
        /// save and report run it first.
        /// </summary>
        private void UpdateCalibration()
        {
            CalibrationData.CalibrationEntries = CalibrationEntries.ToList();
            UpdateStatistics();
        }

        private void UpdateStatistics()
        {
            // Statistics use only each entry's Value, measured against the calibration sheet's
            // target value.
            List<double> values = CalibrationEntries.Select(entryWithTargetValue => entryWithTargetValue.Value).ToList();
            CalibrationData.Statistics = new WELRORA.Statistics.GeneralStatistics(CalibrationData.CalibrationSheet.TargetValue, values);
        }
    }
}
