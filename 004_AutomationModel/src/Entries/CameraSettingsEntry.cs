/*
 * Holds camera exposure, stage position and focus-finding settings and applies them when run.
 * ExecuteAsync first writes them into the active run settings, where later entries that read run
 * settings pick them up. It then asks the tester, if it is an ICameraControl, for the camera at
 * CameraPosition, applies the exposure and waits a fixed time. When no camera is found, the run
 * settings are still updated but no exposure is applied.
 */
using System.Threading.Tasks;
using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI;
using WELRORA.SigmaInterfaces;

namespace AutomationModel.Entries
{
    [System.Serializable]
    public class CameraSettingsEntry: AutomationEntry
    {
        // Camera exposure may take up to 200ms to apply once setting is written.
        private const int MaxExposureApplyTimeMilliseconds = 200;
        /// <summary>
        /// Raw exposure data, passed on unchanged to the camera. The setter raises a change on
        /// every assignment, without comparing.
        /// </summary>
        private byte[] _cameraExposure = null;
        /// <summary>
        /// Stage position whose camera gets the exposure; defaults to Unloading.
        /// </summary>
        private StagePosition _cameraPosition = StagePosition.Unloading;
        private FocusFindingModel _focusFindingModel = new FocusFindingModel();
        private bool _autoFocus = false;
        private bool _overruleCameraFocusSettings = false;

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditCamera
        {
            get
            {
                return true;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Camera_photo_video;
            }
        }

        public StagePosition CameraPosition
        {
            get
            {
                return _cameraPosition;
            }
            set
            {
                if (_cameraPosition != value)
                {
                    _cameraPosition = value;
                    OnPropertyChanged("CameraPosition");
                }
            }
        }

        public byte[] CameraExposure
        {
            get
            {
                return _cameraExposure;
            }
            set
            {
                _cameraExposure = value;
                OnPropertyChanged("CameraExposure");
            }
        }

        /// <summary>
        /// Raises a change on every assignment, even when the same instance is assigned again.
        /// </summary>
        public FocusFindingModel FocusFindingModel
        {
            get => _focusFindingModel;
            set
            {
                _focusFindingModel = value;
                OnPropertyChanged(nameof(FocusFindingModel));
            }
        }

        public bool AutoFocus
        {
            get => _autoFocus;
            set
            {
                if (_autoFocus != value)
                {
                    _autoFocus = value;
                    OnPropertyChanged(nameof(AutoFocus));
                }
            }
        }

        public bool OverruleCameraFocusSettings
        {
            get => _overruleCameraFocusSettings;
            set
            {
                if (_overruleCameraFocusSettings != value)
                {
                    _overruleCameraFocusSettings = value;
                    OnPropertyChanged(nameof(OverruleCameraFocusSettings));
                }
            }
        }

        public CameraSettingsEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.CameraSettings;
        }

        public async override Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            RunSettings setRunSettings = GetActiveRunSettings();
            setRunSettings.CameraExposure = CameraExposure;
            setRunSettings.CameraPosition = CameraPosition;
            // A new model is built from copied values, so the run settings never hold this entry's
            // own model object. FocusArea is carried over only when AutoFocus is true, otherwise
            // it is null.
            setRunSettings.CameraFocusFindingModel = new FocusFindingModel
            {
                MaximumSearchDistance = FocusFindingModel.MaximumSearchDistance,
                DistanceBetweenConsecutiveFrames = FocusFindingModel.DistanceBetweenConsecutiveFrames,
                FocusArea = AutoFocus ? FocusFindingModel.FocusArea : null, // Only set focusarea when autofocus is required 
                ImageFormat = FocusFindingModel.ImageFormat
            };
            setRunSettings.AutoFocus = AutoFocus;
            setRunSettings.OverruleCameraFocusSettings = OverruleCameraFocusSettings;

            var cameraControl = GetTester() as ICameraControl;
            var camera = cameraControl?.CameraFromStagePosition(CameraPosition);
            // Also reached when the tester is not an ICameraControl. The run settings above are
            // already updated at this point.
            if (camera == null)
            {
                return;
            }
            camera.ApplyCameraExposure(CameraExposure, $"Applying Camera exposure settings to camera with serial number: {camera.GetSerialNumber()}");

            // Waiting the full maximum every time keeps the next entry from using the camera
            // before the new exposure is in effect.
            await Task.Delay(MaxExposureApplyTimeMilliseconds)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return $"Camera settings entry, Stage position: {CameraPosition}";
        }
    }
}
