using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using System.Windows.Input;
using WELRORA.NuGet.GenICam;

namespace WELRORA.CameraService.UI.ViewModels
{
    /// <summary>
    /// Provides properties for color enhancement using color correction matrix (CCM).
    /// </summary>
    public class ViewModelColorCorrectionMatrix : BindableBase
    {
        private ICameraServiceUi _camera;
        private int _selectedColorCorrectionTypeIndex;
        private List<string> _colorCorrectionTypes;
        private ObservableCollection<ObservableCollection<double>> _colorCorrectionMatrix;
        private int _selectedPixelFormatIndex;
        private List<string> _pixelFormats;

        /// <summary>
        /// Gets the command to execute when the window is loaded.
        /// </summary>
        public ICommand OnLoadCommand { get; private set; }

        /// <summary>
        /// Gets the command to execute when the window is unloaded.
        /// </summary>
        public ICommand OnUnloadCommand { get; private set; }

        /// <summary>
        /// Gets the command to execute when the color correction matrix is saved.
        /// </summary>
        public ICommand SaveMatrixCommand { get; private set; }

        /// <summary>
        /// Gets or sets the selected index of the color correction matrix types.
        /// </summary>
        public int SelectedColorCorrectionTypeIndex
        {
            get => _selectedColorCorrectionTypeIndex;
            set
            {
                // Without a camera the index stays unchanged, because there is no device to write
                // the type to.
                if (_camera == null)
                {
                    return;
                }

                if (_selectedColorCorrectionTypeIndex != value)
                {
                    _selectedColorCorrectionTypeIndex = value;
                    // The device type is written first so that the matrix reload below reads the
                    // values of the new type.
                    _camera.SetParameterValue(GenICamParameterId.DeviceColorCorrectionType, ColorCorrectionTypes[_selectedColorCorrectionTypeIndex]);
                    LoadColorCorrectionMatrix();
                    RaisePropertyChanged(nameof(SelectedColorCorrectionTypeIndex));
                    // Editing depends on the type just set, so the view has to query it again.
                    RaisePropertyChanged(nameof(IsMatrixEditingEnabled));
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of available color correction matrix types.
        /// </summary>
        public List<string> ColorCorrectionTypes
        {
            get => _colorCorrectionTypes;
            set => SetProperty(ref _colorCorrectionTypes, value);
        }

        /// <summary>
        /// Gets or sets the color correction matrix.
        /// </summary>
        public ObservableCollection<ObservableCollection<double>> ColorCorrectionMatrix
        {
            get => _colorCorrectionMatrix;
            set
            {
                SetProperty(ref _colorCorrectionMatrix, value);
                // The enabled flag is read from the device, so it is refreshed whenever a new
                // matrix is loaded.
                RaisePropertyChanged(nameof(IsColorCorrectionMatrixEnabled));
            }
        }

        /// <summary>
        /// Gets a value indicating whether matrix editing is enabled.
        /// Matrix editing is enabled when the device matrix type is set to UserDefined and the camera is not streaming.
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsMatrixEditingEnabled
        {
            get
            {
                if (_camera == null)
                {
                    return false;
                }

                // Read from the device each time rather than cached, so it reflects changes made
                // outside this view.
                _camera.GetParameterValue(GenICamParameterId.DeviceColorCorrectionType, out string colorCorrectionType);
                return colorCorrectionType == ColorCorrectionMatrixType.UserDefined.ToString() && !_camera.IsStreaming();
            }
        }

        /// <summary>
        /// Gets or sets the selected index of the pixel formats.
        /// </summary>
        public int SelectedPixelFormatIndex
        {
            get => _selectedPixelFormatIndex;
            set
            {
                if (_camera == null)
                {
                    return;
                }

                if (_selectedPixelFormatIndex != value)
                {
                    _selectedPixelFormatIndex = value;
                    // The format name is taken by index from PixelFormats, so the index must lie
                    // within that list.
                    _camera.SetParameterValue(GenICamParameterId.DevicePixelFormat, PixelFormats[_selectedPixelFormatIndex]);
                    RaisePropertyChanged(nameof(SelectedPixelFormatIndex));
                    // Changing the pixel format can change the device status, so Status is raised
                    // as well.
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of available pixel formats.
        /// </summary>
        public List<string> PixelFormats
        {
            get => _pixelFormats;
            set => SetProperty(ref _pixelFormats, value);
        }

        /// <summary>
        /// Gets a value indicating whether color correction matrix is enabled.
        /// Color correction matrix is enabled when the device color correction mode is set to On (1).
        /// </summary>
        /// <returns>True or false.</returns>
        public bool IsColorCorrectionMatrixEnabled
        {
            get
            {
                if (_camera == null)
                {
                    return false;
                }

                _camera.GetParameterValue(GenICamParameterId.DeviceColorCorrectionMode, out string colorCorrectionMode);
                return colorCorrectionMode == ColorCorrectionMode.On.ToString();
            }
            set
            {
                if (_camera == null)
                {
                    return;
                }

                // The mode is sent as the enum member name, the same text the getter compares
                // against.
                string colorCorrectionMode = value ? ColorCorrectionMode.On.ToString() : ColorCorrectionMode.Off.ToString();
                _camera.SetParameterValue(GenICamParameterId.DeviceColorCorrectionMode, colorCorrectionMode);

                RaisePropertyChanged(nameof(IsColorCorrectionMatrixEnabled));
                RaisePropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Gets a value indicating the device status, since the color correction matrix it enabled.
        /// </summary>
        public string Status
        {
            get
            {
                if (_camera == null)
                {
                    return "-";
                }

                _camera.GetParameterValue(GenICamParameterId.DeviceStatus, out string status);
                return status;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelColorCorrectionMatrix"/> class.
        /// </summary>
        /// <param name="camera">The camera.</param>
        public ViewModelColorCorrectionMatrix(ICameraServiceUi camera)
        {
            _camera = camera;

            // The types load first; their setter reloads the matrix, and the load after it covers
            // the case where the index did not change.
            LoadColorCorrectionMatrixTypes();
            LoadColorCorrectionMatrix();
            LoadPixelFormats();
            InitializeCommands();
        }

        /// <summary>
        /// Initializes commands.
        /// </summary>
        private void InitializeCommands()
        {
            OnLoadCommand = new RelayCommand(OnWindowLoad);
            OnUnloadCommand = new RelayCommand(OnWindowUnload);
            SaveMatrixCommand = new RelayCommand(SaveColorCorrectionMatrix);
        }

        /// <summary>
        /// Overall load. Pause live streaming - if used - to see the color enhancements.
        /// </summary>
        private async void OnWindowLoad()
        {
            if (_camera == null)
            {
                return;
            }

            // The window can show before the stream has actually paused, so the editing flag is
            // queried again once the pause has completed.
            await _camera.PauseStreamingAsync();
            RaisePropertyChanged(nameof(IsMatrixEditingEnabled));
        }

        /// <summary>
        /// Overall unload. Resume live streaming - if used - to see the normal camera view.
        /// </summary>
        private void OnWindowUnload()
        {
            if (_camera == null)
            {
                return;
            }

            _camera.ResumeStreamingAsync();
        }

        /// <summary>
        /// Save the color correction matrix, camera supports GenICam.
        /// </summary>
        private void SaveColorCorrectionMatrix()
        {
            // Only a user-defined matrix is written back; any other type returns without touching
            // the device.
            if (_camera == null || ColorCorrectionTypes == null || ColorCorrectionTypes[SelectedColorCorrectionTypeIndex] != ColorCorrectionMatrixType.UserDefined.ToString())
            {
                return;
            }

            // index for each NodeValue case
            foreach (var entry in Enum.GetNames(typeof(ColorCorrectionMatrixEntry)))
            {
                // The fifth and sixth characters of each entry name give row and column; with
                // names like "Gain01", row 0 and column 1.
                int j = Convert.ToInt32(entry[4].ToString());
                int k = Convert.ToInt32(entry[5].ToString());
                // The index is selected first, because the value node addresses whichever entry is
                // currently selected.
                _camera.SetParameterValue(GenICamParameterId.DeviceColorCorrectionMatrixIndex, entry);
                _camera.SetParameterValue(GenICamParameterId.DeviceColorCorrectionMatrixValue, ColorCorrectionMatrix[j][k]);
            }
        }

        /// <summary>
        /// Load the color correction matrix types, camera supports GenICam.
        /// </summary>
        private void LoadColorCorrectionMatrixTypes()
        {
            if (_camera == null)
            {
                return;
            }

            var colorCorrectionMatrixType = _camera.GetParameter(GenICamParameterId.DeviceColorCorrectionType)?.GetSpecific<string>();
            if (colorCorrectionMatrixType == null)
            {
                return;
            }

            ColorCorrectionTypes = new List<string>(colorCorrectionMatrixType.Values);
            // IndexOf gives -1 if the current value is not in the list, which would break a later
            // lookup by index.
            SelectedColorCorrectionTypeIndex = colorCorrectionMatrixType.Values.IndexOf(colorCorrectionMatrixType.Value);
        }

        /// <summary>
        /// Load the color correction matrix, camera supports GenICam.
        /// </summary>
        private void LoadColorCorrectionMatrix()
        {
            if (_camera == null)
            {
                return;
            }

            // The matrix is 3 by 3; entries the enum does not name remain 0.
            var ccMatrix = new ObservableCollection<ObservableCollection<double>>()
            {
                new ObservableCollection<double>() { 0, 0, 0 },
                new ObservableCollection<double>() { 0, 0, 0 },
                new ObservableCollection<double>() { 0, 0, 0 },
            };

            foreach (var entry in Enum.GetNames(typeof(ColorCorrectionMatrixEntry)))
            {
                // Selecting an entry moves the device's index node, so the read below returns the
                // value of that entry.
                _camera.SetParameterValue(GenICamParameterId.DeviceColorCorrectionMatrixIndex, entry);

                _camera.GetParameterValue(GenICamParameterId.DeviceColorCorrectionMatrixValue, out double nodeValue);
                int j = Convert.ToInt32(entry[4].ToString());
                int k = Convert.ToInt32(entry[5].ToString());
                ccMatrix[j][k] = nodeValue;
            }

            ColorCorrectionMatrix = new ObservableCollection<ObservableCollection<double>>(ccMatrix);
        }

        /// <summary>
        /// Get the list of pixel formats and the current pixel format, camera supports GenICam.
        /// </summary>
        private void LoadPixelFormats()
        {
            if (_camera == null)
            {
                return;
            }

            var pixelFormat = _camera.GetParameter(GenICamParameterId.DevicePixelFormat)?.GetSpecific<string>();
            if (pixelFormat == null)
            {
                return;
            }

            PixelFormats = pixelFormat.Values;
            // Setting the index here also writes the same format back to the camera when it
            // differs from 0.
            SelectedPixelFormatIndex = pixelFormat.Values.IndexOf(pixelFormat.Value);
        }
    }
}
