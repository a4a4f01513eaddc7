/*
 * Automation step that runs a HALCON script through the tester's script runner, passing it a CSV
 * file path built from the automation name, script name, procedure name and run number. It also
 * carries its own editing commands. One command lets the user pick an .hdev file, which is stored
 * both in SelectedHalconScriptFile and in ScriptSettings. Another opens a settings window for
 * ScriptSettings, and IsEditHalconScriptSettingsEnabled is true only once a non-blank file path is
 * set. The dialog service is created per instance in the constructor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using WELRORA.HalconScriptRunner.Models;
using WELRORA.HalconScriptRunner.ServiceUI;
using WELRORA.HalconScriptRunner.UI.ViewModels;
using WELRORA.HalconScriptRunner.UI.Views;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class RunHalconScriptEntry : AutomationEntry
    {
        [XmlIgnore] private readonly IDialogServiceUi _dialogService;
        private string _selectedHalconScriptFile;

        [XmlIgnore] public override string TypeName => Resources.Run_halcon_script;

        [XmlIgnore] public override bool SupportEditAction => true;

        [XmlIgnore] public ICommand EditHalconScriptSettingsCommand { get; private set; }

        [XmlIgnore] public ICommand SelectHalconScriptFileCommand { get; private set; }

        /// <summary>
        /// Raised together with SelectedHalconScriptFile so that bindings re-read it.
        /// </summary>
        [XmlIgnore]
        public bool IsEditHalconScriptSettingsEnabled => !string.IsNullOrWhiteSpace(_selectedHalconScriptFile);

        public string SelectedHalconScriptFile
        {
            get => _selectedHalconScriptFile;
            set
            {
                if (_selectedHalconScriptFile != value)
                {
                    _selectedHalconScriptFile = value;
                    OnPropertyChanged(nameof(SelectedHalconScriptFile));
                    OnPropertyChanged(nameof(IsEditHalconScriptSettingsEnabled));
                }
            }
        }

        public HalconScriptSettings ScriptSettings { get; set; }

        [XmlIgnore] private readonly string _directory = Path.Combine(Utils.BaseDir, "Halcon", "ScriptRunner");

        public RunHalconScriptEntry()
        {
            _dialogService = new DialogServiceUi();
            _dialogService.Initialize("", "WELRORA");

            CommandType = (byte)ENAutomationCommandTypes.RunHalconScript;
            ScriptSettings = new HalconScriptSettings();

            #region UICommands

            EditHalconScriptSettingsCommand = new RelayCommand(EditHalconScriptSettings);
            SelectHalconScriptFileCommand = new RelayCommand(SelectHalconScriptFile);

            #endregion
        }

        /// <summary>
        /// Returns without error when there are no settings or no runner. For example, automation
        /// "Line1", a script path ending in "measure.hdev", procedure "Main" and run 7 give
        /// Line1_measure_Main_7.csv under BaseDir\Halcon\ScriptRunner.
        /// </summary>
        public override async Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            if (ScriptSettings == null)
                return;

            var runner = GetTester()?.HalconScriptRunner;
            if (runner == null)
                return;

            var automation = GetAutomation();
            var automationName = automation.AutomationName;
            var runNr = automation.GetRunStorage().RunNr;
            var scriptName = Path.GetFileNameWithoutExtension(ScriptSettings.ScriptFilePath);
            var filePath = Path.Combine(_directory, $"{automationName}_{scriptName}_{ScriptSettings.ProcedureName}_{runNr}.csv");

            await runner.RunScriptAsync(ScriptSettings, filePath);
        }

        private void EditHalconScriptSettings()
        {
            // Cameras are passed as a map from serial number to handle id. ToDictionary throws if
            // two opened cameras share a serial number, and with no tester the map is null.
            var halconScriptEditSettingsViewModel = new HalconScriptEditSettingsViewModel(_dialogService,
                GetTester()?.CameraManagementService.GetOpenedCameras()
                    .ToDictionary(c => c.GetSerialNumber(), c => c.GetCameraHandleId()),
                ScriptSettings);

            var halconScriptEditSettingsWindow = new HalconScriptEditSettingsWindow
            {
                DataContext = halconScriptEditSettingsViewModel
            };

            // Show does not wait for the window to close, so the path copied next is the one
            // ScriptSettings holds when the window opens.
            halconScriptEditSettingsWindow.Show();
            SelectedHalconScriptFile = ScriptSettings.ScriptFilePath;
        }

        private void SelectHalconScriptFile()
        {
            var path = _dialogService.GetFilePathDialog("Select Halcon script file", "", "HDEV files|*.hdev", ".hdev", true);
            // A blank result, or a path that does not exist, leaves both stored paths unchanged.
            if (string.IsNullOrWhiteSpace(path))
                return;

            if (!File.Exists(path))
                return;

            SelectedHalconScriptFile = path;
            ScriptSettings.ScriptFilePath = path;
        }

        public override string ToString()
        {
            return $"Run halcon script entry, script = {ScriptSettings.ScriptFilePath}";
        }
    }
}
