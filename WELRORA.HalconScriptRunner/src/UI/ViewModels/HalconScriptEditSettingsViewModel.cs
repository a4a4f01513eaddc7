using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using WELRORA.HalconScriptRunner.Models;
using WELRORA.NuGet.DialogService.ServiceUI;
using WELRORA.NuGet.MVVM.Commands;

namespace WELRORA.HalconScriptRunner.UI.ViewModels
{
    /// <summary>
    /// Edits the settings of a Halcon script run: the script file, the procedure, the opened
    /// cameras the script uses (their handle ids go to ClosedCameraIds) and the input and output
    /// parameters. Changes go
    /// straight into the settings object the automation entry holds.
    /// </summary>
    public class HalconScriptEditSettingsViewModel : ViewModelBase
    {
        private readonly IDialogServiceUi _dialogService;
        private readonly HalconScriptSettings _settings;

        /// <param name="cameras">Opened cameras: serial number to camera handle id (may be null).</param>
        public HalconScriptEditSettingsViewModel(IDialogServiceUi dialogService, Dictionary<string, string> cameras, HalconScriptSettings settings)
        {
            _dialogService = dialogService;
            _settings = settings ?? new HalconScriptSettings();
            Cameras = new ObservableCollection<CameraUsedByScript>((cameras ?? new Dictionary<string, string>())
                .Select(c => new CameraUsedByScript(_settings, c.Key, c.Value)));
            InputParameters = new ObservableCollection<HalconScriptParameter>(_settings.InputParameters);
            OutputParameters = new ObservableCollection<string>(_settings.OutputParameters);
            InputParameters.CollectionChanged += (s, e) => _settings.InputParameters = InputParameters.ToList();
            OutputParameters.CollectionChanged += (s, e) => _settings.OutputParameters = OutputParameters.ToList();
            SelectScriptFileCommand = new RelayCommand(SelectScriptFile);
        }

        public ObservableCollection<CameraUsedByScript> Cameras { get; }
        public ObservableCollection<HalconScriptParameter> InputParameters { get; }
        public ObservableCollection<string> OutputParameters { get; }
        public ICommand SelectScriptFileCommand { get; }

        public string ScriptFilePath
        {
            get => _settings.ScriptFilePath;
            set { _settings.ScriptFilePath = value; OnPropertyChanged(); }
        }

        public string ProcedureName
        {
            get => _settings.ProcedureName;
            set { _settings.ProcedureName = value; OnPropertyChanged(); }
        }

        private void SelectScriptFile()
        {
            var path = _dialogService?.GetFilePathDialog("Select Halcon script file", "", "HDEV files|*.hdev", ".hdev", true);
            if (!string.IsNullOrWhiteSpace(path))
                ScriptFilePath = path;
        }
    }

    /// <summary>An opened camera (serial number, handle id) and whether the script uses it.</summary>
    public class CameraUsedByScript : ViewModelBase
    {
        private readonly HalconScriptSettings _settings;

        public CameraUsedByScript(HalconScriptSettings settings, string serialNumber, string handleId)
        {
            _settings = settings;
            SerialNumber = serialNumber;
            HandleId = handleId;
        }

        public string SerialNumber { get; }
        public string HandleId { get; }

        public bool IsUsedByScript
        {
            get => _settings.ClosedCameraIds.Contains(HandleId);
            set
            {
                if (value == IsUsedByScript)
                    return;
                if (value)
                    _settings.ClosedCameraIds.Add(HandleId);
                else
                    _settings.ClosedCameraIds.Remove(HandleId);
                OnPropertyChanged();
            }
        }
    }
}
