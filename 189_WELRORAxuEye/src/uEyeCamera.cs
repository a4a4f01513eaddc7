/*
 * Declares the state of a camera driver as bindable properties, each backed by a private field
 * whose setter raises a change notification only when the stored value really changes. A few
 * setters change other properties as well: turning AllowShowToolOverlay off clears
 * ShowToolOverlay, changing EnableLut clears EnableInfrared, and setting FovWidthMax recomputes
 * Magnification. The pixel-clock settings live in the shared Properties.Settings.Default object
 * and are saved on every change. Each change to them re-raises SubjectToPixelclockReduction and
 * then tries ReducePixelclockIfRequired, with any exception handed to Utils.HandleException.
 * Static members such as nrOfCameras, multipleCameraStorages and tsIdsCommunication are shared by
 * every camera object in the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

using uEye;
using uEye.Defines;
using uEye.Types;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.xuEye {

    /// <summary>
    /// Driver for IDS cameras
    /// </summary>
    public sealed partial class uEyeCamera
        : WELRORA.UtilsManaged45.SimpleINotifyPropertyChangedImplementation,
        ICalibrationPropertiesConsumer,
        ICameraApi,
        IPeripheral,
        IXYZTECComponent,
        ISupportsSanityCheck,
        ISupportsReportConfiguration,
        ISupportsGetOverView,
        II2CService,
        IAcceptsCalibrationReportGenerator,
        IDisposable,
        ICanSetSoftwareUserInterfaceAuthorisations
    {
        private string _name;

        private ISoftwareUserInterfaceAuthorisations softwareAuthorisations;

        #region Cameras Pixelclock

        /// <summary>
        /// Backing list for the pixel-clock choices. The setter compares references, so mutating
        /// the same list in place and assigning it again raises no "PixelclockList" notification;
        /// only assigning a different list instance notifies.
        /// </summary>
        private List<int> _pixelclockList;
        public List<int> PixelclockList {
            get { return _pixelclockList; }
            private set {
                if (_pixelclockList != value) {
                    _pixelclockList = value;
                    OnPropertyChanged("PixelclockList");
                }
            }
        }
        /// <summary>
        /// this file format cannot simply be stored with metadata
        /// </summary>
        public bool STORE_VIDEO_IN_AVI_WITH_METADATA {
            get { return false; }
        }

        /// <summary>
        /// Static, so a single count is shared by all camera objects. SubjectToPixelclockReduction
        /// compares it against MinNumberOfCamerasForPixelReduction, and it starts at 0 before any
        /// camera has been counted.
        /// </summary>
        internal static int nrOfCameras = 0;

        #endregion

        #region static variables with default values

        const double defaultCalibrationFactor = 0.9;

        private const double DefaultMagnificationFactor = 6.0;

        /// <summary>
        /// This default is consistent with DefaultMagnificationFactor through the formula in the
        /// FovWidthMax setter: 0.0112704 / 0.0018784 = 6.0.
        /// </summary>
        private const double DefaultFovWidth = 0.0018784;

        #endregion

        #region implementation of ICalibrationPropertiesProvider

        internal ICalibrationReportGenerator calibrationReportGenerator;

        /// <summary>
        /// Static, so one storage object serves every uEyeCamera instance in the process rather
        /// than one per camera.
        /// </summary>
        private static MultipleCameraPerUserStorage multipleCameraStorages;

        private long _deviceId;
        /// <summary>
        /// provides access to unique ID of particular camera model
        /// 
        /// http://software.ueyesdk.de/manual?file=Camera_Management___Camera_Init.html
        /// 
        /// "Use this function to query the ID number assigned to the camera. 
        /// Possible values are the serial numbers returned by the mainboard EEPROM or '\0' when using cameras without an EEPROM"
        /// 
        /// Extract from the Syslog File - UI-122LE-C DeviceID: 1051662
        /// 1705, INFO  , uEye_Camera_GetCameraInfo: SensorID=0x0202, DLLBuildNumber=3208, CamBuildNumber=3179 (Derived DeviceID from this: (float)(0x0202*10000)+3208+3179 = 1051662.00
        /// 1705, INFO  , uEye_Camera_GetCameraInfo: CamType=4, Type=UI122x-C, ID=1051662
        /// </summary>
        public long DeviceId {
            get { return _deviceId; }
            // Only this class can assign the ID. Because the value is a long compared by value,
            // re-reading the same ID from the hardware raises no notification.
            private set {
                if (_deviceId != value) {
                    _deviceId = value;
                    OnPropertyChanged("DeviceId");
                }
            }
        }

        private CameraInfo _cameraInfo;
        /// <summary>
        /// 3.8.3.6	Camera_Management_-_Camera_Init
        /// http://software.ueyesdk.de/manual?file=Camera_Management___Camera_Init.html
        /// 
        /// Use this function to query the ID number assigned to the camera. Possible values are the serial numbers returned by the mainboard EEPROM or '\0' when using cameras without an EEPROM
        /// 
        /// this information can effectively be used to identifiy the camera model by the SDK
        /// 
        /// Examples:
        /// 
        /// SensorID=393 (from syslog)- UI-2220SE-C
        ///
        /// SensorID=1028
        /// 
        /// 
        /// SensorID=000
        /// DÜW-4500
        /// 
        /// 
        ///
        /// SensorID=514 - CMOS OV9810 Model UI-1480E-C
        /// 
        /// 
        /// SensorID=257 - 1/3" CMOS MC20C Model uEye UI-153xLE-C
        /// 
        /// 
        /// SensorID=514: UI-1480SE-M
        /// 
        /// http://www.ids-imaging.com/download-ueye/UI-1480SE-Series/USB3/rev2.0/UI-1480SE-M-GL_16_0.pdf
        /// </summary>
        public CameraInfo CameraInfo {
            get { return _cameraInfo; }
            // Unlike most setters here, this one has no equality check, so every assignment raises
            // "CameraInfo", even when the same data is assigned again.
            private set {
                _cameraInfo = value;
                OnPropertyChanged("CameraInfo");
            }
        }

        public string Description {
            // Built anew on each read from DeviceId, Name and SerialNumber. String.Format renders
            // null arguments as empty text. The DeviceId and SerialNumber setters do not raise a
            // "Description" notification, so bound views see the new text only when they read it
            // again.
            get {
                return string.Format("IDS camera #{0}, '{1}', serial number '{2}'", DeviceId, Name, SerialNumber);
            }
        }

        private ICalibrationPropertiesProvider _calibrationPropertiesProvider;

        public ICalibrationPropertiesProvider CalibrationPropertiesProvider {
            get { return _calibrationPropertiesProvider; }
            // Only this class can replace the provider. The comparison is by reference, so
            // assigning the same provider object again raises no notification.
            private set {
                if (_calibrationPropertiesProvider != value) {
                    _calibrationPropertiesProvider = value;
                    OnPropertyChanged("CalibrationPropertiesProvider");
                }
            }
        }

        private bool _fitImage;

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial)]
        public bool FitImage {
            get { return _fitImage; }
            set {
                if (_fitImage != value) {
                    _fitImage = value;
                    this.OnPropertyChanged("FitImage");
                }
            }
        }

        private bool _allowShowToolOverlay;
        /// <summary>
        /// whether machine vision tools show be drawn into images
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool AllowShowToolOverlay {
            get { return _allowShowToolOverlay; }
            // Switching this off also forces ShowToolOverlay to false after "AllowShowToolOverlay"
            // is raised. Switching it back on does not restore the earlier ShowToolOverlay value,
            // so the overlay stays off until it is set again.
            set {
                if (_allowShowToolOverlay != value) {
                    _allowShowToolOverlay = value;
                    OnPropertyChanged("AllowShowToolOverlay");
                    // Only the false case cascades. Setting true merely permits a later
                    // ShowToolOverlay = true to take effect.
                    if (!value) {
                        ShowToolOverlay = false;
                    }
                }
            }
        }

        private bool _showToolOverlay;
        /// <summary>
        /// whether machine vision tools show be drawn into images
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial)]
        public bool ShowToolOverlay {
            get { return _showToolOverlay; }
            set {
                // The stored value is value && AllowShowToolOverlay. For example, with
                // AllowShowToolOverlay false, setting true stores false; if the field was already
                // false, no notification is raised at all.
                if (_showToolOverlay != (value && AllowShowToolOverlay)) {
                    _showToolOverlay = (value && AllowShowToolOverlay);
                    OnPropertyChanged("ShowToolOverlay");
                }
            }
        }

        private bool _enableLut;
        /// <summary>
        /// whether the camera should apply the predefined lookup table
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial)]
        public bool EnableLut {
            get { return _enableLut; }
            // Any change, whether on or off, clears EnableInfrared. Listeners therefore receive
            // "EnableInfrared" before "EnableLut". Setting EnableInfrared on its own leaves
            // EnableLut untouched.
            set {
                if (_enableLut != value) {
                    _enableLut = value;
                    // This runs on both transitions, so switching the lookup table off also leaves
                    // infrared disabled.
                    EnableInfrared = false;
                    OnPropertyChanged("EnableLut");
                }
            }
        }

        private bool _enableInfrared;
        /// <summary>
        /// whether the camera should apply the predefined lookup table for infrareds
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial)]
        public bool EnableInfrared {
            get { return _enableInfrared; }
            // Independent of EnableLut in this setter. The only coupling is the one-way reset done
            // by the EnableLut setter.
            set {
                if (_enableInfrared != value) {
                    _enableInfrared = value;
                    OnPropertyChanged("EnableInfrared");
                }
            }
        }

        private bool _useHFRelatedFlipX;
        /// <summary>
        /// HF specific Flip defined in the config file auto start camera
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool UseHFRelatedFlipX {
            get { return _useHFRelatedFlipX; }
            set {
                if (_useHFRelatedFlipX != value) {
                    _useHFRelatedFlipX = value;
                    OnPropertyChanged("UseHFRelatedFlipX");
                }
            }
        }

        private string _pathLutInfo;
        /// <summary>
        /// The property name differs in case from its field, and the notification string must match
        /// the property name "PathLutinfo" exactly, or bindings will not refresh. A null path
        /// compares with the ordinary string equality.
        /// </summary>
        public string PathLutinfo {
            get { return _pathLutInfo; }
            set {
                if (_pathLutInfo != value) {
                    _pathLutInfo = value;
                    OnPropertyChanged("PathLutinfo");
                }
            }
        }

        private bool lutCouldNotBeFound;
        /// <summary>
        /// Public flag with change notification. It reflects whatever was last assigned and does
        /// not itself check the path in PathLutinfo.
        /// </summary>
        public bool LutCouldNotBeFound {
            get { return lutCouldNotBeFound; }
            set {
                if (lutCouldNotBeFound != value) {
                    this.lutCouldNotBeFound = value;
                    OnPropertyChanged("LutCouldNotBeFound");
                }
            }
        }

        private int _saturationU;
        public int SaturationU {
            get { return _saturationU; }
            set {
                if (_saturationU != value) {
                    _saturationU = value;
                    this.OnPropertyChanged("SaturationU");
                }
            }
        }

        private int _saturationV;
        public int SaturationV {
            get { return _saturationV; }
            set {
                if (_saturationV != value) {
                    _saturationV = value;
                    this.OnPropertyChanged("SaturationV");
                }
            }
        }

        /// <summary>
        /// These four limits start at 0 and are read-only from outside because they are private.
        /// Sensor and effective width and height are kept as separate pairs.
        /// </summary>
        private int maxCameraResolutionWidthSensor = 0;

        private int maxCameraResolutionHeightSensor = 0;

        private int maxCameraResolutionWidthEffective = 0;

        private int maxCameraResolutionHeightEffective = 0;

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool HasDomeLight {
            // The setter only records whether the fixture exists and raises "HasDomeLight"; it
            // does not create or remove the DomeLight object.
            get { return _hasDomeLight; }
            set {
                if (_hasDomeLight != value) {
                    _hasDomeLight = value;
                    this.OnPropertyChanged("HasDomeLight");
                }
            }
        }

        private DimmableLight _domeLight;
        /// <summary>
        /// Reference comparison: assigning the same DimmableLight object again is ignored.
        /// </summary>
        public DimmableLight DomeLight {
            get { return _domeLight; }
            set {
                if (_domeLight != value) {
                    _domeLight = value;
                    this.OnPropertyChanged("DomeLight");
                }
            }
        }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public bool DomeLightOnAtActivation {
            get { return _domeLightOnAtActivation; }
            set {
                if (_domeLightOnAtActivation != value) {
                    _domeLightOnAtActivation = value;
                    this.OnPropertyChanged("DomeLightOnAtActivation");
                }
            }
        }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public double BrightnessDomeLight {
            get { return _brightnessDomeLight; }
            set {
                if (_brightnessDomeLight != value) {
                    _brightnessDomeLight = value;
                    this.OnPropertyChanged("BrightnessDomeLight");
                }
            }
        }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool HasCoaxialLight {
            get { return _hasCoaxialLight; }
            set {
                if (_hasCoaxialLight != value) {
                    _hasCoaxialLight = value;
                    this.OnPropertyChanged("HasCoaxialLight");
                }
            }
        }

        private DimmableLight _coaxialLight;
        /// <summary>
        /// Reference comparison, like DomeLight.
        /// </summary>
        public DimmableLight CoaxialLight {
            get { return _coaxialLight; }
            set {
                if (_coaxialLight != value) {
                    _coaxialLight = value;
                    this.OnPropertyChanged("CoaxialLight");
                }
            }
        }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public bool CoaxialLightOnAtActivation {
            get { return _coaxialLightOnAtActivation; }
            set {
                if (_coaxialLightOnAtActivation != value) {
                    _coaxialLightOnAtActivation = value;
                    this.OnPropertyChanged("CoaxialLightOnAtActivation");
                }
            }
        }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public double BrightnessCoaxialLight {
            get { return _brightnessCoaxialLight; }
            set {
                if (_brightnessCoaxialLight != value) {
                    _brightnessCoaxialLight = value;
                    this.OnPropertyChanged("BrightnessCoaxialLight");
                }
            }
        }

        private double _frameRate;
        /// <summary>
        /// This measured rate carries no storage attribute, while TargetFrameRate does. The setter
        /// does not clamp against FramerateMin or FramerateMax.
        /// </summary>
        public double FrameRate {
            get { return this._frameRate; }
            set {
                if (this._frameRate != value) {
                    this._frameRate = value;
                    this.OnPropertyChanged("FrameRate");
                }
            }
        }

        private double _targetFrameRate;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public double TargetFrameRate {
            get { return this._targetFrameRate; }
            set {
                if (this._targetFrameRate != value) {
                    this._targetFrameRate = value;
                    this.OnPropertyChanged("TargetFrameRate");
                }
            }
        }

        private Rectangle? _focusArea;
        /// <summary>
        /// Raised with a null EventArgs after the "FocusArea" property notification, so handlers
        /// must not dereference the args.
        /// </summary>
        public event EventHandler FocusAreaChanged;
        /// <summary>
        /// can be used to set the focus measure rectangle
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial)]
        public Rectangle? FocusArea {
            get { return _focusArea; }
            set {
                // Nullable comparison: null to null is no change, and null to any rectangle counts
                // as a change. Setting the area back to null notifies both listeners.
                if (_focusArea != value) {
                    _focusArea = value;
                    this.OnPropertyChanged("FocusArea");
                    // The event is raised only if it has subscribers; when it has none, only
                    // PropertyChanged fires.
                    if (FocusAreaChanged != null) {
                        FocusAreaChanged(this, null);
                    }
                }
            }
        }

        private string _serialNumber;
        [ConfigurationStorage(
            ConfigurationStorageLocation.StoredWithFiducial
            )]
        public string SerialNumber {
            // Stored with the fiducial only, not in LimitedDeviceStorage like most device settings
            // here. A null value is allowed and compares equal to another null.
            get { return this._serialNumber; }
            set { if (_serialNumber != value) { _serialNumber = value; OnPropertyChanged("SerialNumber"); } }
        }

        private bool _fixedFieldOfView;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool FixedFieldOfView {
            get { return _fixedFieldOfView; }
            set {
                if (_fixedFieldOfView != value) {
                    _fixedFieldOfView = value;
                    OnPropertyChanged("FixedFieldOfView");
                }
            }
        }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public double FocalDepth {
            get { return _focalDepth; }
            set {
                if (_focalDepth != value) {
                    _focalDepth = value;
                    OnPropertyChanged("FocalDepth");
                }
            }
        }



        /// <summary>
        /// If this checkbox is checked, autofocus should be done, after the camera moved for more than "nrOfPicturesPerTravelDistance" in Z.
        /// Repeat until capture is done. 
        /// (To be used with  "HFXUV-Stitch-TriggerHardware.rscript" and "HFXUV-Stitch-ContinuousCapture.rscript").
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool FindFocusBeforeTakePicture { get; set; }

        /// <summary>
        /// Number of pictures for the travel distance in Z as defined in "travelDistanceFindFocus"
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial)]
        public int NrOfPicturesPerTravelDistance { get; set; }

        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial)]
        public double TravelDistanceFindFocus {
            get { return _travelDistanceFindFocus; }
            set {
                if (_travelDistanceFindFocus != value) {
                    _travelDistanceFindFocus = value;
                    OnPropertyChanged("TravelDistanceFindFocus");
                }
            }
        }




        private int _imageChoiceIndex;
        /// <summary>
        /// specify imaging choice using the index in the list ImageFormats 
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage | ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public int ImageChoiceIndex {
            get { return _imageChoiceIndex; }
            set {
                if (_imageChoiceIndex != value) {
                    _imageChoiceIndex = value;
                    OnPropertyChanged("ImageChoiceIndex");
                }
            }
        }

        private double _fovWidthMax;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public double FovWidthMax {
            get { return _fovWidthMax; }
            set {
                if (_fovWidthMax != value) {
                    _fovWidthMax = value;
                    // Assigning Magnification directly afterwards overrides this value until
                    // FovWidthMax changes again.
                    Magnification = 0.0112704 / _fovWidthMax;
                    OnPropertyChanged("FovWidthMax");
                }
            }
        }

        private double _fovHeightMax;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public double FovHeightMax {
            get { return _fovHeightMax; }
            set {
                if (_fovHeightMax != value) {
                    _fovHeightMax = value;
                    OnPropertyChanged("FovHeightMax");
                }
            }
        }

        private bool _flipX;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool FlipX {
            get { return _flipX; }
            set {
                if (_flipX != value) {
                    _flipX = value;
                    OnPropertyChanged("FlipX");
                }
            }
        }

        private bool _flipY;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.LimitedDeviceStorage)]
        public bool FlipY {
            get { return _flipY; }
            set {
                if (_flipY != value) {
                    _flipY = value;
                    OnPropertyChanged("FlipY");
                }
            }
        }


        public System.Windows.Point FoVFactor {
            // Derived on each read, with no notification of its own; neither the ImageFormats nor
            // the ImageChoiceIndex setter raises "FoVFactor".
            get {
                // A null or empty list yields (0, 0) instead of throwing.
                if (ImageFormats == null || ImageFormats.Count == 0) {
                    return new System.Windows.Point { X = 0.0, Y = 0.0 };
                }
                // Any index outside the list, for example defaultImageChoiceIndex 3 with only
                // three formats, makes the List indexer throw ArgumentOutOfRangeException.
                var entry = ImageFormats[ImageChoiceIndex];
                return new System.Windows.Point(entry.FactorX, entry.FactorY);
            }
        }

        private DimmerWithPCA9633LedDriver _dimmer;
        /// <summary>
        /// Reference comparison; replacing the dimmer raises "Dimmer" only when the object instance
        /// differs.
        /// </summary>
        public DimmerWithPCA9633LedDriver Dimmer {
            get { return _dimmer; }
            set {
                if (_dimmer != value) {
                    _dimmer = value;
                    OnPropertyChanged("Dimmer");
                }
            }
        }

        public bool DomeLightOn {
            // Live on/off state with notification only. It has no storage attribute, unlike
            // DomeLightOnAtActivation, so it is not persisted with the configuration.
            get { return _domeLightOn; }
            set {
                if (_domeLightOn != value) {
                    _domeLightOn = value;
                    OnPropertyChanged("DomeLightOn");
                }
            }
        }

        public bool CoaxialLightOn {
            // Same pattern as DomeLightOn, for the coaxial light.
            get { return _coaxialLightOn; }
            set {
                if (_coaxialLightOn != value) {
                    _coaxialLightOn = value;
                    OnPropertyChanged("CoaxialLightOn");
                }
            }
        }

        /// <summary>
        /// This is needed for the show after white balance malfunction with the DrainScope (xuSoftware 4.10.131)
        /// While the calculation is in progress, all property changes should be suppressed that would cause
        /// changes in the ignext camera state.
        /// </summary>
        private bool _whiteBalanceCalculationInProgress;
        public bool WhiteBalanceCalculationInProgress {
            // Each real change is written to the trace as, for example,
            // "WhiteBalanceCalculationInProgress: True", before listeners are notified.
            get { return _whiteBalanceCalculationInProgress; }
            set {
                if (_whiteBalanceCalculationInProgress != value) {
                    _whiteBalanceCalculationInProgress = value;
                    // The property is read after the field has been updated, so the trace always
                    // shows the new value.
                    Trace.WriteLine(string.Format("{0}: {1}", "WhiteBalanceCalculationInProgress", WhiteBalanceCalculationInProgress));
                    OnPropertyChanged("WhiteBalanceCalculationInProgress");
                }
            }
        }

        /// <summary>
        /// The WB range must be temporarily restored to its original condition during AWBone.
        /// This is stored in this property.
        /// </summary>
        private ActivateMode _activateModeWhiteBalance;
        public ActivateMode ActivateModeWhiteBalance {
            // Traced before notification, like WhiteBalanceCalculationInProgress. Enum values are
            // compared by value, so reassigning the same mode is silent.
            get { return _activateModeWhiteBalance; }
            set {
                if (_activateModeWhiteBalance != value) {
                    _activateModeWhiteBalance = value;
                    Trace.WriteLine(string.Format("{0}: {1}", "ActivateModeWhiteBalance", ActivateModeWhiteBalance));
                    OnPropertyChanged("ActivateModeWhiteBalance");
                }
            }
        }

        private List<ImageFormat> _imageFormats;
        /// <summary>
        /// Reference comparison, so editing the list in place does not notify. FoVFactor reads this
        /// list together with ImageChoiceIndex.
        /// </summary>
        public List<ImageFormat> ImageFormats {
            get { return _imageFormats; }
            set {
                if (_imageFormats != value) {
                    _imageFormats = value;
                    OnPropertyChanged("ImageFormats");
                }
            }
        }

        public bool PlaySounds {
            // Kept in the shared Properties.Settings.Default object rather than in a field, so
            // every camera object sees the same value. Each change is saved at once.
            get { return Properties.Settings.Default.PlaySounds; }
            set {
                if (Properties.Settings.Default.PlaySounds != value) {
                    Properties.Settings.Default.PlaySounds = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("PlaySounds");
                }
            }
        }

        public bool UseHighestResolution {
            // Shared and saved immediately, like PlaySounds.
            get { return Properties.Settings.Default.UseHighestResolution; }
            set {
                if (Properties.Settings.Default.UseHighestResolution != value) {
                    Properties.Settings.Default.UseHighestResolution = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("UseHighestResolution");
                }
            }
        }

        public bool RestoreParametersAtStartup {
            // Shared and saved immediately, like PlaySounds.
            get { return Properties.Settings.Default.RestoreParametersAtStartup; }
            set {
                if (Properties.Settings.Default.RestoreParametersAtStartup != value) {
                    Properties.Settings.Default.RestoreParametersAtStartup = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("RestoreParametersAtStartup");
                }
            }
        }


        #region Pixelclock

        /// <summary>
        /// signals that the maximum pixelclock will be reduced after modification 
        /// of other parameters
        /// </summary>
        public bool SubjectToPixelclockReduction {
            get {
                // True only when reduction is enabled and the static camera count has reached the
                // threshold. For example, with a threshold of 2: 1 camera gives false, 2 or 3 give
                // true. A threshold of 0 or less makes it true whenever reduction is enabled.
                if (ReduceMaxPixelClock && nrOfCameras >= MinNumberOfCamerasForPixelReduction) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        public bool ReduceMaxPixelClock {
            // Each change is saved before the reduction is attempted. A failure in
            // ReducePixelclockIfRequired is passed to Utils.HandleException and does not undo the
            // saved setting.
            get { return Properties.Settings.Default.ReduceMaxPixelClock; }
            set {
                if (Properties.Settings.Default.ReduceMaxPixelClock != value) {
                    Properties.Settings.Default.ReduceMaxPixelClock = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("ReduceMaxPixelClock");
                    // SubjectToPixelclockReduction has no setter, so every input that affects it
                    // must raise its notification by hand, as here.
                    OnPropertyChanged("SubjectToPixelclockReduction");
                    try {
                        ReducePixelclockIfRequired();
                    }
                    catch (Exception ex) {
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }

        public int SystemwideMaxPixelClockInMHz {
            // Same save, notify and then reduce sequence as ReduceMaxPixelClock. The value is in
            // MHz and is not range-checked here.
            get { return Properties.Settings.Default.SystemwideMaxPixelClockInMHz; }
            set {
                if (Properties.Settings.Default.SystemwideMaxPixelClockInMHz != value) {
                    Properties.Settings.Default.SystemwideMaxPixelClockInMHz = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("SystemwideMaxPixelClockInMHz");
                    OnPropertyChanged("SubjectToPixelclockReduction");
                    try {
                        ReducePixelclockIfRequired();
                    }
                    catch (Exception ex) {
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }

        /// <summary>
        /// minimum number of cameras available to the OS such that maximum pixelclock will be reduced
        /// </summary>
        public int MinNumberOfCamerasForPixelReduction {
            get { return Properties.Settings.Default.MinNumberOfCamerasForPixelReduction; }
            // Changing the threshold can flip SubjectToPixelclockReduction without any change to
            // nrOfCameras, hence the extra notification and the reduction attempt.
            set {
                if (Properties.Settings.Default.MinNumberOfCamerasForPixelReduction != value) {
                    Properties.Settings.Default.MinNumberOfCamerasForPixelReduction = value;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("MinNumberOfCamerasForPixelReduction");
                    OnPropertyChanged("SubjectToPixelclockReduction");
                    try {
                        ReducePixelclockIfRequired();
                    }
                    catch (Exception ex) {
                        Utils.HandleException(ex, false);
                    }
                }
            }
        }

        private int _pixelClockInMHz;
        /// <summary>
        /// defines the pixelclock entirely and effectively and should be used only for diagnostics, otherwise 
        /// be fully automatic
        /// </summary>
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public int PixelClockInMHz {
            get { return _pixelClockInMHz; }
            set {
                // Clamped into PixelClockMinInMHz..PixelClockMaxInMHz. For example, with bounds
                // 5..43, 50 stores 43 and 2 stores 5. If Min exceeds Max, Math.Min makes the
                // result Max. Later changes to the bounds do not re-clamp the stored value.
                int val = Math.Min(Math.Max(value, PixelClockMinInMHz), PixelClockMaxInMHz);
                // The comparison uses the clamped value, so requesting 50 while 43 is already
                // stored raises nothing.
                if (_pixelClockInMHz != val) {
                    _pixelClockInMHz = val;
                    OnPropertyChanged("PixelClockInMHz");
                    OnPropertyChanged("SubjectToPixelclockReduction");
                }
            }
        }

        private int _pixelClockMinInMHz;
        public int PixelClockMinInMHz {
            // Lower bound used by the PixelClockInMHz clamp. Set the bounds before the clock
            // value, or a value clamped against stale bounds is kept.
            get { return _pixelClockMinInMHz; }
            set {
                if (_pixelClockMinInMHz != value) {
                    _pixelClockMinInMHz = value;
                    OnPropertyChanged("PixelClockMinInMHz");
                }
            }
        }

        private int _pixelClockMaxInMHz;
        public int PixelClockMaxInMHz {
            // Upper bound for the same clamp. Lowering it does not by itself reduce an already
            // stored PixelClockInMHz.
            get { return _pixelClockMaxInMHz; }
            set {
                if (_pixelClockMaxInMHz != value) {
                    _pixelClockMaxInMHz = value;
                    OnPropertyChanged("PixelClockMaxInMHz");
                }
            }
        }

        private int _gamma;
        public int Gamma {
            // Plain integer with notification; this setter applies no range.
            get { return _gamma; }
            set {
                if (_gamma != value) {
                    _gamma = value;
                    this.OnPropertyChanged("Gamma");
                }
            }
        }

        #endregion

        #region Magnification factor to variable camera settings

        private double _magnification;
        public double Magnification {
            // Written both directly and by the FovWidthMax setter, so the last writer wins.
            get { return _magnification; }
            set {
                if (_magnification != value) {
                    _magnification = value;
                    OnPropertyChanged("Magnification");
                }
            }
        }

        #endregion

        private uEye.Camera _camera;
        public uEye.Camera Camera {
            // Holds the SDK camera object. Replacing it only raises "Camera" and does not dispose
            // the previous instance here.
            get { return _camera; }
            set {
                if (_camera != value) {
                    _camera = value;
                    OnPropertyChanged("Camera");
                }
            }
        }

        private bool _autoFramerateSupported;
        /// <summary>
        /// check for the current imaging mode, which does not always support functionality
        /// such as IS_BAYER instead of IS_SENSOR_RAW10
        /// </summary>
        public bool AutoFramerateSupported {
            // The four *Supported flags have private setters, so only this class reports what the
            // current imaging mode allows.
            get { return _autoFramerateSupported; }
            private set {
                if (_autoFramerateSupported != value) {
                    _autoFramerateSupported = value;
                    OnPropertyChanged("AutoFramerateSupported");
                }
            }
        }

        private bool _autoFramerate;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public bool AutoFramerate {
            get { return _autoFramerate; }
            // Private setter: outside code cannot switch auto frame rate through this property. It
            // is still stored with the exposure parameters.
            private set {
                if (_autoFramerate != value) {
                    _autoFramerate = value;
                    OnPropertyChanged("AutoFramerate");
                }
            }
        }

        private bool _autoExposureSupported;
        /// <summary>
        /// check for the current imaging mode, which does not always support functionality
        /// such as IS_BAYER instead of IS_SENSOR_RAW10
        /// </summary>
        public bool AutoExposureSupported {
            get { return _autoExposureSupported; }
            private set {
                if (_autoExposureSupported != value) {
                    _autoExposureSupported = value;
                    OnPropertyChanged("AutoExposureSupported");
                }
            }
        }

        private bool _autoExposure;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public bool AutoExposure {
            get { return _autoExposure; }
            // Private setter, like AutoFramerate; the value is stored with the exposure
            // parameters.
            private set {
                if (_autoExposure != value) {
                    _autoExposure = value;
                    OnPropertyChanged("AutoExposure");
                }
            }
        }

        private bool _autoGainSupported;
        /// <summary>
        /// check for the current imaging mode, which does not always support functionality
        /// such as IS_BAYER instead of IS_SENSOR_RAW10
        /// </summary>
        public bool AutoGainSupported {
            get { return _autoGainSupported; }
            private set {
                if (_autoGainSupported != value) {
                    _autoGainSupported = value;
                    OnPropertyChanged("AutoGainSupported");
                }
            }
        }

        private bool _autoGain;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public bool AutoGain {
            get { return _autoGain; }
            // Private setter, like AutoFramerate; the value is stored with the exposure
            // parameters.
            private set {
                if (_autoGain != value) {
                    _autoGain = value;
                    OnPropertyChanged("AutoGain");
                }
            }
        }

        private bool _autoWhiteBalanceSupported;
        /// <summary>
        /// check for the current imaging mode, which does not always support functionality
        /// such as IS_BAYER instead of IS_SENSOR_RAW10
        /// </summary>
        public bool AutoWhiteBalanceSupported {
            get { return _autoWhiteBalanceSupported; }
            private set {
                if (_autoWhiteBalanceSupported != value) {
                    _autoWhiteBalanceSupported = value;
                    OnPropertyChanged("AutoWhiteBalanceSupported");
                }
            }
        }

        private bool _autoWhiteBalance;
        public bool AutoWhiteBalance {
            get { return _autoWhiteBalance; }
            // Private setter, and unlike the other auto flags this one carries no storage
            // attribute, so it is not persisted.
            private set {
                if (_autoWhiteBalance != value) {
                    _autoWhiteBalance = value;
                    OnPropertyChanged("AutoWhiteBalance");
                }
            }
        }

        private CaptureStatus _captureStatus;
        public CaptureStatus CaptureStatus {
            // Public setter with the usual value comparison, so any component can move the capture
            // state and listeners are told only on a real change.
            get { return _captureStatus; }
            set {
                if (_captureStatus != value) {
                    _captureStatus = value;
                    OnPropertyChanged("CaptureStatus");
                }
            }
        }
        /// <summary>
        /// Initialised when the object is created, so until a recording sets it, it holds the
        /// construction time rather than a recording start.
        /// </summary>
        private DateTime timeVideoRecordingStarted = DateTime.Now;

        private double _peakBandWidthInMBpS;
        /// <summary>
        /// computed according to http://www.ids-imaging.com/front-content.php?idcatart=9501
        /// </summary>
        public double PeakBandWidthInMBpS {
            get { return _peakBandWidthInMBpS; }
            // Private setter: only this class publishes the bandwidth figure, and an exact double
            // comparison decides whether listeners are told.
            private set {
                if (_peakBandWidthInMBpS != value) {
                    _peakBandWidthInMBpS = value;
                    OnPropertyChanged("PeakBandWidthInMBpS");
                }
            }
        }

        private double _avgBandWidthInMBpS;
        /// <summary>
        /// computed according to http://www.ids-imaging.com/front-content.php?idcatart=9501
        /// </summary>
        public double AvgBandWidthInMBpS {
            get { return _avgBandWidthInMBpS; }
            // Same private, exact-comparison pattern as PeakBandWidthInMBpS.
            private set {
                if (_avgBandWidthInMBpS != value) {
                    _avgBandWidthInMBpS = value;
                    OnPropertyChanged("AvgBandWidthInMBpS");
                }
            }
        }



        private const double timeBetweenUpdates = 1.0; //seconds

        /// <summary>
        /// query binning capabilities of the camera
        /// </summary>
        private BinningMode binningModesSupported;
        private SubsamplingMode subsamplingModesSupported;

        private double _framerateMin;
        public double FramerateMin {
            // Reported lower frame-rate limit. The FrameRate and TargetFrameRate setters do not
            // consult it.
            get { return this._framerateMin; }
            set {
                if (this._framerateMin != value) {
                    this._framerateMin = value;
                    this.OnPropertyChanged("FramerateMin");
                }
            }
        }

        private double _framerateMax;
        public double FramerateMax {
            // Reported upper frame-rate limit. It is not enforced by the frame-rate setters.
            get { return this._framerateMax; }
            set {
                if (this._framerateMax != value) {
                    this._framerateMax = value;
                    this.OnPropertyChanged("FramerateMax");
                }
            }
        }

        private double _exposureTimeMinInMs;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public double ExposureTimeMinInMs {
            get { return _exposureTimeMinInMs; }
            set {
                if (_exposureTimeMinInMs != value) {
                    _exposureTimeMinInMs = value;
                    OnPropertyChanged("ExposureTimeMinInMs");
                }
            }
        }

        private double _exposureTimeMaxInMs;
        /// <summary>
        /// Not used to clamp ExposureTimeInMs in these setters.
        /// </summary>
        public double ExposureTimeMaxInMs {
            get { return _exposureTimeMaxInMs; }
            set {
                if (_exposureTimeMaxInMs != value) {
                    _exposureTimeMaxInMs = value;
                    OnPropertyChanged("ExposureTimeMaxInMs");
                }
            }
        }

        private double _exposureTimeInMs;
        public double ExposureTimeInMs {
            // Accepts any double. Callers must keep it within
            // ExposureTimeMinInMs..ExposureTimeMaxInMs themselves.
            get { return this._exposureTimeInMs; }
            set {
                if (this._exposureTimeInMs != value) {
                    this._exposureTimeInMs = value;
                    this.OnPropertyChanged("ExposureTimeInMs");
                }
            }
        }

        private uint _autoBrightnessTarget;
        [ConfigurationStorageAttribute(ConfigurationStorageLocation.StoredWithFiducial | ConfigurationStorageLocation.SendWithExposureParameters)]
        public uint AutoBrightnessTarget {
            get { return _autoBrightnessTarget; }
            set {
                if (_autoBrightnessTarget != value) {
                    _autoBrightnessTarget = value;
                    OnPropertyChanged("AutoBrightnessTarget");
                }
            }
        }

        private uint _autoBrightnessTargetMin;
        /// <summary>
        /// Unsigned lower limit with notification. Nothing here enforces it on
        /// AutoBrightnessTarget.
        /// </summary>
        public uint AutoBrightnessTargetMin {
            get { return _autoBrightnessTargetMin; }
            set {
                if (_autoBrightnessTargetMin != value) {
                    _autoBrightnessTargetMin = value;
                    OnPropertyChanged("AutoBrightnessTargetMin");
                }
            }
        }

        private uint _autoBrightnessTargetMax;

        private int _masterGain;

        private int _redGain;

        private int _greenGain;

        private int _blueGain;

        private int _redOffset;

        private int _blueOffset;

        private bool _isRecording;

        private bool _isStreaming;

        /// <summary>
        /// Integer pixel dimensions, while _fov uses the double-based System.Windows.Point; the two
        /// types are not interchangeable.
        /// </summary>
        private System.Drawing.Point _resolution;

        private System.Windows.Point _fov;

        private double pixelSizeX = 1.0; // um
        private double pixelSizeY = 1.0; // um

        /// <summary>
        /// These four flags start false, so each gain channel counts as unsupported until it is set
        /// otherwise.
        /// </summary>
        private bool IsRedSupported = false;
        private bool IsBlueSupported = false;
        private bool IsGreenSupported = false;
        private bool IsMasterSupported = false;

        #endregion

        #region IWhiteBalanceProvider

        private const bool compress = true;

        /// <summary>
        /// Readonly, so its value can only come from the declaration or a constructor and cannot
        /// change afterwards.
        /// </summary>
        private readonly bool isGammaEnabled;
        private readonly bool isGainBoostEnabled;
        #endregion IWhiteBalanceProvider


        #region start, onNewImage

        /// <summary>
        /// System.Threading.Timer invokes its callback on a thread-pool thread, so anything the
        /// callback touches is shared with the caller's thread.
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// block the grab to wait for a new await
        /// </summary>
        private EventWaitHandle waitBitmapArrived;

        /// <summary>
        /// A Bitmap holds unmanaged GDI+ resources, so replacing this reference without disposing
        /// the old image keeps those resources alive until finalisation.
        /// </summary>
        private Bitmap lastBitmap;

        /// <summary>
        /// grab picture on hardware trigger, guarantee busy waiting for the hardware trigger signal
        /// </summary>
        private bool requestPicture;

        /// <summary>
        /// Index 3 means ImageFormats needs at least four entries before FoVFactor can be read with
        /// this default.
        /// </summary>
        private const int defaultImageChoiceIndex = 3;

        /// <summary>
        /// sorry, but several historical Bugs seem to prevent proper functioning of the Binning functionality for SDK>= 4.50.1388.0
        /// </summary>
        private const bool useBinning = false;

        private string dirCameraConfig;
        private string lutDirectory;
        /// <summary>
        /// Static and internal, so one switch controls trace output for all cameras in the
        /// assembly. A TraceSwitch passes messages whose level is at or below its Level.
        /// </summary>
        internal static TraceSwitch tsIdsCommunication;
        private string fileUVSaturationValues;
        #endregion start, onNewImage

        /// <summary>
        /// Carries each new image to subscribers through NewBitmapEventArgs.
        /// </summary>
        public event EventHandler<NewBitmapEventArgs> NewBitmapArrived;

        /// <summary>
        /// Plain EventHandler without data; handlers must read the current state from the camera
        /// itself.
        /// </summary>
        public event EventHandler ResolutionChanged;

        private const double fovDimensionNotSet = 1.0;

        #region version checks

        /// <summary>
        /// Version compares components numerically, so 4.8 is less than 4.72. This two-part version
        /// has undefined build and revision parts, so new Version(4, 72, 0) compares greater than
        /// it.
        /// </summary>
        static readonly Version versionGpIoSetConfiguration = new Version(4, 72);

        #endregion

        const int addressDimmerDevice = 0xc4;

        /// <summary>
        /// Channel indices for the two lights. Being internal, they let other types in the assembly
        /// address the same channels without copying the numbers.
        /// </summary>
        internal const int dimmerChannelDome = 0;

        internal const int dimmerChannelCoaxial = 1;

        /// <summary>
        /// backup of the state of the variable AutoExposureSupported
        /// during execution of AWBOne - task, the variable shall
        /// return false
        /// </summary>
        private bool _holdExposureTime;

        /// <summary>
        /// backup of the state of the variable HoldFramerate
        /// during execution of AWBOne - task, the variable shall
        /// return false
        /// </summary>
        private bool _holdFramerate;

        /// <summary>
        /// Masking a sum with this keeps only its low 16 bits; for example, 0x12345 &amp; 0xFFFF
        /// gives 0x2345.
        /// </summary>
        const int checkSumMask = 0xFFFF;

        private static readonly string explanation06;

        private bool _disposed;
    }
}
