/*
 * Derives a concentricity correction vector for a sensor's P axis by pressing imprints into a
 * surface at evenly spaced P angles and measuring, with a camera, how far each imprint lies from
 * where it should be. Angle splits a full turn into NrOfRotations stops, SetImprintPositions
 * creates one ConcentricityPosition per stop, MakeImprint presses at the next stop and records the
 * camera position, and TakePictureAsync stores the difference between the current stage position
 * and that recorded position together with a saved image. PageIndex, ImprintIndex, ImprintCount
 * and ImprintAngle are shared counters that these steps advance, and CheckNextStep flips the
 * visible buttons until the last page swaps Next for Done. On that last page the collected offsets
 * feed ConcentricityData, and SaveCalculatedOffset writes the result into the axis correction
 * vector. The camera preview controls are rebuilt on every read of their properties, so raising
 * their change notifications reinitializes the active preview.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using JetBrains.Annotations;

using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI.BackwardsCompatibility;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.CameraService.UI.Views;
using WELRORA.ConcentricityCorrectionWizard.Views;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.NuGet.MVVM.Commands;
using RelayCommand = WELRORA.Wpf.MVVM.RelayCommand;
using DelegateCommand = WELRORA.Wpf.MVVM.DelegateCommand;
using AsyncRelayCommand = WELRORA.Wpf.MVVM.AsyncRelayCommand;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.ConcentricityCorrectionWizard.ViewModels
{
    /// <summary>
    /// View model of the concentricity correction wizard that works with imprints.
    /// </summary>
    public sealed class ViewModelConcentricityCorrectionWithImprintWizard : ViewModelBaseWithCancelation
    {
        /// <summary>
        /// Gets the tester.
        /// </summary>
        /// <value>
        /// The tester.
        /// </value>
        public ITester Tester { get; private set; }

        /// <summary>
        /// Gets the sensor assembly.
        /// </summary>
        /// <value>
        /// The sensor assembly.
        /// </value>
        public ISensorAssembly SensorAssembly { get; private set; }

        /// <summary>
        /// Gets the concentricity data.
        /// </summary>
        /// <value>
        /// The concentricity data.
        /// </value>
        public ConcentricityData ConcentricityData { get; }

        /// <summary>
        /// Gets the concentricity position.
        /// </summary>
        /// <value>
        /// The concentricity position.
        /// </value>
        public List<ConcentricityPosition> ConcentricityPositions { get; set; }

        /// <summary>
        /// viewConcentricityCorrectionNextStepInformationWizard.
        /// </summary>
        public ViewConcentricityCorrectionNextStepInformationWizard
               viewConcentricityCorrectionNextStepInformationWizard
        {
            get;
            set;
        }

        /// <summary>
        /// viewConcentricityCorrectionResultWizard.
        /// </summary>
        public ViewConcentricityCorrectionResultWizard viewConcentricityCorrectionResultWizard { get; set; }

        /// <summary>
        /// viewConcentricityCorrectionWithImprintWizard.
        /// </summary>
        public ViewConcentricityCorrectionWithImprintWizard viewConcentricityCorrectionWithImprintWizard { get; set; }

        /// <summary>
        /// viewConcentricityCorrectionWithImprintInformationWizard.
        /// </summary>
        public ViewConcentricityCorrectionWithImprintInformationWizard
               viewConcentricityCorrectionWithImprintInformationWizard
        {
            get;
            set;
        }

        #region camera

        /// <summary>
        /// Contains the camera preview.
        /// </summary>
        private UserControlCameraWithOverlay _cameraPreviewInViewBox;

        /// <summary>
        /// Contains the camera preview in a scroll viewer.
        /// </summary>
        private UserControlCameraWithOverlay _cameraPreviewInScrollViewer;

        /// <summary>
        /// Gets the available cameras.
        /// </summary>
        public IEnumerable<CameraStagePositionPair> AvailableCameras { get; private set; }

        /// <summary>
        /// Stores the view model for drawing tools.
        /// </summary>
        private ViewModelDrawingTools _viewModelDrawingTools;

        /// <summary>
        /// Gets or sets the viewModelDrawingTools.
        /// </summary>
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

        /// <summary>
        /// Stores the view model for camera brightness.
        /// </summary>
        private ViewModelCameraImageBrightness _viewModelCameraImageBrightness;

        /// <summary>
        /// Gets or sets the viewModelCameraImageBrightness.
        /// </summary>
        public ViewModelCameraImageBrightness ViewModelCameraImageBrightness
        {
            get => _viewModelCameraImageBrightness;
            set
            {
                if (value != _viewModelCameraImageBrightness)
                {
                    _viewModelCameraImageBrightness = value;
                    OnPropertyChanged(nameof(ViewModelCameraImageBrightness));
                }
            }
        }

        /// <summary>
        /// Stores the view model for camera format.
        /// </summary>
        private ViewModelCameraImageFormat _viewModelCameraImageFormat;

        /// <summary>
        /// Gets or sets the viewModelCameraImageFormat.
        /// </summary>
        public ViewModelCameraImageFormat ViewModelCameraImageFormat
        {
            get => _viewModelCameraImageFormat;
            set
            {
                if (value != _viewModelCameraImageFormat)
                {
                    _viewModelCameraImageFormat = value;
                    OnPropertyChanged(nameof(ViewModelCameraImageFormat));
                }
            }
        }

        /// <summary>
        /// The selected camera.
        /// </summary>
        private CameraStagePositionPair _selectedCamera;

        /// <summary>
        /// Gets or sets the selected camera.
        /// </summary>
        public CameraStagePositionPair SelectedCamera
        {
            get => _selectedCamera;
            set
            {
                // A new value is taken when no camera is selected yet, or when the new pair's
                // camera has a different serial number from the current one; choosing a pair whose
                // camera has the same serial number is ignored, so the preview is not rebuilt
                // needlessly. Setting null while a camera is selected also counts as a change,
                // because the serial numbers then differ.
                if (_selectedCamera?.Camera == null || _selectedCamera.Camera.GetSerialNumber() !=
                    value?.Camera?.GetSerialNumber())
                {
                    _selectedCamera = value;
                    OnPropertyChanged(nameof(SelectedCamera));

                    // Update camera control here for models namespace.
                    if (FitCameraImage)
                    {
                        // Only the preview that is currently shown is notified; a binding that
                        // re-reads it runs its getter, which reinitializes that control for the
                        // newly selected camera.
                        OnPropertyChanged(nameof(CameraPreviewInViewBox));
                    }
                    else
                    {
                        OnPropertyChanged(nameof(CameraPreviewInScrollViewer));
                    }

                    // These three getters all read from SelectedCamera, so they are refreshed
                    // after the switch to show the new camera's preview, its settings panel and
                    // its overlay preference.
                    OnPropertyChanged(nameof(SelectedCameraControl));
                    OnPropertyChanged(nameof(SelectedCameraControlSettings));
                    OnPropertyChanged(nameof(ShowToolOverlay));
                }
            }
        }

        /// <summary>
        /// Gets the selected camera control.
        /// </summary>
        public UIElement SelectedCameraControl => GetUserControlCameraPreview();

        /// <summary>
        /// Gets the selected camera control settings.
        /// </summary>
        public UIElement SelectedCameraControlSettings => SelectedCamera?.Camera?.GetUiElementExposureLightsResolution();

        /// <summary>
        /// Gets all settings of the selected camera control.
        /// </summary>
        public UIElement SelectedCameraControlAllSettings => SelectedCamera?.Camera?.GetUiElementCameraParameters();

        /// <summary>
        /// Gets or cameraPreviewInViewBox.
        /// </summary>
        public UserControlCameraWithOverlay CameraPreviewInViewBox
        {
            get
            {
                // Every read rebuilds the control through UpdateCameraPreview, so each binding
                // refresh of this property restarts the preview; the same control instance is
                // reinitialized and stored back rather than replaced.
                _cameraPreviewInViewBox = UpdateCameraPreview(_cameraPreviewInViewBox);
                return _cameraPreviewInViewBox;
            }
        }

        /// <summary>
        /// Gets or cameraPreviewInScrollViewer.
        /// </summary>
        public UserControlCameraWithOverlay CameraPreviewInScrollViewer
        {
            get
            {
                // Same read-to-rebuild pattern as CameraPreviewInViewBox, applied to the control
                // that FitCameraImage selects when it is false.
                _cameraPreviewInScrollViewer = UpdateCameraPreview(_cameraPreviewInScrollViewer);
                return _cameraPreviewInScrollViewer;
            }
        }

        /// <summary>
        /// Updates the camera preview control.
        /// </summary>
        /// <param name="cameraViewWithOverlay">The camera view with overlay.</param>
        private UserControlCameraWithOverlay UpdateCameraPreview(
               UserControlCameraWithOverlay cameraViewWithOverlay)
        {
            // A control is created only on the first call for this field; later calls reuse the
            // one passed in, which the calling getter stores back into the same field.
            if (cameraViewWithOverlay == null)
            {
                cameraViewWithOverlay = new UserControlCameraWithOverlay();
            }

            // An initialized control is torn down first so that Initialize below starts from a
            // clean state with the currently selected camera.
            if (cameraViewWithOverlay.IsInitialized)
            {
                cameraViewWithOverlay.Deinitialize();
            }

            // The existing preview view model is stopped and then handed back to Initialize, so
            // the same preview object carries over across camera switches; the null-conditional
            // covers a control that has no preview yet.
            var cameraPreview = cameraViewWithOverlay.GetViewModelCameraPreview();

            cameraPreview?.StopCamera();

            // The selected camera can be null here, for example when the tester reported no
            // cameras and FirstOrDefault returned null in the constructor.
            cameraViewWithOverlay.Initialize(
                _selectedCamera?.Camera,
                Tester, // Just for the Logs and database. Does not make any changes.
                true,
                null,
                null,
                null,
                null,
                cameraPreview);

            // Removing before adding keeps OnCameraPreviewChanged attached at most once to this
            // overlay view model, even though this method runs on every getter call; the overlay
            // view model is taken from whichever control FitCameraImage marks as active.
            var viewModelCameraWithOverlay = GetViewModelCameraWithOverlay();
            viewModelCameraWithOverlay?.RemoveCameraPreviewChangedHandler(OnCameraPreviewChanged);
            if (viewModelCameraWithOverlay != null)
            {
                viewModelCameraWithOverlay.AddCameraPreviewChangedHandler(OnCameraPreviewChanged);
            }

            // A new brightness view model is built on every call for the selected camera, while
            // the drawing tools and image format view models below are created once and only
            // re-pointed at the current preview.
            ViewModelCameraImageBrightness = new ViewModelCameraImageBrightness(SelectedCamera?.Camera);

            if (ViewModelDrawingTools == null)
            {
                ViewModelDrawingTools = new ViewModelDrawingTools(
                    DrawingTool.Point,
                    false,
                    true);
            }

            ViewModelDrawingTools.SetCameraPreview(cameraPreview);

            if (ViewModelCameraImageFormat == null)
            {
                ViewModelCameraImageFormat = new ViewModelCameraImageFormat(cameraPreview, ViewModelDrawingTools);
            }

            ViewModelCameraImageFormat.SetCameraPreview(cameraPreview);

            return cameraViewWithOverlay;
        }

        /// <summary>
        /// Gets or sets showToolOverlay.
        /// </summary>
        public bool ShowToolOverlay
        {
            // The overlay preference is stored on the camera, not in this view model, so it reads
            // as false whenever no camera is selected.
            get => SelectedCamera?.Camera?.GetShowToolOverlay() == true;
            set
            {
                // this needs to set the preference each time for other ViewModels that may need this information.
                if (SelectedCamera.Camera != null && SelectedCamera.Camera.GetShowToolOverlay() != value)
                {
                    SelectedCamera.Camera.SetShowToolOverlay(value);
                    OnPropertyChanged(nameof(ShowToolOverlay));
                }
            }
        }

        /// <summary>
        /// Gets the length unit in brackets.
        /// </summary>
        public string UnitLengthInBrackets => UnitLengthPreset.UnitInBrackets;

        /// <summary>
        /// Gets the path of the tool image.
        /// </summary>
        public string ToolImageVisibility
        {
            get
            {
                // Pull sensors get the hook picture; every other sensor, and a missing sensor
                // assembly, gets the shear tool picture.
                if (SensorAssembly?.Sensor is IPullSensor)
                {
                    return "..\\Resources\\PullHookOnSurface.png";
                }

                return "..\\Resources\\ShearToolOnSurface.png";
            }
        }

        /// <summary>
        /// The busy flag.
        /// </summary>
        private bool _busy;

        /// <summary>
        /// Gets or sets the busy flag.
        /// </summary>
        public bool Busy
        {
            get => _busy;
            set
            {
                if (_busy != value)
                {
                    _busy = value;
                    OnPropertyChanged(nameof(Busy));
                }
            }
        }

        #endregion camera

        #region step_1 Angle

        /// <summary>
        /// The angle.
        /// </summary>
        private double _angle;

        /// <summary>
        /// The degree.
        /// </summary>
        private double _degree;

        /// <summary>
        /// The formatted angle.
        /// </summary>
        private FormatterAngleToUserPreference _formangle;

        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        public double Angle
        {
            get => _angle;
            set
            {
                // Zero, infinite, NaN and unchanged values are dropped silently without
                // notification; any other value also refreshes every property derived from Angle,
                // such as FormattedAngle, NrOfRotations, Degree, RotationButtonText and PageCount.
                if (_angle != value && value != 0.0 && !double.IsInfinity(value) && !double.IsNaN(value))
                {
                    _angle = value;
                    OnPropertyChanged(nameof(Angle));
                    OnPropertyChanged(nameof(FormattedAngle));
                    OnPropertyChanged(nameof(NrOfRotations));
                    OnPropertyChanged(nameof(Degree));
                    OnPropertyChanged(nameof(RotationButtonText));
                    OnPropertyChanged(nameof(PageCount));
                }
            }
        }

        /// <summary>
        /// Gets or sets the NrOfRotations.
        /// </summary>
        public int NrOfRotations
        {
            // Rounds 360 / Angle to the nearest integer: the default 180 gives 2, 120 gives 3, and
            // 50 gives 7.2, which becomes 7.
            get => Convert.ToInt32(360.0 / Angle);
            set
            {
                // Integer division before the assignment: 3 gives Angle 120, but 7 gives 51 rather
                // than 51.43, a value above 360 gives 0, which the Angle setter ignores, and 0
                // throws DivideByZeroException.
                Angle = 360 / value;

                PageCount = value * 2;
                OnPropertyChanged(nameof(PageCount));
                OnPropertyChanged(nameof(Degree));
                OnPropertyChanged(nameof(RotationButtonText));
            }
        }

        /// <summary>
        /// Gets or sets the Degree.
        /// </summary>
        public double Degree
        {
            // Angle of the current imprint, derived from ImprintIndex: it starts at 1, so the
            // first rotation goes to 0, and with Angle 120 the second and third go to 120 and 240.
            get => Angle * (ImprintIndex - 1);
            set => _degree = value;
        }

        /// <summary>
        /// The pageIndex.
        /// </summary>
        private int _pageIndex;

        /// <summary>
        /// Gets or sets the pageIndex.
        /// </summary>
        public int PageIndex
        {
            get => _pageIndex;
            set
            {
                // Notifies unconditionally, so reassigning the same page still refreshes Degree
                // and RotationButtonText for the bound views.
                _pageIndex = value;
                OnPropertyChanged(nameof(PageIndex));
                OnPropertyChanged(nameof(Degree));
                OnPropertyChanged(nameof(RotationButtonText));
            }
        }

        /// <summary>
        /// The imprintCount.
        /// </summary>
        private int _imprintCount;

        /// <summary>
        /// Gets or sets the imprintCount.
        /// </summary>
        public int ImprintCount
        {
            get => _imprintCount;
            set
            {
                _imprintCount = value;
                OnPropertyChanged(nameof(ImprintCount));
            }
        }

        /// <summary>
        /// The imprintDegree.
        /// </summary>
        private int _imprintDegree;

        /// <summary>
        /// Gets or sets the imprintDegree.
        /// </summary>
        public int ImprintDegree
        {
            get => _imprintDegree;
            set
            {
                _imprintDegree = value;
                OnPropertyChanged(nameof(ImprintDegree));
            }
        }

        /// <summary>
        /// Gets the rotation button text.
        /// </summary>
        public string RotationButtonText => string.Format(Resources.ViewModelConcentricityCorrectionWithImprintWizard_Rotate, Degree, UnitAnglePreset.Unit) + " ";

        #endregion step_1 Angle

        #region step_2 Imprint

        /// <summary>
        /// Gets or sets a imprintIndex.
        /// </summary>
        public int ImprintIndex
        {
            get => _imprintIndex;
            set
            {
                _imprintIndex = value;
                OnPropertyChanged(nameof(ImprintIndex));
            }
        }

        /// <summary>
        /// Holds the imprintIndex.
        /// </summary>
        private int _imprintIndex;

        /// <summary>
        /// Gets or sets a imprintAngle.
        /// </summary>
        public double ImprintAngle
        {
            get => _imprintAngle;
            set
            {
                _imprintAngle = value;
                OnPropertyChanged(nameof(ImprintAngle));
            }
        }

        /// <summary>
        /// Holds the imprintAngle.
        /// </summary>
        private double _imprintAngle;

        /// <summary>
        /// The pageCount.
        /// </summary>
        private int _pageCount;

        /// <summary>
        /// Gets or sets the pageCount.
        /// </summary>
        public int PageCount
        {
            // Two pages per imprint angle, one for the camera step and one for the tool step: the
            // default Angle 180 gives 2 rotations and 4 pages, and
            // ChangeCameraAndToolPositionVisibility shows Done when PageIndex reaches this value.
            get => NrOfRotations * 2;
            set => _pageCount = value;
        }

        /// <summary>
        /// The imprintSpeed.
        /// </summary>
        private double _imprintSpeed;

        /// <summary>
        /// Gets or sets the imprintSpeed.
        /// </summary>
        public double ImprintSpeed
        {
            get => _imprintSpeed;
            set
            {
                _imprintSpeed = value;
                OnPropertyChanged(nameof(ImprintSpeed));
            }
        }

        /// <summary>
        /// The repeatPerLocation.
        /// </summary>
        private double _repeatPerLocation;

        /// <summary>
        /// Gets or sets the repeatPerLocation.
        /// </summary>
        public double RepeatPerLocation
        {
            get => _repeatPerLocation;
            set
            {
                _repeatPerLocation = value;
                OnPropertyChanged(nameof(RepeatPerLocation));
            }
        }

        /// <summary>
        /// The waitTime.
        /// </summary>
        private int _waitTime;

        /// <summary>
        /// Gets or sets the waitTime.
        /// </summary>
        public int WaitTime
        {
            get => _waitTime;
            set
            {
                _waitTime = value;
                OnPropertyChanged(nameof(WaitTime));
            }
        }

        /// <summary>
        /// The imprintDepth.
        /// </summary>
        private double _imprintDepth;

        /// <summary>
        /// Gets or sets the imprintDepth.
        /// </summary>
        public double ImprintDepth
        {
            get => _imprintDepth;
            set
            {
                _imprintDepth = value;
                OnPropertyChanged(nameof(ImprintDepth));
            }
        }

        /// <summary>
        /// The slowMovementSpeed.
        /// </summary>
        private double _slowMovementSpeed;

        /// <summary>
        /// Gets or sets the slowMovementSpeed.
        /// </summary>
        public double SlowMovementSpeed
        {
            get => _slowMovementSpeed;
            set
            {
                if (_slowMovementSpeed != value)
                {
                    _slowMovementSpeed = value;
                    OnPropertyChanged(nameof(SlowMovementSpeed));
                }
            }
        }
        #endregion step_2 Imprint

        #region step_3 Perform

        /// <summary>
        /// Holds the savedXOffset.
        /// </summary>
        private double _savedXOffset;

        /// <summary>
        /// Holds the savedYOffset.
        /// </summary>
        private double _savedYOffset;

        /// <summary>
        /// Holds the calculatedXOffset.
        /// </summary>
        private double _calculatedXOffset;

        /// <summary>
        /// Holds the calculatedYOffset.
        /// </summary>
        private double _calculatedYOffset;

        /// <summary>
        /// Gets or sets a savedXOffset.
        /// </summary>
        public double SavedXOffset
        {
            get => _savedXOffset;
            set
            {
                if (_savedXOffset != value)
                {
                    _savedXOffset = value;
                    OnPropertyChanged(nameof(SavedXOffset));
                }
            }
        }

        /// <summary>
        /// Gets or sets a savedYOffset.
        /// </summary>
        public double SavedYOffset
        {
            get => _savedYOffset;
            set
            {
                if (_savedYOffset != value)
                {
                    _savedYOffset = value;
                    OnPropertyChanged(nameof(SavedYOffset));
                }
            }
        }

        /// <summary>
        /// Gets or sets a calculatedXOffset.
        /// </summary>
        public double CalculatedXOffset
        {
            get => _calculatedXOffset;
            set
            {
                if (_calculatedXOffset != value)
                {
                    _calculatedXOffset = value;
                    OnPropertyChanged(nameof(CalculatedXOffset));
                }
            }
        }

        /// <summary>
        /// Gets or sets a calculatedYOffset.
        /// </summary>
        public double CalculatedYOffset
        {
            get => _calculatedYOffset;
            set
            {
                if (_calculatedYOffset != value)
                {
                    _calculatedYOffset = value;
                    OnPropertyChanged(nameof(CalculatedYOffset));
                }
            }
        }
        #endregion step_3 Perform

        #region LENGHT

        /// <summary>
        /// The formatted lenght.
        /// </summary>
        private FormatterLengthToUserPreference _formlength;

        /// <summary>
        /// Gets or sets a formattedAngle.
        /// </summary>
        public string FormattedAngle
        {
            // Formats Angle in the user's preferred angle unit and culture; the setter parses the
            // text back and routes it through Angle, so zero or non-finite input is dropped there.
            get => _formangle.Convert(Angle,
                typeof(string), null, UnitAnglePreset.Culture)
                .ToString();
            set => Angle = (double)_formangle.ConvertBack(
                value,
                typeof(double),
                null,
                UnitAnglePreset.Culture);
        }

        /// <summary>
        /// Gets or sets a formattedSlowTestSpeed.
        /// </summary>
        public string FormattedSlowTestSpeed
        {
            // Formats SlowMovementSpeed through the length formatter with the length unit's
            // culture; the setter parses back and assigns SlowMovementSpeed, which notifies only
            // on a real change.
            get => _formlength.Convert(SlowMovementSpeed,
                typeof(string), null, UnitLengthPreset.Culture)
                .ToString();
            set => SlowMovementSpeed = (double)_formlength.ConvertBack(
                value,
                typeof(double),
                null,
                UnitLengthPreset.Culture);
        }

        /// <summary>
        /// Gets or sets a formattedImprintDepth.
        /// </summary>
        public string FormattedImprintDepth
        {
            // Same conversion for ImprintDepth, whose setter notifies on every assignment, changed
            // or not.
            get => _formlength.Convert(ImprintDepth,
                typeof(string), null, UnitLengthPreset.Culture)
                .ToString();
            set => ImprintDepth = (double)_formlength.ConvertBack(
                value,
                typeof(double),
                null,
                UnitLengthPreset.Culture);
        }
        #endregion LENGHT

        /// <summary>
        /// Holds whether the next step information dialog still has to be shown.
        /// </summary>
        private bool nextdialogneeded = true;

        /// <summary>
        /// Gets or sets a fitCameraImage.
        /// </summary>
        public bool FitCameraImage
        {
            // The fit preference is stored on the camera; without a camera it reads as false,
            // which makes the rest of this class treat the scroll-viewer preview as the active
            // one.
            get => SelectedCamera?.Camera?.GetFitImage() == true;
            set
            {
                // Without a camera the setter does nothing, so a value assigned before any camera
                // exists is not kept.
                if (SelectedCamera?.Camera == null)
                {
                    return;
                }

                if (SelectedCamera?.Camera?.GetFitImage() != value)
                {
                    SelectedCamera?.Camera?.SetFitImage(value);
                    OnPropertyChanged(nameof(FitCameraImage));
                    // Notifying the newly active preview makes its getter reinitialize that
                    // control for the current camera and rewire the preview-changed handler.
                    if (value)
                    {
                        OnPropertyChanged(nameof(CameraPreviewInViewBox));
                    }
                    else
                    {
                        OnPropertyChanged(nameof(CameraPreviewInScrollViewer));
                    }
                }
            }
        }

        #region step1 Sensor/Tester command properties

        /// <summary>
        /// Gets the advanced options command.
        /// </summary>
        public ICommand AdvancedOptionsCommand { get; private set; }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Gets the next command.
        /// </summary>
        public ICommand NextCommand { get; private set; }

        /// <summary>
        /// Gets the done command.
        /// </summary>
        public ICommand DoneCommand { get; private set; }

        /// <summary>
        /// Gets the focus command.
        /// </summary>
        public ICommand FocusCommand { get; private set; }

        /// <summary>
        /// Gets the advanced camera options command.
        /// </summary>
        public ICommand AdvancedCameraOptionsCommand { get; private set; }

        /// <summary>
        /// Gets the FitCameraImage command.
        /// </summary>
        public ICommand FitCameraImageCommand { get; private set; }

        /// <summary>
        /// Gets the ScrollCameraImage command.
        /// </summary>
        public ICommand ScrollCameraImageCommand { get; private set; }

        /// <summary>
        /// Gets the rotate command.
        /// </summary>
        public ICommand RotateCommand { get; private set; }
        #endregion step1 Sensor/Tester command properties

        /// <summary>
        /// The isMoveCameraPosition.
        /// </summary>
        private Visibility _isMoveCameraPosition;

        /// <summary>
        /// Gets or sets the isMoveCameraPosition.
        /// </summary>
        public Visibility IsMoveCameraPosition
        {
            get => _isMoveCameraPosition;

            set
            {
                if (_isMoveCameraPosition != value)
                {
                    _isMoveCameraPosition = value;
                    OnPropertyChanged(nameof(IsMoveCameraPosition));
                }
            }
        }

        /// <summary>
        /// The isMoveToolPosition.
        /// </summary>
        private Visibility _isMoveToolPosition;

        /// <summary>
        /// Gets or sets the isMoveToolPosition.
        /// </summary>
        public Visibility IsMoveToolPosition
        {
            get => _isMoveToolPosition;

            set
            {
                if (_isMoveToolPosition != value)
                {
                    _isMoveToolPosition = value;
                    OnPropertyChanged(nameof(IsMoveToolPosition));
                }
            }
        }

        /// <summary>
        /// Holds the advancedButtonVisibility.
        /// </summary>
        private Visibility _advancedButtonVisibility;

        /// <summary>
        /// Gets or sets the advancedButtonVisibility.
        /// </summary>
        public Visibility AdvancedButtonVisibility
        {
            get => _advancedButtonVisibility;

            set
            {
                if (_advancedButtonVisibility != value)
                {
                    _advancedButtonVisibility = value;
                    OnPropertyChanged(nameof(AdvancedButtonVisibility));
                }
            }
        }

        /// <summary>
        /// Hold the doneButtonVisibility.
        /// </summary>
        private Visibility _doneButtonVisibility;

        /// <summary>
        /// Gets or sets the doneButtonVisibility.
        /// </summary>
        public Visibility DoneButtonVisibility
        {
            get => _doneButtonVisibility;

            set
            {
                if (_doneButtonVisibility != value)
                {
                    _doneButtonVisibility = value;
                    OnPropertyChanged(nameof(DoneButtonVisibility));
                }
            }
        }

        /// <summary>
        /// holds the nextButtonVisibility.
        /// </summary>
        private Visibility _nextButtonVisibility;

        /// <summary>
        /// Gets or sets the nextButtonVisibility.
        /// </summary>
        public Visibility NextButtonVisibility
        {
            get => _nextButtonVisibility;

            set
            {
                if (_nextButtonVisibility != value)
                {
                    _nextButtonVisibility = value;
                    OnPropertyChanged(nameof(NextButtonVisibility));
                }
            }
        }

        /// <summary>
        /// cancellationTokenSource.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Gets TesterMaxSpeed.
        /// </summary>
        public Velocity TesterMaxSpeed
        {
            get
            {
                // Returns null when the tester or sensor assembly is missing or when the sensor
                // has no P axis; otherwise X, Y and Z come from the tester's maximum speeds and P
                // from the sensor's own maximum speed.
                if (Tester != null && SensorAssembly != null)
                {
                    double x, y, z;
                    Tester.GetMaxSpeeds(out x, out y, out z);
                    var speeds = new Velocity
                    {
                        x = x,
                        y = y,
                        z = z,
                    };

                    if (SensorAssembly.Sensor is IHasPAxis pSensor)
                    {
                        speeds.p = pSensor.MaxSpeed;
                        return speeds;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets TesterSlowSpeed.
        /// </summary>
        public Velocity TesterSlowSpeed
        {
            get
            {
                // X, Y and Z all use SlowMovementSpeed, while P keeps the sensor's maximum speed,
                // read through TesterMaxSpeed on every access of this property.
                var velocity = new Velocity()
                {
                    x = SlowMovementSpeed,
                    y = SlowMovementSpeed,
                    z = SlowMovementSpeed,
                    p = TesterMaxSpeed.p,
                };

                return velocity;
            }
        }

        #region viewmodel handling

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelConcentricityCorrectionWithImprintWizard"/> class.
        /// </summary>
        /// <param name="tester">The tester.</param>
        /// <param name="sensorAssembly">The sensor assembly.</param>
        public ViewModelConcentricityCorrectionWithImprintWizard(ITester tester, ISensorAssembly sensorAssembly)
        {
            // init objects
            _formangle = new FormatterAngleToUserPreference();
            _formlength = new FormatterLengthToUserPreference();
            ConcentricityData = new ConcentricityData();

            // Defaults: a half turn between imprints, so two rotations and four pages, two presses
            // per location and a 1000 ms pause after each press.
            _angle = 180.0;
            _pageIndex = 1;
            _imprintIndex = 1;
            _imprintSpeed = 100;
            _repeatPerLocation = 2;
            _waitTime = 1000;
            _imprintDepth = 0.00012;
            _slowMovementSpeed = 0.0001;
            // Starts on the camera page: camera move shown, tool move collapsed, advanced options
            // and Next shown, Done hidden.
            SetButtonVisibilitySettings();

            // Commands are created before the argument check, so they exist even when the early
            // return below leaves Tester, SensorAssembly and AvailableCameras unset.
            InitCommands();
            if (tester == null || sensorAssembly == null || !sensorAssembly.IsValid())
            {
                return;
            }

            Tester = tester;
            // Keeps Busy in sync with the tester for its whole life: the wizard counts as busy
            // whenever either MachineBusy or RunningAutomation is true, and other property changes
            // are ignored.
            Tester.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(tester.MachineBusy) ||
                    e.PropertyName == nameof(tester.RunningAutomation))
                {
                    Busy = Tester.MachineBusy || Tester.RunningAutomation;
                }
            };

            SensorAssembly = sensorAssembly;
            AvailableCameras = Tester.GetAllCamerasUsedForComputerVision();
            // Picks the first camera, or null when the tester reports none; the SelectedCamera
            // setter then raises the preview and settings notifications.
            SelectedCamera = AvailableCameras.FirstOrDefault();

            var fitImage = SelectedCamera?.Camera?.GetFitImage();

            // fitImage is null only when no camera is selected, and in that case the
            // FitCameraImage setter returns without storing anything.
            FitCameraImage = fitImage ?? true;
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        public override void InitCommands()
        {
            // The prefix plus the method name is passed to each named command as its name string.
            const string prefix = nameof(ViewModelConcentricityCorrectionWithImprintWizard);

            AdvancedOptionsCommand = new RelayCommand(
                AdvancedOptionsPopup,
                prefix + "." + nameof(AdvancedOptionsPopup),
                true);

            // CancelConcentricityCorrection, Done and AdvancedCameraOptions are called here once
            // and return the lambdas the commands run; each lambda receives the command parameter
            // and acts on it only when it is a Window.
            CancelCommand = new DelegateCommand(
                CancelConcentricityCorrection(),
                prefix + "." + nameof(CancelConcentricityCorrection),
                true);

            NextCommand = new AsyncRelayCommand(
                Next,
                prefix + "." + nameof(Next));

            DoneCommand = new DelegateCommand(
                Done(),
                prefix + "." + nameof(Done),
                true);

            // FocusAsync returns a Task and goes to AsyncTaskRelayCommand, while Next and Rotate
            // are synchronous methods handed to AsyncRelayCommand.
            FocusCommand = new AsyncTaskRelayCommand(FocusAsync, null);

            AdvancedCameraOptionsCommand = new DelegateCommand(
                AdvancedCameraOptions(),
                prefix + "." + nameof(AdvancedCameraOptions),
                true);

            RotateCommand = new AsyncRelayCommand(
                Rotate,
                prefix + "." + nameof(Rotate));
        }

        /// <summary>
        /// Handle updates of the camera control namespace.
        /// </summary>
        private void OnCameraPreviewChanged(object sender, EventArgs e)
        {
            // Raised by the overlay view model that UpdateCameraPreview wired up, so drawing tools
            // and image format follow a preview that was swapped inside the overlay.
            UpdateCameraViewModels();
        }

        /// <summary>
        /// Updates the camera view models.
        /// </summary>
        private void UpdateCameraViewModels()
        {
            // Reads the preview of whichever control FitCameraImage marks as active; a null
            // preview leaves both view models on their previous preview.
            var cameraPreview = FitCameraImage
                                       ? _cameraPreviewInViewBox.GetViewModelCameraPreview()
                                       : _cameraPreviewInScrollViewer.GetViewModelCameraPreview();

            if (cameraPreview != null)
            {
                ViewModelDrawingTools?.SetCameraPreview(cameraPreview);
                ViewModelCameraImageFormat?.SetCameraPreview(cameraPreview);
            }
        }

        /// <summary>
        /// Gets the view model camera with overlay.
        /// </summary>
        private ViewModelCameraWithOverlay GetViewModelCameraWithOverlay()
        {
            // The overlay view model is the DataContext of the active control's content; the
            // result is null when that control or its content has not been created yet.
            return (ViewModelCameraWithOverlay)(FitCameraImage
                           ? (FrameworkElement)_cameraPreviewInViewBox?.Content
                           : (FrameworkElement)_cameraPreviewInScrollViewer?.Content)?.DataContext;
        }

        /// <summary>
        /// Gets a <see cref="UIElement"/> that is the view of the camera preview.
        /// </summary>
        [CanBeNull]
        private UIElement GetUserControlCameraPreview()
        {
            return GetViewModelCameraWithOverlay()?.CameraPreviewControl;
        }
        #endregion viewmodel handling

        /// <summary>
        /// Shows the advanced options window.
        /// </summary>
        private void AdvancedOptionsPopup()
        {
            // The advanced options window receives this view model itself, so it works on this
            // wizard's state rather than on a copy of it.
            var subViewModel = new ViewModelConcentricityCorrectionWithImprintAdvancedWizard(this);
            var advancedOptionsWindow =
                new ViewConcentricityCorrectionWithImprintAdvancedWizard
                {
                    DataContext = subViewModel,
                };

            advancedOptionsWindow.WrapAroundShowDialogWindow();
        }

        /// <summary>
        /// Rotates.
        /// </summary>
        private void Rotate()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            ((IPerformActionAroundJoystick)Tester).PerformAction(() =>
            {
                // Only P changes: the current X, Y and Z are kept, P is set to Degree, and the
                // move runs at maximum speed with concentricity correction switched off, so P
                // turns to the raw angle of the current imprint.
                var pos = Tester.GetPosition(false, false);
                pos.p = Degree;
                Tester.GotoPosition(new PositionWithEnabledAxes(pos) { ApplyConcentricityCorrection = false }, TesterMaxSpeed);
            }, _cancellationTokenSource.Token);
        }

        /// <summary>
        /// Cancels the concentricity correction.
        /// </summary>
        private Action<object> CancelConcentricityCorrection()
        {
            return x =>
            {
                // Order of teardown: cancel wrapped work, close the window passed as parameter,
                // stop motion, then release the camera mode requests in the background.
                Cancel();
                if (x is Window window)
                {
                    window.Close();
                }

                // StopMotion is sent only while the tester reports MachineBusy; a null Tester
                // skips this step.
                if (Tester?.MachineBusy == true)
                {
                    Tester.StopMotion();
                }

                StopCamera();
            };
        }

        /// <summary>
        /// Next command.
        /// </summary>
        private void Next()
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {

                var subViewModelInfo = new ViewModelConcentricityCorrectionNextStepInformationWizard(this);

                // The information dialog is shown only on the first Next; from then on a fresh
                // information view model's SaveSettingsCommand is executed directly, so later
                // steps save the same way without asking again.
                if (nextdialogneeded)
                {
                    viewConcentricityCorrectionNextStepInformationWizard =
                           new ViewConcentricityCorrectionNextStepInformationWizard
                           {
                               DataContext = subViewModelInfo,
                           };

                    viewConcentricityCorrectionNextStepInformationWizard.WrapAroundShowDialogWindow();
                    nextdialogneeded = false;
                }
                else
                {
                    subViewModelInfo.SaveSettingsCommand.Execute(null);
                }

                // Camera mode requests are cleared after either branch, once the dialog call has
                // returned.
                StopCamera();
            },
            nameof(ViewConcentricityCorrectionWithImprintInformationWizard) + "." + nameof(Next),
            true);
        }

        /// <summary>
        /// Done command.
        /// </summary>
        private Action<object> Done()
        {
            return x =>
            {
                // Does nothing unless the parameter is a Window, which becomes the owner of the
                // result view built here.
                if (x is Window window)
                {
                    viewConcentricityCorrectionResultWizard = null;
                    var subViewModelInfo = new ViewModelConcentricityCorrectionResultWizard(this);
                    viewConcentricityCorrectionResultWizard =
                           new ViewConcentricityCorrectionResultWizard
                           {
                               DataContext = subViewModelInfo,
                           };
                    viewConcentricityCorrectionResultWizard.Owner = window;
                    // TakePictureAsync is started without being awaited; when DoneButtonVisibility
                    // is Visible it ends by computing the offsets, showing this result view and
                    // closing the window, so the view must exist before this call.
                    TakePictureAsync(window);
                    // The handler is removed right after starting the picture task, without
                    // waiting for it to finish.
                    GetViewModelCameraWithOverlay()?.RemoveCameraPreviewChangedHandler(OnCameraPreviewChanged);
                }
            };
        }

        /// <summary>
        /// Focus.
        /// </summary>
        private async Task FocusAsync()
        {
            if (SelectedCamera?.Camera != null)
            {
                // Autofocus runs only with a selected camera, nested inside the cancellation
                // wrapper and then the joystick wrapper, and receives the token from
                // GetCancelationToken.
                await WrapAroundCancelationAsync(
                    async () =>
                    {
                        await Tester.WrapAroundJoyStickAsync(
                            async () =>
                            {
                                await Tester.FindFocusUnconditionallyAsync(SelectedCamera.Camera, GetCancelationToken())
                                    .ConfigureAwait(false);
                            }, true, true, false)
                           .ConfigureAwait(false);
                    }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Shows the advanced camera options.
        /// </summary>
        private Action<object> AdvancedCameraOptions()
        {
            return x =>
            {
                if (x is Window mainWindow)
                {
                    if (SelectedCamera?.Camera != null)
                    {
                        // The camera parameters dialog is modal and owned by the window passed as
                        // parameter; without a camera or a Window parameter nothing is shown.
                        Utils.GetSimpleWindowClose(
                               "Advanced options",
                               SelectedCamera.Camera.GetUiElementCameraParameters(),
                               mainWindow,
                               true)
                              .ShowDialog();
                    }
                }
            };
        }

        /// <summary>
        /// Stops the camera.
        /// </summary>
        private void StopCamera()
        {
            // The camera is captured before Task.Run, so the background task clears the camera
            // selected at call time even if the selection changes meanwhile.
            var camera = SelectedCamera?.Camera;
            if (camera == null)
            {
                return;
            }

            // stop cameras
            Task.Run(async () =>
            {
                // Fire-and-forget: callers do not wait for the requests to clear, and any
                // exception is handed to Utils.HandleExpectedException instead of escaping the
                // task.
                try
                {
                    await camera.ClearAllCameraModeRequestsAsync()
                        .ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    Utils.HandleExpectedException(exception, true);
                }
            });
        }

        /// <summary>
        /// Makes the imprint.
        /// </summary>
        public void MakeImprint()
        {
            // Does nothing until SetImprintPositions has built the list of positions.
            if (ConcentricityPositions != null)
            {
                // Looked up before ImprintCount advances below, so the camera position recorded
                // at the end belongs to the imprint just made. Find returns null if no entry has
                // this exact angle.
                var imprintConcentricityPosition = ConcentricityPositions.Find(x => x.Angle == Angle * ImprintCount);
                // The Z moves net to zero: minus ImprintDepth here, plus and minus twice the depth
                // on each repetition, and plus ImprintDepth after the loop; with depth d that is
                // -d, then +2d and -2d per press, then +d.
                Tester.LinearAxisMoveRelative(LinearAxis.Z, -1.0 * ImprintDepth, TesterSlowSpeed.z);

                // Keeps the current X, Y and Z and sets P to this imprint's angle, for example
                // Angle 120 with ImprintCount 2 gives 240; correction is off so the raw P angle is
                // used.
                var posImprintDegree = new Position(Tester.GetPosition(true, false))
                {
                    p = Angle * ImprintCount,
                };

                Tester.GotoPosition(new PositionWithEnabledAxes(posImprintDegree) { ApplyConcentricityCorrection = false }, TesterMaxSpeed);
                // Fixed speed used for the return half of each press, while the pressing half uses
                // the slow speed from TesterSlowSpeed.
                double slowZspeed = 0.005;
                // RepeatPerLocation is a double, so a fractional value rounds up in iterations: 2
                // gives two presses, 2.5 gives three, and 0 or less gives none.
                for (int i = 0; i < RepeatPerLocation; i++)
                {
                    Tester.LinearAxisMoveRelative(LinearAxis.Z, 2.0 * ImprintDepth,
                        TesterSlowSpeed.z);
                    // The pause sits between each press and its release and blocks the calling
                    // thread.
                    PerformWait();
                    Tester.LinearAxisMoveRelative(LinearAxis.Z, -2.0 * ImprintDepth,
                        slowZspeed);
                }

                // Advances the count that sets the next imprint's P angle and the picture file
                // name used by MakeImage.
                ImprintCount = ++ImprintCount;
                // Holds the next imprint angle rounded to whole degrees, so with Angle 120 the next
                // imprint goes to 120, then 240.
                ImprintDegree = Convert.ToInt32(Angle * ImprintCount);

                // Undoes the first Z move of this method.
                Tester.LinearAxisMoveRelative(LinearAxis.Z, 1.0 * ImprintDepth, TesterSlowSpeed.z);
                // Moves to the camera's stage position with correction zeroed and records where
                // the stage ended up; TakePictureAsync later subtracts this position, and when the
                // sensor has no P axis the action, and with it the recording, is skipped.
                WrapAroundDisabledConcentricityCorrection(() =>
                    {
                        Tester.ToStagePosition(SelectedCamera.stagePosition);
                        imprintConcentricityPosition.CameraPositon = Tester.GetPosition(true, false);
                    });
            }
        }

        /// <summary>
        /// Makes the new imprint.
        /// </summary>
        public void MakeNewImprint()
        {
            // Runs in the background: closes an open information window on the dispatcher, makes
            // the imprint inside the joystick wrapper, then advances one page so the tool step
            // follows.
            TaskServices.RunTask(nameof(ViewConcentricityCorrectionWithImprintInformationWizard) + "." +
                                 nameof(MakeNewImprint), () =>
                                 {
                                     if (viewConcentricityCorrectionNextStepInformationWizard != null)
                                     {
                                         TaskServices.PerformInvokeDispatcherAction(() =>
                                         {
                                             viewConcentricityCorrectionNextStepInformationWizard.Close();
                                             viewConcentricityCorrectionNextStepInformationWizard = null;
                                         },
                                         nameof(ViewConcentricityCorrectionWithImprintInformationWizard) + "." +
                                         nameof(MakeNewImprint) +
                                             ", close window",
                                             true);
                                     }

                                     Tester.WrapAroundJoyStick(() => { MakeImprint(); }, true, true, false);
                                     CheckNextStep();
                                 });
        }

        /// <summary>
        /// Measures the offset of the current imprint and takes its picture.
        /// </summary>
        public Task TakePictureAsync(Window w)
        {
            return TaskServices.RunTaskAsync("ViewModelConcentricityCorretionWizard.TakePictureAsync", async () =>
            {
                // An information window still open from Next is closed first, and the field is
                // cleared so later calls skip this.
                if (viewConcentricityCorrectionNextStepInformationWizard != null)
                {
                    TaskServices.PerformInvokeDispatcherAction(() =>
                    {
                        viewConcentricityCorrectionNextStepInformationWizard.Close();
                        viewConcentricityCorrectionNextStepInformationWizard = null;
                    },
                    nameof(ViewConcentricityCorrectionWithImprintWizard) + "." + nameof(TakePictureAsync) +
                                                            ", close information window",
                                                            true);
                }

                // Looks up the entry by exact angle; ImprintAngle starts at 0 and grows by Angle
                // after every picture that is not the last, so it walks 0, 120, 240 for Angle 120,
                // matching the angles SetImprintPositions created.
                var imprintIndex =
                       ConcentricityPositions.Find(x => x.Angle == ImprintAngle);
                var endPosition = Tester.GetPosition(true, false);

                // The offset is the current stage position minus the camera position recorded
                // after the imprint, for example X 10.3 now and 10.0 recorded gives XOffset 0.3.
                imprintIndex.XOffset = endPosition.x - imprintIndex.CameraPositon.x;
                imprintIndex.YOffset = endPosition.y - imprintIndex.CameraPositon.y;

                // Take picture
#pragma warning disable 5031
                imprintIndex.EndImageName = await MakeImage().ConfigureAwait(false);
#pragma warning restore 5031

                // Go back to standard position
                Tester.WrapAroundJoyStick(() =>
                    {
                        // Returns to the Touchdown stage position with correction zeroed, inside
                        // the joystick wrapper, before any result is computed.
                        WrapAroundDisabledConcentricityCorrection(() =>
                        {
                            Tester.ToStagePosition(StagePosition.Touchdown);
                        });
                    },
                    true, true, false);

                // On the last page the offsets are computed and the result dialog is shown
                // modally, then w is closed; otherwise the wizard advances a page and moves on to
                // the next angle.
                if (DoneButtonVisibility == System.Windows.Visibility.Visible)
                {
                    CalculatedOffset();
                    if (viewConcentricityCorrectionResultWizard != null)
                    {
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            viewConcentricityCorrectionResultWizard.ShowDialog();
                            w?.Close();
                        },
                        nameof(ViewConcentricityCorrectionWithImprintWizard) + "." + nameof(TakePictureAsync) +
                                                                ", result window",
                                                                true);
                    }
                }
                else
                {
                    CheckNextStep();
                    ImprintAngle = ImprintAngle + Angle;
                }
            });
        }

        /// <summary>
        /// Wrap around disabled concentricity correction.
        /// </summary>
        /// <param name="action">The action to run without concentricity correction.</param>
        private void WrapAroundDisabledConcentricityCorrection(Action action)
        {
            // The action runs only when the sensor assembly is valid and the sensor has a P axis
            // with an Axis object; in every other case it is skipped entirely.
            if (SensorAssembly.IsValid())
            {
                if (SensorAssembly.Sensor is IHasPAxis pSensor && pSensor.Axis != null)
                {
                    // A copy of the current vector is kept so the finally block restores it even
                    // when the action throws.
                    var concentricityCorrectionVector = new BaseXYVector(pSensor.Axis.ConcentricityCorrectionVector);
                    try
                    {
                        pSensor.Axis.ConcentricityCorrectionVector = new BaseXYVector { x = 0.0, y = 0.0 };
                        action();
                    }
                    finally
                    {
                        pSensor.Axis.ConcentricityCorrectionVector = concentricityCorrectionVector;
                    }
                }
            }
        }

        /// <summary>
        /// Goes to Start Tool Position.
        /// </summary>
        public void GoToStartToolPosition(Window wizardWindow)
        {
            Tester.SetStagePosition(StagePosition.Touchdown);
            // Only when the information window is open: it is closed, the wizard window inherits
            // its owner and is shown modally, so this call blocks until the wizard closes.
            if (viewConcentricityCorrectionWithImprintInformationWizard != null)
            {
                Window ownerWindow = viewConcentricityCorrectionWithImprintInformationWizard.Owner;
                viewConcentricityCorrectionWithImprintInformationWizard.Close();
                viewConcentricityCorrectionWithImprintInformationWizard = null;
                wizardWindow.Owner = ownerWindow;
                wizardWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Check Next Step.
        /// </summary>
        public void CheckNextStep()
        {
            // Pages alternate between camera and tool steps: every even page advances
            // ImprintIndex, so from PageIndex 1 and ImprintIndex 1 two calls give page 3 and
            // imprint 2, and Degree becomes Angle.
            PageIndex = ++PageIndex;
            if (PageIndex % 2 == 0)
            {
                ImprintIndex = ++ImprintIndex;
            }

            // Each page change flips between the camera and tool controls.
            ChangeCameraAndToolPositionVisibility();
        }

        /// <summary>
        /// Change Camera/Tool Position Visibility.
        /// </summary>
        public void ChangeCameraAndToolPositionVisibility()
        {
            // Camera and tool visibilities are flipped independently; starting from camera Visible
            // and tool Collapsed they always stay opposite.
            if (IsMoveCameraPosition == System.Windows.Visibility.Visible)
            {
                IsMoveCameraPosition = System.Windows.Visibility.Collapsed;
            }
            else
            {
                IsMoveCameraPosition = System.Windows.Visibility.Visible;
            }

            if (IsMoveToolPosition == System.Windows.Visibility.Visible)
            {
                IsMoveToolPosition = System.Windows.Visibility.Collapsed;
            }
            else
            {
                IsMoveToolPosition = System.Windows.Visibility.Visible;
            }

            // Advanced options are hidden after the first step, and this method never shows them
            // again.
            if (AdvancedButtonVisibility == System.Windows.Visibility.Visible)
            {
                AdvancedButtonVisibility = System.Windows.Visibility.Hidden;
            }

            // With the default Angle 180 PageCount is 4, so the third call, moving from page 3 to
            // page 4, swaps Next for Done.
            if (PageIndex == PageCount &&
                DoneButtonVisibility == System.Windows.Visibility.Collapsed)
            {
                DoneButtonVisibility = System.Windows.Visibility.Visible;
                NextButtonVisibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Initial button layout, applied once from the constructor before the commands exist.
        /// </summary>
        private void SetButtonVisibilitySettings()
        {
            IsMoveCameraPosition = System.Windows.Visibility.Visible;
            IsMoveToolPosition = System.Windows.Visibility.Collapsed;
            AdvancedButtonVisibility = System.Windows.Visibility.Visible;
            NextButtonVisibility = System.Windows.Visibility.Visible;
            DoneButtonVisibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Performs the wait.
        /// </summary>
        private void PerformWait()
        {
            // Zero or negative WaitTime skips the pause; otherwise the calling thread is blocked
            // for WaitTime milliseconds, with start and end times written to Trace.
            if (WaitTime > 0)
            {
                Trace.WriteLine($"Start perform wait with {WaitTime} [ms]. Started at {DateTimeOffset.Now.TimeOfDay}");
                Thread.Sleep(WaitTime);
                Trace.WriteLine($"End perform wait with {WaitTime} [ms]. Ended at {DateTimeOffset.Now.TimeOfDay}");
            }
        }

        /// <summary>
        /// Generates the name of the picture file.
        /// </summary>
        private string GenerateEndPictureFileName(int imprintCount)
        {
            // The name depends only on the imprint count, so two pictures taken with the same
            // count share one file.
            return Path.Combine(ConcentricityCorrectionWizard.GetPictureDirectory(),
                $"ConcentricityAfter_{imprintCount}.png");
        }

        /// <summary>
        /// Makes the image.
        /// </summary>
        private async Task<string> MakeImage()
        {
            // Delete existing pictures
            string[] piFiles =
                Directory.GetFiles(ConcentricityCorrectionWizard.GetPictureDirectory(),
                    $"ConcentricityAfter_{ImprintCount}.png");
            // The search pattern is the exact file name, so only the file SaveCameraPictureAsync
            // is about to write is found and deleted first.
            if (piFiles != null && piFiles.Length != 0)
            {
                foreach (string s in piFiles)
                {
                    File.Delete(s);
                }
            }

            // Save picture
            string fileName = GenerateEndPictureFileName(ImprintCount);
            // The file name uses ImprintCount, which MakeImprint advances after each imprint, not
            // the angle being measured.
            await SelectedCamera.Camera.SaveCameraPictureAsync(
                    this,
                    fileName,
                    SelectedCamera.Camera.GetDefaultImageFormat())
                .ConfigureAwait(false);

            return fileName;
        }

        /// <summary>
        /// Sets the imprint positions.
        /// </summary>
        public void SetImprintPositions()
        {
            // Rebuilds the list from scratch with NrOfRotations entries at multiples of Angle, for
            // example Angle 120 gives 0, 120 and 240; MakeImprint and TakePictureAsync find
            // entries by these exact angles, so it must run after Angle is final.
            ConcentricityPositions = new List<ConcentricityPosition>();

            for (int i = 0; i < NrOfRotations; i++)
            {
                var conConPos = new ConcentricityPosition
                {
                    Angle = Angle * i,
                    CameraPositon = new Position(),
                    ToolPosition = new Position(),
                    X = 0,
                    Y = 0,
                    EndImageName = string.Empty,
                };

                ConcentricityPositions.Add(conConPos);
            }
        }

        /// <summary>
        /// Calculateds the offset.
        /// </summary>
        private void CalculatedOffset()
        {
            // The arrays are sized to the list and filled in order with each entry's measured
            // offset, while every entry is also appended to Input.
            ConcentricityData.XPos = new double[ConcentricityPositions.Count];
            ConcentricityData.YPos = new double[ConcentricityPositions.Count];
            for (int i = 0; i < ConcentricityPositions.Count; i++)
            {
                ConcentricityData.Input.Add(ConcentricityPositions[i]);
                ConcentricityData.XPos.SetValue(ConcentricityPositions[i].XOffset, i);
                ConcentricityData.YPos.SetValue(ConcentricityPositions[i].YOffset, i);
            }

            // Calculate works on the data filled above; its result is read only when Calculated is
            // true.
            ConcentricityData.Calculate();

            // Check current concentricity correction.
            if (SensorAssembly.Sensor is IHasPAxis pSensor)
            {
                // Records the vector currently on the axis, before SaveCalculatedOffset may
                // overwrite it.
                SavedXOffset = pSensor.Axis.ConcentricityCorrectionVector.x;
                SavedYOffset = pSensor.Axis.ConcentricityCorrectionVector.y;
            }

            if (ConcentricityData.Calculated)
            {
                // If Calculate did not succeed, the calculated offsets keep their previous values.
                CalculatedXOffset = ConcentricityData.XOffsetInPixels.Value;
                CalculatedYOffset = ConcentricityData.YOffsetInPixels.Value;
            }
        }

        /// <summary>
        /// Saves the calculated offset.
        /// </summary>
        public void SaveCalculatedOffset()
        {
            // Nothing is written unless CalculatedOffset produced a result.
            if (!ConcentricityData.Calculated)
            {
                return;
            }

            var sensor = SensorAssembly.Sensor;
            if (sensor is IHasPAxis pSensor)
            {
                WrapAroundCancelation(() =>
                {
                    // Apply the correction
                    if (CalculatedXOffset != 0 || CalculatedYOffset != 0)
                    {
                        // A result of exactly zero on both axes writes nothing, closes no window
                        // and reports nothing; otherwise the new vector replaces the axis
                        // correction.
                        pSensor.Axis.ConcentricityCorrectionVector = new BaseXYVector
                        {
                            x = CalculatedXOffset,
                            y = CalculatedYOffset,
                        };
                        // After writing, Z is moved by minus ImprintDepth at slow speed inside the
                        // joystick wrapper.
                        Tester.WrapAroundJoyStick(() =>
                        {
                            // Go back to standard position
                            Tester.LinearAxisMoveRelative(LinearAxis.Z, -1.0 * ImprintDepth, TesterSlowSpeed.z);
                        }, true, true, false);

                        // Both the result view and the main wizard view are closed on the
                        // dispatcher, and progress is reported afterwards.
                        TaskServices.PerformInvokeDispatcherAction(() =>
                        {
                            viewConcentricityCorrectionResultWizard.Close();
                            viewConcentricityCorrectionWithImprintWizard.Close();
                        },
                        "ViewConcentricityCorrectionWizard.SaveCalculatedOffset, closing result window",
                        true);

                        Utils.ReportProgress("Calculated Offsets saved succesfully !");
                    }
                });
            }
        }
    }
}
