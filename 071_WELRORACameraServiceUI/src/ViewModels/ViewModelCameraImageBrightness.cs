/*
 * Binds a camera's gain, exposure time and frame rate to the view, reading every value live from
 * the camera on each get. Setters clamp to the camera's range, and manual gain or exposure changes
 * are ignored while the matching auto mode is on. Turning on an auto mode, in the view or on the
 * camera, starts one background loop that raises change notifications for the gain and exposure
 * values until both auto modes are off or the loop is cancelled. Any camera parameter change
 * refreshes every bound property. StopUpdateAutoFeatures detaches from the camera and cancels and
 * disposes the loop's token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;

namespace WELRORA.CameraService.UI.ViewModels
{
    public class ViewModelCameraImageBrightness : BindableBase
    {
        private ICameraServiceUi _camera;

        /// <summary>
        /// Keeps a second polling loop from being started while one is already running.
        /// </summary>
        private bool _updateTaskRunning;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Frame rate floor in frames per second; exposure changes that would push the camera below
        /// it are undone.
        /// </summary>
        private const double MinimumAllowedFrameRate = 2.0;
        private const double MaximumAllowedExposureTime = 200000.0;

        public ICommand StopUpdateAutoFeaturesCommand { get; private set; }

        public bool IsAutoGainEnabled
        {
            get
            {
                if (_camera == null)
                {
                    return false;
                }
                _camera.GetParameterValue(GenICamParameterId.GainAuto, out string gainStatus);
                if (gainStatus == null)
                {
                    return false;
                }
                // Auto gain counts as enabled only when the camera reports the Continuous setting;
                // any other value, or none, means off.
                return gainStatus.Equals(CameraAutoSetting.Continuous.ToString());
            }
            set
            {
                _camera?.SetParameterValue(GenICamParameterId.GainAuto, value ? CameraAutoSetting.Continuous.ToString() : CameraAutoSetting.Off.ToString());
                // Only switching auto on starts polling; switching it off lets the running loop
                // end once both auto modes are off.
                if (value && !_updateTaskRunning)
                {
                    Task.Run(async () => await UpdateAutoFeaturesAsync(_cancellationTokenSource.Token).ConfigureAwait(false));
                }
                RaisePropertyChanged();
            }
        }

        public double MasterGainValue
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                _camera.GetParameterValue(GenICamParameterId.Gain, out double gain);
                return gain;
            }
            set
            {
                // While auto gain runs, the request is dropped. The notification still fires, so
                // the view re-reads the camera's value. Otherwise the value is clamped: with a
                // range of 0 to 24, a request of 30 becomes 24.
                if (!IsAutoGainEnabled)
                {
                    double newValue = Math.Max(MasterGainMinimum, Math.Min(value, MasterGainMaximum));
                    _camera?.SetParameterValue(GenICamParameterId.Gain, newValue);
                }
                RaisePropertyChanged();
            }
        }

        public double MasterGainMinimum
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                GenICamParameter<double> gainParameter = _camera.GetParameter(GenICamParameterId.Gain).GetSpecific<double>();
                // Falls back to 0 when the camera gives no typed parameter or no range.
                return gainParameter?.Range?.Minimum ?? 0;
            }
        }

        public double MasterGainMaximum
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                GenICamParameter<double> gainParameter = _camera.GetParameter(GenICamParameterId.Gain).GetSpecific<double>();
                return gainParameter?.Range?.Maximum ?? 0;
            }
        }

        public bool IsAutoExposureTimeEnabled
        {
            get
            {
                if (_camera == null)
                {
                    return false;
                }
                _camera.GetParameterValue(GenICamParameterId.ExposureAuto, out string exposureStatus);
                if (exposureStatus == null)
                {
                    return false;
                }
                return exposureStatus.Equals(CameraAutoSetting.Continuous.ToString());
            }
            set
            {
                _camera?.SetParameterValue(GenICamParameterId.ExposureAuto, value ? CameraAutoSetting.Continuous.ToString() : CameraAutoSetting.Off.ToString());
                if (value && !_updateTaskRunning)
                {
                    Task.Run(async () => await UpdateAutoFeaturesAsync(_cancellationTokenSource.Token).ConfigureAwait(false));
                }
                RaisePropertyChanged();
            }
        }

        public double ExposureTimeValue
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                _camera.GetParameterValue(GenICamParameterId.ExposureTime , out double exposureTime);
                return exposureTime;
            }
            set
            {
                if (!IsAutoExposureTimeEnabled)
                {
                    // The previous exposure is kept so the change can be undone if it lowers the
                    // frame rate too far.
                    _camera.GetParameterValue(GenICamParameterId.ExposureTime , out double previousValue);
                    double newValue = Math.Max(ExposureTimeMinimum, Math.Min(value, ExposureTimeMaximum));
                    _camera?.SetParameterValue(GenICamParameterId.ExposureTime, newValue);

                    // Starts at the floor so that, with no camera, the check below does not undo
                    // anything.
                    double frameRateValue = MinimumAllowedFrameRate;
                    _camera?.GetParameterValue(GenICamParameterId.AcquisitionFrameRate , out frameRateValue);
                    // For example, an exposure of 600000 µs allows at most about 1.67 frames per
                    // second, which is below 2, so the previous exposure is restored.
                    if (frameRateValue < MinimumAllowedFrameRate)
                    {
                        _camera?.SetParameterValue(GenICamParameterId.ExposureTime, previousValue);
                    }
                }
                RaisePropertyChanged();
            }
        }

        public double ExposureTimeMinimum
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                return _camera.GetParameter(GenICamParameterId.ExposureTime).GetSpecific<double>().Range.Minimum;
            }
        }

        public double ExposureTimeMaximum
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                GenICamParameter<double> exposureParameter = _camera.GetParameter(GenICamParameterId.ExposureTime).GetSpecific<double>();
                GenICamParameter<double> frameRateParameter = _camera.GetParameter(GenICamParameterId.AcquisitionFrameRate).GetSpecific<double>();

                // Exposure cannot exceed one frame period in microseconds: at 50 frames per second
                // that is 1/50 × 1e6 = 20000 µs, unless the camera's own maximum is lower.
                return Math.Min((1 / frameRateParameter.Value) * 1e6, exposureParameter.Range.Maximum);
            }
        }

        public double FrameRateValue
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                _camera.GetParameterValue(GenICamParameterId.AcquisitionFrameRate , out double frameRate);
                return frameRate;
            }
            set
            {
                // Clamped between FrameRateMinimum and FrameRateMaximum before being handed to the
                // camera.
                double newValue = Math.Max(FrameRateMinimum, Math.Min(value, FrameRateMaximum));
                _camera?.SetDefaultFrameRate(newValue);
                RaisePropertyChanged();
                // The exposure maximum depends on the frame rate, so the view must re-read it too.
                RaisePropertyChanged(nameof(ExposureTimeMaximum));
            }
        }

        public double FrameRateMinimum
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                GenICamParameter<double> frameRateParameter = _camera.GetParameter(GenICamParameterId.AcquisitionFrameRate).GetSpecific<double>();

                // Never below 2: a camera minimum of 0.5 gives 2.0, and a minimum of 3 stays 3.
                return Math.Max(MinimumAllowedFrameRate, frameRateParameter.Range.Minimum);
            }
        }

        public double FrameRateMaximum
        {
            get
            {
                if (_camera == null)
                {
                    return 0;
                }
                return _camera.GetParameter(GenICamParameterId.AcquisitionFrameRate).GetSpecific<double>().Range.Maximum;
            }
        }

        public ViewModelCameraImageBrightness(ICameraServiceUi camera)
        {
            _camera = camera;
            _cancellationTokenSource = new CancellationTokenSource();

            // Subscribes so that changes made on the camera reach the view through
            // OnParameterChange.
            _camera?.AddOnParameterChangeHandler(OnParameterChange);

            InitializeCommands();
        }

        /// <summary>
        /// Ignores which parameter changed and what its value is. It starts polling if an auto mode
        /// is now Continuous, then tells the view to re-read every bound property.
        /// </summary>
        private void OnParameterChange(GenICamParameterId __, object _)
        {
            CheckAutoUpdate(GenICamParameterId.GainAuto);
            CheckAutoUpdate(GenICamParameterId.ExposureAuto);
            
            RaisePropertyChanged(nameof(IsAutoGainEnabled));
            RaisePropertyChanged(nameof(IsAutoExposureTimeEnabled));
            RaisePropertyChanged(nameof(MasterGainValue));
            RaisePropertyChanged(nameof(MasterGainMinimum));
            RaisePropertyChanged(nameof(MasterGainMaximum));
            RaisePropertyChanged(nameof(ExposureTimeValue));
            RaisePropertyChanged(nameof(ExposureTimeMinimum));
            RaisePropertyChanged(nameof(ExposureTimeMaximum));
            RaisePropertyChanged(nameof(FrameRateValue));
            RaisePropertyChanged(nameof(FrameRateMinimum));
            RaisePropertyChanged(nameof(FrameRateMaximum));
        }

        private void CheckAutoUpdate(GenICamParameterId parameterId)
        {
            _camera.GetParameterValue(parameterId, out string val);
            if (val != null)
            {
                if (val.Equals(CameraAutoSetting.Continuous.ToString()) && !_updateTaskRunning)
                {
                    Task.Run(async () => await UpdateAutoFeaturesAsync(_cancellationTokenSource.Token).ConfigureAwait(false));
                }
            }
        }

        private void InitializeCommands()
        {
            StopUpdateAutoFeaturesCommand = new RelayCommand(StopUpdateAutoFeatures);
        }

        /// <summary>
        /// Polls every 400 ms while either auto mode is on. Only the two values that the camera
        /// adjusts itself are re-raised. The token is checked each pass and also ends the wait.
        /// </summary>
        private async Task UpdateAutoFeaturesAsync(CancellationToken token)
        {
            _updateTaskRunning = true;
            while (IsAutoExposureTimeEnabled || IsAutoGainEnabled)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                RaisePropertyChanged(nameof(MasterGainValue));
                RaisePropertyChanged(nameof(ExposureTimeValue));
                await Task.Delay(400, token).ConfigureAwait(false);
            }
            _updateTaskRunning = false;
        }

        /// <summary>
        /// Detaches the change handler first, so camera events no longer start polling, then
        /// cancels any running loop and disposes the token source.
        /// </summary>
        private void StopUpdateAutoFeatures()
        {
            _camera.RemoveOnParameterChangeHandler(OnParameterChange);
            if (_updateTaskRunning)
            {
                _cancellationTokenSource.Cancel();
            }
            _cancellationTokenSource.Dispose();
        }
    }
}
