using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.AutoFocus.Models;
using WELRORA.AutoFocusService.ServiceUI;
using WELRORA.BridgeInterfaces;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
    public partial class UserControlCameraAndFiducialRecognition : UserControlNotifyPropertyChanged, IFiducialOffetProvider, IFiducialRecognitionHostWindow
    {
        private bool _isBusy;
        private bool _showCamera;
        private bool _allowZoomFit;
        private bool _allowTakePicture;
        private bool _tableMappingMode;
        private IUserRightsEvaluator _userRightsEvaluator;
        private IFiducialRecognitionApi _fiducialRecognitionApi;
        private ICameraServiceUi _camera;
        private IMoveZ _moveZ;
        private IAngleProvider _angleProvider;
        private bool _showXyTableMapRecording;
        private double _recognitionCertainty;
        private bool _fullScreen;
        private bool _fiducialRecognized;
        private double _offsetX;
        private double _offsetY;
        private bool _candidateFiducialVisible;
        private bool _serviceMode;
        private bool _showFiducial;
        private bool _showFiducialEditor;
        private bool _cameraFocusable;
        private bool _overruleFocusSettings;
        private ViewModelDrawingTools _viewModelDrawingTools;
        private ViewModelCameraImageBrightness _viewModelCameraBrightness;
        private ViewModelCameraImageFormat _viewModelCameraFormat;

        #region Properties, auto

        public ICommand ClearFocusAreaCommand { get; private set; }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public bool ShowCamera
        {
            get
            {
                return _showCamera;
            }
            set
            {
                if (_showCamera != value)
                {
                    _showCamera = value;
                    OnPropertyChanged(nameof(ShowCamera));
                }
            }
        }

        public bool FitImage
        {
            get
            {
                return Camera?.GetFitImage() ?? false;
            }
            set
            {
                if (Camera != null)
                {
                    if (Camera.GetFitImage() != value)
                    {
                        Camera.SetFitImage(value);
                        OnPropertyChanged(nameof(FitImage));
                    }
                }
            }
        }

        public bool AllowShowToolOverlay
        {
            get
            {
                return Camera?.GetAllowShowToolOverlay() ?? false;
            }
            set
            {
                if (Camera != null)
                {
                    if (Camera.GetAllowShowToolOverlay() != value)
                    {
                        Camera.SetAllowShowToolOverlay(value);
                        OnPropertyChanged(nameof(AllowShowToolOverlay));
                        OnPropertyChanged(nameof(ShowToolOverlay));
                    }
                }
            }
        }

        public bool ShowToolOverlay
        {
            get
            {
                return Camera?.GetShowToolOverlay() ?? false;
            }
            set
            {
                if (Camera != null)
                {
                    if (Camera.GetShowToolOverlay() != value)
                    {
                        Camera.SetShowToolOverlay(value);
                        OnPropertyChanged(nameof(ShowToolOverlay));
                    }
                }
            }
        }

        public bool FixedFieldOfView
        {
            get
            {
                return Camera?.HasFixedFieldOfView() ?? false;
            }
        }

        public bool AllowZoomFit
        {
            get
            {
                return _allowZoomFit;
            }
            set
            {
                _allowZoomFit = value;
                OnPropertyChanged(nameof(AllowZoomFit));
            }
        }

        public bool AllowTakePicture
        {
            get
            {
                return _allowTakePicture;
            }
            set
            {
                _allowTakePicture = value;
                OnPropertyChanged(nameof(AllowTakePicture));
            }
        }

        public bool TableMappingMode
        {
            get
            {
                return _tableMappingMode;
            }
            set
            {
                if (_tableMappingMode != value)
                {
                    _tableMappingMode = value;
                    OnPropertyChanged(nameof(TableMappingMode));
                }
            }
        }

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get => _userRightsEvaluator;

            private set
            {
                if (!ReferenceEquals(_userRightsEvaluator, value))
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged(nameof(UserRightsEvaluator));
                }
            }
        }

        public IFiducialRecognitionApi FiducialRecognitionApi
        {
            get => _fiducialRecognitionApi;

            private set
            {
                if (!ReferenceEquals(_fiducialRecognitionApi, value))
                {
                    _fiducialRecognitionApi = value;
                    OnPropertyChanged(nameof(FiducialRecognitionApi));
                }
            }
        }

        /// <summary>
        /// Provided by the user control hosting this user control.
        /// </summary>
        public ICameraServiceUi Camera
        {
            get
            {
                return _camera;
            }

            private set
            {
                if (!ReferenceEquals(_camera, value))
                {
                    _camera = value;
                    OnPropertyChanged(nameof(Camera));
                }
            }
        }

        public IMoveZ MoveZ
        {
            get
            {
                return _moveZ;
            }

            private set
            {
                if (!ReferenceEquals(_moveZ, value))
                {
                    _moveZ = value;
                    OnPropertyChanged(nameof(MoveZ));
                }
            }
        }

        public IAngleProvider AngleProvider
        {
            get
            {
                return _angleProvider;
            }

            set
            {
                if (!ReferenceEquals(_angleProvider, value))
                {
                    _angleProvider = value;
                    OnPropertyChanged(nameof(AngleProvider));
                }
            }
        }

        public Boolean IsDebug
        {
            get
            {
                #if DEBUG
                    return true;
                #endif
                return false;
            }
        }

        public bool ShowXYTableMapRecording
        {
            get
            {
                return _showXyTableMapRecording;
            }

            set
            {
                if (_showXyTableMapRecording != value)
                {
                    _showXyTableMapRecording = value;
                    OnPropertyChanged(nameof(ShowXYTableMapRecording));
                }
            }
        }

        public ITesterSupportForFindingFiducial TesterSupportForFindingFiducial { get; private set; }

        public Double RecognitionCertainty
        {
            get
            {
                return _recognitionCertainty;
            }

            private set
            {
                if (_recognitionCertainty != value)
                {
                    _recognitionCertainty = value;
                    OnPropertyChanged(nameof(RecognitionCertainty));
                }
            }
        }

        public Boolean FullScreen
        {
            get
            {
                return _fullScreen;
            }

            private set
            {
                if (_fullScreen != value)
                {
                    _fullScreen = value;
                    OnPropertyChanged(nameof(FullScreen));
                }
            }
        }

        ////// Diagnostics

        public Boolean FiducialRecognized
        {
            get
            {
                return _fiducialRecognized;
            }
            set
            {
                if (_fiducialRecognized != value)
                {
                    _fiducialRecognized = value;
                    OnPropertyChanged(nameof(FiducialRecognized));
                }
            }
        }

        public double OffsetX
        {
            get
            {
                return _offsetX;
            }

            private set
            {
                if (_offsetX != value)
                {
                    _offsetX = value;
                    OnPropertyChanged(nameof(OffsetX));
                }
            }
        }

        public double OffsetY
        {
            get
            {
                return _offsetY;
            }

            private set
            {
                if (_offsetY != value)
                {
                    _offsetY = value;
                    OnPropertyChanged(nameof(OffsetY));
                }
            }
        }

        ////// Fiducial Parameter Editor

        public Boolean CandidateFiducialVisible
        {
            get
            {
                return _candidateFiducialVisible;
            }
            set
            {
                if (_candidateFiducialVisible != value)
                {
                    _candidateFiducialVisible = value;
                    OnPropertyChanged(nameof(CandidateFiducialVisible));
                }
            }
        }

        ////// Global flags
        
        public Boolean ServiceMode
        {
            get
            {
                return _serviceMode;
            }
            private set
            {
                if (_serviceMode != value)
                {
                    _serviceMode = value;
                    OnPropertyChanged(nameof(ServiceMode));
                }
            }
        }

        public Boolean ShowFiducial
        {
            get
            {
                return _showFiducial;
            }

            private set
            {
                if (_showFiducial != value)
                {
                    _showFiducial = value;
                    OnPropertyChanged(nameof(ShowFiducial));
                }
            }
        }

        public Boolean ShowFiducialEditor
        {
            get
            {
                return _showFiducialEditor;
            }

            private set
            {
                if (_showFiducialEditor != value)
                {
                    _showFiducialEditor = value;
                    OnPropertyChanged(nameof(ShowFiducialEditor));
                }
            }
        }

        public Boolean CameraFocusable
        {
            get { return _cameraFocusable; }
            private set
            {
                if (_cameraFocusable != value)
                {
                    _cameraFocusable = value;
                    OnPropertyChanged(nameof(CameraFocusable));
                }
            }
        }

        public bool OverruleFocusSettings
        {
            get
            {
                return _overruleFocusSettings;
            }
            set
            {
                if (_overruleFocusSettings != value)
                {
                    _overruleFocusSettings = value;
                    _cameraFocusService.SetFiducialOverruleSetting(_overruleFocusSettings);
                    OnPropertyChanged(nameof(OverruleFocusSettings));
                }
            }
        }

        public double MaximumSearchDistance
        {
            get => _focusFindingModel.MaximumSearchDistance;
            set
            {
                if (!_focusFindingModel.MaximumSearchDistance.Equals(value))
                {
                    _focusFindingModel.MaximumSearchDistance = value;
                    _cameraFocusService.SetFiducialFocusSettings(_focusFindingModel);
                    OnPropertyChanged(nameof(MaximumSearchDistance));
                    OnPropertyChanged(nameof(WorstCaseNumberOfPictures));
                }
            }
        }

        public double DistanceBetweenConsecutiveFrames
        {
            get => _focusFindingModel.DistanceBetweenConsecutiveFrames;
            set
            {
                if (!_focusFindingModel.DistanceBetweenConsecutiveFrames.Equals(value))
                {
                    _focusFindingModel.DistanceBetweenConsecutiveFrames = value;
                    _cameraFocusService.SetFiducialFocusSettings(_focusFindingModel);
                    OnPropertyChanged(nameof(DistanceBetweenConsecutiveFrames));
                    OnPropertyChanged(nameof(WorstCaseNumberOfPictures));
                }
            }
        }

        public int WorstCaseNumberOfPictures => DistanceBetweenConsecutiveFrames > 0
            ? (int) Math.Ceiling(MaximumSearchDistance / DistanceBetweenConsecutiveFrames)
            : 0;

        public ViewModelDrawingTools ViewModelDrawingTools
        {
            get => _viewModelDrawingTools;
            set
            {
                if (value != _viewModelDrawingTools)
                {
                    _viewModelDrawingTools = value;
                    OnPropertyChanged(nameof(ViewModelDrawingTools));
                }
            }
        }

        public ViewModelCameraImageBrightness ViewModelCameraBrightness
        {
            get => _viewModelCameraBrightness;
            set
            {
                if (value != _viewModelCameraBrightness)
                {
                    _viewModelCameraBrightness = value;
                    OnPropertyChanged(nameof(ViewModelCameraBrightness));
                }
            }
        }

        public ViewModelCameraImageFormat ViewModelCameraImageFormat
        {
            get => _viewModelCameraFormat;
            set
            {
                if (value != _viewModelCameraFormat)
                {
                    _viewModelCameraFormat = value;
                    OnPropertyChanged(nameof(ViewModelCameraImageFormat));
                }
            }
        }


        #endregion //Properties, auto
    }
}
