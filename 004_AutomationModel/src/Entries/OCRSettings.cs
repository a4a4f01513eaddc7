/*
 * Holds the camera and focus options for an OCR step as bindable properties, plus two byte arrays
 * for the image-processing program and the exposure settings. Every checked setter stores the
 * value and raises PropertyChanged only when the value differs, so bound views refresh only on
 * real changes; CameraFocusArea is the exception. The static Clone copies all ten values from one
 * instance into another existing instance, so a caller can keep the same target object and its
 * subscribers while taking over another's settings.
 */
using System.Drawing;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace AutomationModel.Entries
{
    public class OCRSettings : SimpleINotifyPropertyChangedImplementation
    {
        private bool _moveToStagePosition;
        private StagePosition? _selectedCameraStagePosition;
        private int _waitForExposure;
        private bool _autoFocus;
        /// <summary>
        /// Starts at 0.00006 rather than zero, so a fresh instance already has a non-zero travel
        /// distance without any assignment.
        /// </summary>
        private double _travelDistanceFindFocus = 0.00006;
        private Rectangle? _cameraFocusArea;
        private bool _overruleCameraFocusSettings;
        private int _nrOfPicturesPerTravelDistance;

        /// <summary>
        /// Plain auto-property: assigning it raises no PropertyChanged, unlike the checked
        /// properties below.
        /// </summary>
        public byte[] OCRImageProcessingProgram { get; set; }

        public bool MoveToStagePosition
        {
            get => _moveToStagePosition;
            set
            {
                if (_moveToStagePosition != value)
                {
                    _moveToStagePosition = value;
                    OnPropertyChanged(nameof(MoveToStagePosition));
                }
            }
        }

        public StagePosition? SelectedCameraStagePosition
        {
            get => _selectedCameraStagePosition;
            set
            {
                if (_selectedCameraStagePosition != value)
                {
                    _selectedCameraStagePosition = value;
                    OnPropertyChanged(nameof(SelectedCameraStagePosition));
                }
            }
        }

        public int WaitForExposure
        {
            get => _waitForExposure;
            set
            {
                if (_waitForExposure != value)
                {
                    _waitForExposure = value;
                    OnPropertyChanged(nameof(WaitForExposure));
                }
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

        public double TravelDistanceFindFocus
        {
            get => _travelDistanceFindFocus;
            set
            {
                if (_travelDistanceFindFocus != value)
                {
                    _travelDistanceFindFocus = value;
                    OnPropertyChanged(nameof(TravelDistanceFindFocus));
                }
            }
        }

        public Rectangle? CameraFocusArea
        {
            get => _cameraFocusArea;
            // There is no equality check here, so every assignment raises PropertyChanged,
            // including assigning the same rectangle or null again.
            set
            {
                _cameraFocusArea = value;
                OnPropertyChanged(nameof(CameraFocusArea));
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

        public int NrOfPicturesPerTravelDistance
        {
            get => _nrOfPicturesPerTravelDistance;
            set
            {
                if (_nrOfPicturesPerTravelDistance != value)
                {
                    _nrOfPicturesPerTravelDistance = value;
                    OnPropertyChanged(nameof(NrOfPicturesPerTravelDistance));
                }
            }
        }

        /// <summary>
        /// Like OCRImageProcessingProgram, this is a plain auto-property that raises no
        /// notification when set.
        /// </summary>
        public byte[] ExposureSettings { get; set; }

        /// <summary>
        /// Copies each property from source onto target through the public setters. The target
        /// therefore raises PropertyChanged for every checked value that differs, and always for
        /// CameraFocusArea. If either argument is null, nothing happens and no error is raised. The
        /// two byte arrays are assigned by reference, so afterwards source and target share the
        /// same array instances and a change to an element shows in both.
        /// </summary>
        public static void Clone(OCRSettings source, OCRSettings target)
        {
            if (source != null && target != null)
            {
                target.AutoFocus = source.AutoFocus;
                target.ExposureSettings = source.ExposureSettings;
                target.CameraFocusArea = source.CameraFocusArea;
                target.MoveToStagePosition = source.MoveToStagePosition;
                target.NrOfPicturesPerTravelDistance = source.NrOfPicturesPerTravelDistance;
                target.OCRImageProcessingProgram = source.OCRImageProcessingProgram;
                target.OverruleCameraFocusSettings = source.OverruleCameraFocusSettings;
                target.SelectedCameraStagePosition = source.SelectedCameraStagePosition;
                target.TravelDistanceFindFocus = source.TravelDistanceFindFocus;
                target.WaitForExposure = source.WaitForExposure;
            }
        }
    }
}
