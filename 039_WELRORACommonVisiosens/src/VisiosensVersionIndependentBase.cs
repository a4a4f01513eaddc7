/*
 * Keeps the hardware-independent state of a Visiosens camera as change-notifying properties. It
 * also holds the logic that does not touch a driver: it deduces the camera type from the serial
 * number and then from the software version text, checks the checksum on the comma-separated
 * parameter string read back from the camera, hands out pixel sizes once a field of view is known,
 * and supplies value equality, a text form and disposal. Most setters raise a notification only
 * when the value really changes, and a few also update dependent state: FovWidthMax recomputes
 * Magnification, IntegrationTime refreshes AchievableFrameRateTooSmall, and the resolution setters
 * fire ResolutionChanged. The constructor seeds both field-of-view maxima with the not-set value
 * 1. The pixelSizeX and pixelSizeY fields are read here but never assigned here, so they must be
 * filled before GetPixelSizes returns anything meaningful.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CommonVisiosens
{
    /// <summary>
    /// Encapsulation of all code that is not dependent upon the UVC or 3.81 version of the drivers
    /// Make sure that everything is source code compatible with .NET 5.0 as well, so don't use framework-specific stuff
    /// </summary>
    public class VisiosensVersionIndependentBase : SimpleINotifyPropertyChangedImplementation
    {
        protected const bool compress = true;

        /// <summary>
        /// Static switch shared by all instances. The verbose trace in GetPixelSizes runs only when
        /// its level is Verbose, which a .NET Framework application can set through a switch named
        /// logCameraConfiguration in its configuration file.
        /// </summary>
        protected static TraceSwitch tsLog = new TraceSwitch("logCameraConfiguration", "");

        /// <summary>
        /// Static, so a single flag is shared by every camera instance in the process rather than
        /// kept per camera.
        /// </summary>
        protected static bool systemSummaryReported;

        /// <summary>
        /// Released in Dispose(bool) and then left null, so code that reaches it after disposal has
        /// to check for null.
        /// </summary>
        protected EventWaitHandle waitBitmapArrived;

        /// <summary>
        /// Lock object guarding lastBitmap. Dispose(bool) takes it before freeing the bitmap so the
        /// release does not interleave with other code holding the same lock.
        /// </summary>
        protected object syncObjectLastBitmap = new LockClass();
        protected Bitmap lastBitmap;
        protected bool requestPicture;

        protected string[] cameraParameters;

        protected bool backsideConnectorSupported = false;
        /// <summary>
        /// Depends only on cameraType: true for Board, and false for Housed, Standard, Simulated
        /// and Unknown. The backsideConnectorSupported field is not consulted.
        /// </summary>
        protected bool HasBackSideConnector()
        {
            if (cameraType == enCameraType.Board)
                return true;
            return false;
        }
        
        /// <summary>
        /// Raised with null event arguments after ImageResolutionWidth or ImageResolutionHeight
        /// changes. Changing both fires it twice, once per setter, and the first handler call sees
        /// the new value next to the old one of the other dimension.
        /// </summary>
        public event EventHandler ResolutionChanged;

        internal const double fovDimensionNotSet = 1; // Used extremal that such a height would otherwise never have; invariably changed by a least one calibration target

        /// <summary>
        /// Compared first in Equals and used as the seed of GetHashCode.
        /// </summary>
        public int Id { get; protected set; }

        protected const string factoryStorageUserStrings = "null";

        string _serialNumber;
        /// <summary>
        /// Compared in Equals with null and empty treated alike, and quoted in the exceptions from
        /// GetPixelSizes and in the checksum report built by GetCameraParametersChecked.
        /// </summary>
        public String SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            protected set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                }
            }
        }

        bool _busy;
        public bool Busy
        {
            get { return _busy; }
            set
            {
                if (_busy != value)
                {
                    _busy = value;
                    OnPropertyChanged("Busy");
                }
            }
        }
        bool _isStreaming;
        /// <summary>
        /// Only derived classes can change the streaming and recording flags, and listeners are
        /// notified only on real transitions, never when the same value is assigned again.
        /// </summary>
        public bool IsStreaming
        {
            get
            {
                return _isStreaming;
            }
            protected set
            {
                if (_isStreaming != value)
                {
                    _isStreaming = value;
                    OnPropertyChanged("IsStreaming");
                }
            }
        }
        bool _isRecording;
        public bool IsRecording
        {
            get
            {
                return _isRecording;
            }
            protected set
            {
                if (_isRecording != value)
                {
                    _isRecording = value;
                    OnPropertyChanged("IsRecording");
                }
            }
        }

        /// <summary>
        /// Name of this Visiosens. This property is saved in config file
        /// May be modified later on.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Type of camera hardware.  For examplem: Standard Europe, etc;
        /// </summary>
        public string TypeInfo { get; protected set; }

        /// <summary>
        /// We don't want to depend upon the direct source of device information (driver vs kernal)
        /// 
        /// </summary>
        public string SoftwareVersion { get; protected set; }

        public string UserString1 { get; protected set; }

        public string UserString2 { get; protected set; }

        public string UserString3 { get; protected set; }

        public string UserString4 { get; protected set; }

        /// <summary>
        /// The (not yet set) camera name
        /// </summary>
        string _cameraName;
        /// <summary>
        /// Unlike the other state properties, the setter raises no change notification, so bindings
        /// do not see updates. The value still takes part in Equals, GetHashCode and ToString.
        /// </summary>
        protected string CameraName
        {
            get
            {
                return _cameraName;
            }
            set
            {
                _cameraName = value;
            }
        }

        /// <summary>
        /// Width of Image resolution. This is a read back value that is read back from camera hardware.
        /// </summary>
        int _imageResolutionWidth;
        /// <summary>
        /// A new value raises notifications for ImageResolutionWidth and for the name Resolution,
        /// then fires ResolutionChanged; assigning an equal value does nothing. ROIResolution reads
        /// this value but gets no notification under its own name.
        /// </summary>
        public int ImageResolutionWidth
        {
            get
            {
                return _imageResolutionWidth;
            }
            protected set
            {
                if (_imageResolutionWidth != value)
                {
                    _imageResolutionWidth = value;
                    OnPropertyChanged("ImageResolutionWidth");
                    OnPropertyChanged("Resolution");
                    ResolutionChanged?.Invoke(this, null);
                }
            }
        }

        /// <summary>
        /// Height of Image resolution. This is a read back value that is read back from camera hardware.
        /// </summary>
        int _imageResolutionHeight;
        /// <summary>
        /// Mirrors ImageResolutionWidth, with the same Resolution notification and the same
        /// ResolutionChanged event.
        /// </summary>
        public int ImageResolutionHeight
        {
            get
            {
                return _imageResolutionHeight;
            }
            protected set
            {
                if (_imageResolutionHeight != value)
                {
                    _imageResolutionHeight = value;
                    OnPropertyChanged("ImageResolutionHeight");
                    OnPropertyChanged("Resolution");
                    ResolutionChanged?.Invoke(this, null);
                }
            }
        }

        double _fovWidthMax;
        /// <summary>
        /// Each real change recomputes Magnification as 0.0112704 divided by the new width before
        /// this property's own notification, so listeners see Magnification update first. With the
        /// not-set value 1 the result is 0.0112704, and with 0.0112704 it is 1. A width of 0 gives
        /// positive infinity rather than an exception.
        /// </summary>
        public double FovWidthMax
        {
            get
            {
                return _fovWidthMax;
            }
            set
            {
                if (_fovWidthMax != value)
                {
                    _fovWidthMax = value;
                    Magnification = 0.0112704 / _fovWidthMax;
                    OnPropertyChanged("FovWidthMax");
                }
            }
        }

        double _fovHeightMax;
        /// <summary>
        /// Unlike FovWidthMax, changing this recomputes nothing.
        /// </summary>
        public double FovHeightMax
        {
            get
            {
                return _fovHeightMax;
            }
            set
            {
                if (_fovHeightMax != value)
                {
                    _fovHeightMax = value;
                    OnPropertyChanged("FovHeightMax");
                }
            }
        }

        System.Windows.Point _fov;
        /// <summary>
        /// Point equality compares both X and Y, so only a different coordinate pair raises the
        /// notification. Only derived classes can set it.
        /// </summary>
        public System.Windows.Point FoV

        {
            get
            {
                return _fov;
            }
            protected set
            {
                if (_fov != value)
                {
                    _fov = value;
                    OnPropertyChanged("FoV");
                }
            }
        }

        /// <summary>
        /// Defaults to 30e-6. CheckParametersFocusSpeed does not check it; it checks only the
        /// picture count and the travel distance.
        /// </summary>
        double _focalDepth = 30e-6;
        public double FocalDepth
        {
            get
            {
                return _focalDepth;
            }
            set
            {
                if (_focalDepth != value)
                {
                    _focalDepth = value;
                    OnPropertyChanged("FocalDepth");
                }
            }
        }

        bool _findFocusBeforeTakePicture;
        public bool FindFocusBeforeTakePicture
        {
            get
            {
                return _findFocusBeforeTakePicture;
            }
            set
            {
                if (_findFocusBeforeTakePicture != value)
                {
                    _findFocusBeforeTakePicture = value;
                    OnPropertyChanged("FindFocusBeforeTakePicture");
                }
            }
        }

        /// <summary>
        /// Defaults to 5. CheckParametersFocusSpeed rejects 0 when FindFocusBeforeTakePicture is
        /// set, but negative values pass.
        /// </summary>
        int _nrOfPicturesPerTravelDistance = 5;
        public int NrOfPicturesPerTravelDistance
        {
            get
            {
                return _nrOfPicturesPerTravelDistance;
            }
            set
            {
                if (_nrOfPicturesPerTravelDistance != value)
                {
                    _nrOfPicturesPerTravelDistance = value;
                    OnPropertyChanged("NrOfPicturesPerTravelDistance");
                }
            }
        }

        /// <summary>
        /// Defaults to 60e-6, and CheckParametersFocusSpeed rejects it only when it is exactly 0
        /// and focus finding is enabled.
        /// </summary>
        double _travelDistanceFindFocus = 60.0e-6;
        public double TravelDistanceFindFocus
        {
            get
            {
                return _travelDistanceFindFocus;
            }
            set
            {
                if (_travelDistanceFindFocus != value)
                {
                    _travelDistanceFindFocus = value;
                    OnPropertyChanged("TravelDistanceFindFocus");
                }
            }
        }

        /// <summary>
        /// Also written by the FovWidthMax setter, so a direct assignment here is overwritten the
        /// next time FovWidthMax changes.
        /// </summary>
        double _magnification;
        public double Magnification
        {
            get
            {
                return _magnification;
            }
            set
            {
                if (_magnification != value)
                {
                    _magnification = value;
                    OnPropertyChanged("Magnification");
                }
            }
        }

        bool _flipX;
        public bool FlipX
        {
            get
            {
                return _flipX;
            }
            set
            {
                if (_flipX != value)
                {
                    _flipX = value;
                    OnPropertyChanged("FlipX");
                }
            }
        }

        bool _flipY;
        public bool FlipY
        {
            get
            {
                return _flipY;
            }
            set
            {
                if (_flipY != value)
                {
                    _flipY = value;
                    OnPropertyChanged("FlipY");
                }
            }
        }

        /// <summary>
        /// If true, then can trust that the FieldOfViewWidth and the FieldOfViewHeight are accurately set. If false, there exists no pixelsize.
        /// </summary>
        bool _fixedFieldOfView = true;
        /// <summary>
        /// Defaults to true. When false, GetPixelSizes throws before it even checks whether the
        /// field of view was set.
        /// </summary>
        public bool FixedFieldOfView
        {
            get
            {
                return _fixedFieldOfView;
            }
            set
            {
                if (_fixedFieldOfView != value)
                {
                    _fixedFieldOfView = value;
                    OnPropertyChanged("FixedFieldOfView");
                }
            }
        }

        int _pixelClockCurrentInMHz;
        /// <summary>
        /// Stored as given; nothing here compares it with PixelClockMinInMHz or PixelClockMaxInMHz.
        /// </summary>
        public int PixelClockCurrentInMHz
        {
            get
            {
                return _pixelClockCurrentInMHz;
            }
            set
            {
                if (_pixelClockCurrentInMHz != value)
                {
                    _pixelClockCurrentInMHz = value;
                    OnPropertyChanged("PixelClockCurrentInMHz");
                }
            }
        }

        int _pixelClockHighResDefaultInMHz;
        public int PixelClockHighResDefaultInMHz
        {
            get
            {
                return _pixelClockHighResDefaultInMHz;
            }
            set
            {
                if (_pixelClockHighResDefaultInMHz != value)
                {
                    _pixelClockHighResDefaultInMHz = value;
                    OnPropertyChanged("PixelClockHighResDefaultInMHz");
                }
            }
        }

        int _pixelClockLowResDefaultInMHz;
        public int PixelClockLowResDefaultInMHz
        {
            get
            {
                return _pixelClockLowResDefaultInMHz;
            }
            set
            {
                if (_pixelClockLowResDefaultInMHz != value)
                {
                    _pixelClockLowResDefaultInMHz = value;
                    OnPropertyChanged("PixelClockLowResDefaultInMHz");
                }
            }
        }

        int _pixelClockMinInMHz;
        public int PixelClockMinInMHz
        {
            get
            {
                return _pixelClockMinInMHz;
            }
            set
            {
                if (_pixelClockMinInMHz != value)
                {
                    _pixelClockMinInMHz = value;
                    OnPropertyChanged("PixelClockMinInMHz");
                }
            }
        }

        int _pixelClockMaxInMHz;
        public int PixelClockMaxInMHz
        {
            get
            {
                return _pixelClockMaxInMHz;
            }
            set
            {
                if (_pixelClockMaxInMHz != value)
                {
                    _pixelClockMaxInMHz = value;
                    OnPropertyChanged("PixelClockMaxInMHz");
                }
            }
        }

        double _integrationTime;
        /// <summary>
        /// Besides storing the value, the setter may update AchievableFrameRateTooSmall, as traced
        /// below.
        /// </summary>
        public double IntegrationTime
        {
            get
            {
                return _integrationTime;
            }
            set
            {
                if (_integrationTime != value)
                {
                    _integrationTime = value;
                    // Setting 0 skips the rate check entirely, so AchievableFrameRateTooSmall
                    // keeps whatever value it had before.
                    if (_integrationTime != 0)
                    {
                        // True when the reciprocal is below 10. For example, 0.2 gives 5, so true;
                        // 0.05 gives 20, so false; and 0.1 gives exactly 10, so false. A negative
                        // time gives a negative reciprocal and therefore true.
                        AchievableFrameRateTooSmall = (1 / _integrationTime < 10) ? true : false;
                    }
                    OnPropertyChanged("IntegrationTime");
                }
            }
        }

        bool _achievableFrameRateTooSmall;
        /// <summary>
        /// Changed only by derived classes and by the IntegrationTime setter.
        /// </summary>
        public bool AchievableFrameRateTooSmall
        {
            get
            {
                return _achievableFrameRateTooSmall;
            }
            protected set
            {
                if (_achievableFrameRateTooSmall != value)
                {
                    _achievableFrameRateTooSmall = value;
                    OnPropertyChanged("AchievableFrameRateTooSmall");
                }
            }
        }

        int _integrationRegValue;
        public int IntegrationRegValue
        {
            get
            {
                return _integrationRegValue;
            }
            set
            {
                if (_integrationRegValue != value)
                {
                    _integrationRegValue = value;
                    OnPropertyChanged("IntegrationRegValue");
                }
            }
        }

        int _integrationValueMin;
        public int IntegrationValueMin
        {
            get
            {
                return _integrationValueMin;
            }
            set
            {
                if (_integrationValueMin != value)
                {
                    _integrationValueMin = value;
                    OnPropertyChanged("IntegrationValueMin");
                }
            }
        }

        int _integrationValueMax;
        public int IntegrationValueMax
        {
            get
            {
                return _integrationValueMax;
            }
            set
            {
                if (_integrationValueMax != value)
                {
                    _integrationValueMax = value;
                    OnPropertyChanged("IntegrationValueMax");
                }
            }
        }

        ZoomFactorValues _zoomFactorValue;
        public ZoomFactorValues ZoomFactorValue
        {
            get
            {
                return _zoomFactorValue;
            }
            set
            {
                if (_zoomFactorValue != value)
                {
                    _zoomFactorValue = value;
                    OnPropertyChanged("ZoomFactorValue");
                }
            }
        }

        /// <summary>
        /// Defaults to 5, which ZoomfactorStuff.ImageChoiceToIndex2ImageChoiceThing maps to 1. That
        /// lookup accepts only indexes 0 to 5, while this setter takes any integer.
        /// </summary>
        int _imageChoiceIndex = 5;
        public int ImageChoiceIndex
        {
            get
            {
                return _imageChoiceIndex;
            }
            set
            {
                if (_imageChoiceIndex != value)
                {
                    _imageChoiceIndex = value;
                    OnPropertyChanged("ImageChoiceIndex");
                }
            }
        }

        bool _autoBrightnessEnabled;
        public bool AutoBrightnessEnabled
        {
            get
            {
                return _autoBrightnessEnabled;
            }
            set
            {
                if (_autoBrightnessEnabled != value)
                {
                    _autoBrightnessEnabled = value;
                    OnPropertyChanged("AutoBrightnessEnabled");
                }
            }
        }

        double _targetBrightnessValue;
        public double TargetBrightnessValue
        {
            get
            {
                return _targetBrightnessValue;
            }
            set
            {
                if (_targetBrightnessValue != value)
                {
                    _targetBrightnessValue = value;
                    OnPropertyChanged("TargetBrightnessValue");
                }
            }
        }

        double _targetBrightnessMinimum;
        public double TargetBrightnessMinimum
        {
            get
            {
                return _targetBrightnessMinimum;
            }
            set
            {
                if (_targetBrightnessMinimum != value)
                {
                    _targetBrightnessMinimum = value;
                    OnPropertyChanged("TargetBrightnessMinimum");
                }
            }
        }

        double _targetBrightnessMaximum;
        public double TargetBrightnessMaximum
        {
            get
            {
                return _targetBrightnessMaximum;
            }
            set
            {
                if (_targetBrightnessMaximum != value)
                {
                    _targetBrightnessMaximum = value;
                    OnPropertyChanged("TargetBrightnessMaximum");
                }
            }
        }

        /// <summary>
        /// Computed on every read, for example "1280 X 1024" for a 1280 by 1024 image.
        /// </summary>
        public string ROIResolution
        {
            get
            {
                return string.Format("{0} X {1}", ImageResolutionWidth, ImageResolutionHeight);
            }
        }

        double _frameRate;
        public double FrameRate
        {
            get
            {
                return _frameRate;
            }
            protected set
            {
                if (_frameRate != value)
                {
                    _frameRate = value;
                    OnPropertyChanged("FrameRate");
                }
            }
        }

        protected MovingAverageUsingTime movingAverageFrameRate = new MovingAverageUsingTime("Camera ", 2);

        List<ImageFormat> _imageFormats;
        /// <summary>
        /// Compared by reference, so assigning the same list again or changing its contents raises
        /// no notification; only a different list instance does.
        /// </summary>
        public List<ImageFormat> ImageFormats
        {
            get
            {
                return _imageFormats;
            }
            set
            {
                if (_imageFormats != value)
                {
                    _imageFormats = value;
                    OnPropertyChanged("ImageFormats");
                }
            }
        }

        /// <summary>
        /// Assigns the not-set value through the setters, so the FovWidthMax setter also sets
        /// Magnification to 0.0112704. FlipY becomes true while FlipX stays false; the FlipX
        /// assignment changes nothing, because the field already defaults to false.
        /// </summary>
        public VisiosensVersionIndependentBase()
        {
            FovWidthMax = fovDimensionNotSet;
            FovHeightMax = fovDimensionNotSet;
            FlipX = false;
            FlipY = true;
        }

        /// <summary>
        /// Returns false only when both maxima still equal 1, the value of fovDimensionNotSet. If
        /// either one has been changed, the field of view counts as set.
        /// </summary>
        public bool FieldOfViewHasBeenSet()
        {
            if ((1 == FovWidthMax) && (1 == FovHeightMax))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the serial number first and falls back to the software version only when that
        /// attempt throws CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson. Unknown is
        /// returned when both attempts throw it, and the two failures go to different handlers, the
        /// first as an expected exception. Any other exception propagates, for example a
        /// NullReferenceException when serialNumber or softwareVersion is null. Only Housed can
        /// come from the software version, so a Standard or Board camera needs a recognizable
        /// serial number.
        /// </summary>
        protected static enCameraType TryDeduceCameraType(string serialNumber, string softwareVersion)
        {
            // now deduce camera type:
            try
            {
                return SerialNumberToCameraType(serialNumber);
            }
            catch (CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson e)
            {
                Utils.HandleExpectedException(e, false, false);
            }
            // maybe is of the older S# types but with a 2015 or later software:
            try
            {
                return FirmwareToCameraType(softwareVersion);
            }
            catch (CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson e)
            {
                Utils.HandleException(e, false);
            }
            return enCameraType.Unknown;
        }

        /// <summary>
        /// Splits on '-' and reads the second character of the third part. For "X-1-0S7" the third
        /// part is "0S7", whose second character S maps to Standard; H maps to Housed and B to
        /// Board, case-sensitively. Fewer than three parts, a third part shorter than two
        /// characters, or any other letter throws with Warning severity.
        /// </summary>
        static enCameraType SerialNumberToCameraType(string serialNumber)
        {
            string[] strings = serialNumber.Split(new char[] { '-' });
            if (strings != null && strings.Length > 2 && strings[2].Length > 1)
            {
                string third = strings[2];
                string subString = third.Substring(1, 1);
                if (subString == "H")
                    return enCameraType.Housed;
                if (subString == "S")
                    return enCameraType.Standard;
                if (subString == "B")
                    return enCameraType.Board;
            }
            throw new CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson(
                string.Format("Cannot determine camera type from serial number '{0}'", serialNumber), ApplicationErrors.CameraTypeNotRecognized)
            { ErrorSeverity = ErrorSeverity.Warning };
        }

        /// <summary>
        /// Recognizes only the case-sensitive substring "Housed"; every other text throws with
        /// Warning severity, so this fallback never yields Standard or Board.
        /// </summary>
        static enCameraType FirmwareToCameraType(string softwareVersion)
        {
            if (softwareVersion.Contains("Housed"))
            {
                return enCameraType.Housed;
            }
            throw new CannotDetermineCameraTypeFromSerialNumberOrSoftwareVerson(
                string.Format("Cannot determine camera type from software version '{0}'", softwareVersion), ApplicationErrors.CameraTypeNotRecognized)
            { ErrorSeverity = ErrorSeverity.Warning };
        }

        /// <summary>
        /// Returns the size of one sensor pixel in x- and y-direction in meter using configured field of views
        /// </summary>
        public void GetPixelSizes(out double pixelSizeX, out double pixelSizeY)
        {
            // The checks run in this order, so a camera without a fixed field of view reports that
            // condition even if its field of view was never set.
            if (!FixedFieldOfView)
            {
                throw new CameraFieldOfViewException(
                    string.Format("This camera ('{0}') has no fixed field of view", SerialNumber),
                    SigmaInterfaceApplicationErrors.FieldOfViewNotFixed)
                { ErrorSeverity = ErrorSeverity.Warning };
            }
            if (!FieldOfViewHasBeenSet())
            {
                throw new CameraFieldOfViewException(
                    string.Format("The '{0}' camera's field of view has not been set right, so the pixel sizes cannot be calculated", SerialNumber),
                    SigmaInterfaceApplicationErrors.FieldOfViewNotSet)
                { ErrorSeverity = ErrorSeverity.Warning };
            }

            // Copies the protected fields as they are and does no calculation of its own.
            pixelSizeX = this.pixelSizeX;
            pixelSizeY = this.pixelSizeY;

            // Logged in micrometres with one decimal, so a pixel size of 5.5e-6 prints as 5.5
            // [µm].
            if (tsLog.TraceVerbose)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture,
                    "{0}(out pixelSizeX = {1:F1} [µm], out pixelSizeY = {2:F1} [µm])",
                    Utils45.GetNameOfCallingFunction(), 1e6 * pixelSizeX, 1e6 * pixelSizeY));
                Trace.WriteLine(String.Format("ROIResolution = {0}"
                    , this.ROIResolution));
            }
        }

        public void GetResolution(out int width, out int height)
        {
            width = ImageResolutionWidth;
            height = ImageResolutionHeight;
        }

        /// <summary>
        /// Validates only when FindFocusBeforeTakePicture is true; otherwise any values pass. A
        /// zero picture count is reported before a zero travel distance, both as
        /// VEyeCameraException with Warning severity, and negative values are not rejected.
        /// </summary>
        protected void CheckParametersFocusSpeed()
        {
            if (FindFocusBeforeTakePicture == true)
            {
                if (NrOfPicturesPerTravelDistance == 0)
                    throw new VEyeCameraException(
                        "NrOfPicturesPerTravelDistance should be > 0", ApplicationErrors.NrOfPicturesPerTravelDistanceIsZero)
                    { ErrorSeverity = ErrorSeverity.Warning };
                if (TravelDistanceFindFocus == 0)
                    throw new VEyeCameraException(
                        "TravelDistanceFindFocus should be > 0", ApplicationErrors.TravelDistanceIsZero)
                    { ErrorSeverity = ErrorSeverity.Warning };
            }
        }

        // In the camera's registers are stored:
        // the checksum as a hex string, and
        // the camera configuration as a string
        //
        // Settings written by older 32-bit releases may carry a checksum that only matches
        // in 32-bit mode; in 64-bit mode such a mismatch is reported but the settings are taken over.

        protected string[] GetCameraParametersChecked(string s, bool skipChecksumReport)
        {
            // With at least 17 comma-separated fields, the first field is the stored checksum and
            // the rest are returned once the checksum is accepted; for example, a checksum plus 16
            // values yields 16 parameters. With fewer fields nothing is verified and all fields
            // come back unchanged, including whatever sits in the first position. Empty fields are
            // kept, because this Split call does not drop them.
            string[] strings = s.Split(new char[] { ',' });
            if (strings.Length >= 17)
            {
                int next = 0;

                string expectedChecksumValueAsString = strings[next++];

                // Computed over the fields from index 1 onward, that is, everything except the
                // stored checksum.
                Int32 checksumCurrentlyAsInt32 = UtilsChecksum.CalculateChecksumPlatformIndependent(strings, next);

                bool checksumMatches = false;

                // Retrieve checksum by format "X", NumberStyles.HexNumber
                try
                {
                    // The stored text is first read as hexadecimal, so a stored "10" counts as 16
                    // here, and a computed checksum of 10 does not match in this step.
                    Int32 checksumExpectedAsInt32 = Int32.Parse(expectedChecksumValueAsString, NumberStyles.HexNumber);
                    if (checksumCurrentlyAsInt32 == checksumExpectedAsInt32)
                    {
                        checksumMatches = true;
                    }
                    else if (Environment.Is64BitProcess)
                    {
                        // Take over in 64-bit mode any set value that checks out in 32-bit mode.
                        // But description a suggestive possible problem -- we throw a warning dialog
                        if (!skipChecksumReport)
                        {
                            // In a 64-bit process a hexadecimal mismatch is accepted at once and
                            // reported unless skipChecksumReport is set; the decimal reading is
                            // then never tried.
                            Utils.ReportError(new ChecksumCalculatedWithSimple32BitGetHashCode(SerialNumber));
                        }
                        checksumMatches = true;
                    }
                }
                catch (FormatException)
                { }
                catch (OverflowException e)
                {
                    {
                        // More than eight hexadecimal digits overflow Int32, while "FFFFFFFF"
                        // reads as -1. Like a format error, an overflow leaves checksumMatches
                        // false so that the decimal reading follows.
                        Utils.HandleExpectedException(e, false, false);
                    }
                }
                catch (Exception e)
                {
                    // Any other failure goes to the general handler and also falls through to the
                    // decimal attempt.
                    Utils.HandleException(e, false);
                }

                // Retrieve checksum by format "D", NumberStyles.Any
                if (!checksumMatches)
                {
                    // Decimal reading with the default integer style in the current culture. A
                    // stored "-5" fails as hexadecimal but reads here as -5. A text that is not
                    // decimal either, such as "1F" after a hexadecimal mismatch in a 32-bit
                    // process, makes Int32.Parse throw a FormatException out of this method.
                    Int32 checksumExpectedAsInt32 = Int32.Parse(expectedChecksumValueAsString);
                    // Continuing the earlier example, a stored "10" with a computed 10 matches
                    // here in a 32-bit process. On a mismatch, a 64-bit process reports it and
                    // keeps the parameters, while a 32-bit process throws
                    // ReadingFlashUnReliableException carrying the raw string and both checksums.
                    if (checksumCurrentlyAsInt32 != checksumExpectedAsInt32)
                    {
                        if (Environment.Is64BitProcess)
                        {
                            // Take over in 64-bit mode any set value that checks out in 32-bit mode.
                            // But description a suggestive possible problem -- we throw a warning dialog
                            if (!skipChecksumReport)
                            {
                                Utils.ReportError(new ChecksumCalculatedWithSimple32BitGetHashCode(SerialNumber));
                            }
                        }
                        else
                        {
                            throw new ReadingFlashUnReliableException(string.Format(
                                "There is a problem reading the camera's memory. Please power cycle the camera (by unplugging it from the usb and plug it back in again). " +
                                "Then restart the Sigma PC software. " +
                                "Detailed information: " +
                                "Checksum error. " +
                                "We retrieved the configuration as '{0}', " +
                                "checksum = {1:X08} ({1}), expected = {2}",
                                s, checksumCurrentlyAsInt32, expectedChecksumValueAsString));
                        }
                    }
                }

                // copy the strings except the first which contains the checksum - this could be done much more efficiently, but...
                string[] sns;
                // Drops index 0, the checksum, so the result has one element fewer than the split
                // input.
                sns = new string[strings.Length - 1];
                Array.Copy(strings, 1, sns, 0, sns.Length);
                return sns;
            }
            else
                return strings;
        }

        /// <summary>
        /// This procedure corrects the inverted locations of planar fiducials due to flipping of the image.
        /// </summary>
        /// <param name="fiducialLocationXInPixels">The fiducial's x- position</param>
        /// <param name="fiducialLocationYInPixels">The fiducial's y- position</param>
        public void CorrectPixelLocationsFiducialsForFlipping(ref double fiducialLocationXInPixels, ref double fiducialLocationYInPixels)
        {
        }

        /// <summary>
        /// Tells whether the position under the camera has to be negated because of flipping.
        /// Currently no negation is needed in either direction.
        /// </summary>
        public void CorrectPositionUnderCameraForFlipping(out bool negateX, out bool negateY)
        {
            negateX = false;
            negateY = false;
        }

        #region Equals

        // Overrides of base methods
        public bool Equals(VisiosensVersionIndependentBase other)
        {
            // Compares property by property and stops at the first difference. Doubles are
            // compared exactly, so values that differ only by rounding count as unequal.
            // FocalDepth, FoV, FindFocusBeforeTakePicture, the user strings, ZoomFactorValue, the
            // integration limits and register value, and the brightness limits are not compared.
            if (ReferenceEquals(other, null)) return false;
            if (Id != other.Id) return false;
            // Differing serial numbers still count as equal when both are null or empty, so null
            // matches "", but a non-empty value never matches a different one.
            if (SerialNumber != other.SerialNumber && (!string.IsNullOrEmpty(SerialNumber) || !string.IsNullOrEmpty(other.SerialNumber))) return false;
            if (Name != other.Name) return false;
            if (TypeInfo != other.TypeInfo) return false;
            if (SoftwareVersion != other.SoftwareVersion) return false;
            if (CameraName != other.CameraName) return false;
            if (ImageResolutionWidth != other.ImageResolutionWidth) return false;
            if (ImageResolutionHeight != other.ImageResolutionHeight) return false;
            if (FovWidthMax != other.FovWidthMax) return false;
            if (FovHeightMax != other.FovHeightMax) return false;
            if (NrOfPicturesPerTravelDistance != other.NrOfPicturesPerTravelDistance) return false;
            if (TravelDistanceFindFocus != other.TravelDistanceFindFocus) return false;
            if (Magnification != other.Magnification) return false;
            if (FovWidthMax != other.FovWidthMax) return false;
            if (FovHeightMax != other.FovHeightMax) return false;
            if (FlipX != other.FlipX) return false;
            if (FlipY != other.FlipY) return false;
            if (FixedFieldOfView != other.FixedFieldOfView) return false;
            if (PixelClockCurrentInMHz != other.PixelClockCurrentInMHz) return false;
            if (PixelClockHighResDefaultInMHz != other.PixelClockHighResDefaultInMHz) return false;
            if (PixelClockLowResDefaultInMHz != other.PixelClockLowResDefaultInMHz) return false;
            if (PixelClockMinInMHz != other.PixelClockMinInMHz) return false;
            if (PixelClockMaxInMHz != other.PixelClockMaxInMHz) return false;
            if (PixelClockMinInMHz != other.PixelClockMinInMHz) return false;
            if (PixelClockMinInMHz != other.PixelClockMinInMHz) return false;
            if (PixelClockMinInMHz != other.PixelClockMinInMHz) return false;
            if (ImageChoiceIndex != other.ImageChoiceIndex) return false;
            if (AutoBrightnessEnabled != other.AutoBrightnessEnabled) return false;
            if (TargetBrightnessValue != other.TargetBrightnessValue) return false;
            if (IntegrationTime != other.IntegrationTime) return false;
            return true;
        }

        /// <summary>
        /// Accepts any instance of this class or of a derived one, comparing only the properties
        /// checked by the typed Equals. Null returns false because the type test fails.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is VisiosensVersionIndependentBase))
                return false;
            return Equals((VisiosensVersionIndependentBase)other);
        }

        /// <summary>
        /// XORs the hash of Id with the hashes of whichever of SerialNumber, Name, TypeInfo,
        /// SoftwareVersion and CameraName are non-null. Numeric settings do not contribute, so
        /// objects that differ only in them share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int returnValue = Id.GetHashCode();
            if (SerialNumber != null) returnValue ^= SerialNumber.GetHashCode();
            if (Name != null) returnValue ^= Name.GetHashCode();
            if (TypeInfo != null) returnValue ^= TypeInfo.GetHashCode();
            if (SoftwareVersion != null) returnValue ^= SoftwareVersion.GetHashCode();
            if (CameraName != null) returnValue ^= CameraName.GetHashCode();
            return returnValue;
        }
        #endregion

        /// <summary>
        /// Produces semicolon-separated text starting with "Visiosens camera", for example
        /// "Visiosens camera; 3; Cam; ..." for Id 3 and Name "Cam". Null base strings become empty
        /// segments, while each user string is appended after a bare ";" only when it is non-null.
        /// TargetBrightnessValue uses the invariant culture; the other numbers use the current
        /// culture.
        /// </summary>
        public override string ToString()
        {
            StringBuilder returnValue = new StringBuilder();

            returnValue.Append("Visiosens camera");
            returnValue.Append(string.Format("; {0}", Id));
            returnValue.Append("; " + Name);
            returnValue.Append("; " + CameraName);
            returnValue.Append("; " + SerialNumber);
            returnValue.Append("; " + TypeInfo);
            if (UserString1 != null)
            {
                returnValue.Append(";");
                returnValue.Append(UserString1);
            }
            if (UserString2 != null)
            {
                returnValue.Append(";");
                returnValue.Append(UserString2);
            }
            if (UserString3 != null)
            {
                returnValue.Append(";");
                returnValue.Append(UserString3);
            }
            if (UserString4 != null)
            {
                returnValue.Append(";");
                returnValue.Append(UserString4);
            }
            returnValue.AppendFormat("; ImageChoiceIndex = {0}", ImageChoiceIndex.ToString());
            returnValue.AppendFormat("; AutoBrightnessEnabled = {0}", AutoBrightnessEnabled.ToString());
            returnValue.AppendFormat("; TargetBrightnessValue = {0}", TargetBrightnessValue.ToString(CultureInfo.InvariantCulture));
            returnValue.AppendFormat("; IntegrationTime = {0}", IntegrationTime.ToString());
            return returnValue.ToString();
        }

        #region Dispose / IDisposable Implementation

        /// <summary>
        /// Runs the managed cleanup and then tells the garbage collector not to call a finalizer
        /// for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived classes can override this. It frees managed resources only when called with
        /// true, and after such a call _disposed is set, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Do the actual disposing here
            if (!_disposed)
            {
                if (disposing)
                {
                    #region Dispose managed resources

                    // Taken so that the bitmap is not freed while other code holding the same lock
                    // uses it. The field is then nulled so later readers find no bitmap rather
                    // than a disposed one.
                    lock (syncObjectLastBitmap)
                    {
                        if (lastBitmap != null)
                        {
                            lastBitmap.Dispose();
                            lastBitmap = null;
                        }
                    }

                    // Null-checked because this class never creates the handle itself.
                    if (waitBitmapArrived != null)
                    {
                        waitBitmapArrived.Dispose();
                        waitBitmapArrived = null;
                    }

                    _disposed = true;

                    #endregion
                }
            }
        }

#endregion

        bool _disposed;

        /// <summary>
        /// Read by GetPixelSizes as metres per pixel and never assigned in this class.
        /// </summary>
        protected double pixelSizeX;
        protected double pixelSizeY;
        protected IRecordVideo recordVideo;

        protected bool _lastFullImage;

        protected int maxCameraResolutionWidth;

        protected int maxCameraResolutionHeight;

        protected ZoomFactorValues _lastZoomFactorValue = ZoomFactorValues.X1;

        /// <summary>
        /// The type of camera used.
        /// </summary>
        protected enCameraType cameraType;
    }


    #region Auxiliary enums

    // these are auxiliary
    [ErrorCategory(ErrorCategory.Interface)]
    public enum ApplicationErrors
    {
        /// <summary>
        /// Members without an explicit value take the previous value plus one: Unspecified is 0 and
        /// WhiteBalanceHasNotBeenCorrected is 13. As a result, 14 and 16 belong to no member, and
        /// after HousedCameraHasFieldOfViewSet at 17 the following members continue from 18.
        /// </summary>
        Unspecified = 0,
        CannotEncodeCameraParametersException,
        ReadingFlashUnReliableException,
        ConfigurationInvalid1,

        ConfigurationInvalid2,

        DriverVersionProblem1,

        DriverVersionProblem2,

        DriverVersionProblem3,

        DriverVersionProblem4,

        CameraTypeNotRecognized,

        FramesDropWhilePixelClockMin,

        FramesDropWhilePixelClockDecrementIsDisabled,

        CameraInUnpoweredHubAtStartup,
        WhiteBalanceHasNotBeenCorrected,
        DriverVersionProblem5 = 15,
        HousedCameraHasFieldOfViewSet = 17,
        DriverVersionProblem6,
        CameraNotInitialized,
        ProgrammingError,
        CameraPartiallyInitialized,
        ParameterStringTooLarge,
        SkipFactorNotSupported,
        WrongGainInfos,
        ParametersCannotBeRead,
        ParametersCannotBeReadPleaseRestart,
        PowerProblem,
        TravelDistanceIsZero,
        NrOfPicturesPerTravelDistanceIsZero,
        FindFocusParametersNotGood,
        ConversionToBitmapNotSupported,
        ConversionToBitmapAndVideoRecordingNotSupported,
        ImageFormatNotSupported,
        ChecksumCalculatedBySimple32BitOnlyGetHashCode,
        CannotSaveBuild6011OrOlderWhenRunningIn32BitMode,
        // Errors of the vEye driver plug-in (177).
        CalledTooManyTimes,
        CameraConfigSave64Bit,
        CameraFlashReadUnreliable2,
        CameraFlashReadUnreliable3,
        CameraFlashWriteTooLong,
        CameraGainInfoMismatch,
        CameraNoSerialNumber,
        CameraStreamingFailure,
        CameraUnsupportedSkipFactor,
        FindFocusParametersInvalid,
        NotEnoughCameraParameters,
        NotValidCameraParameters,
        NothingFoundAtTargetLocation,
        UnsupportedFormat,
        UnsupportedFormatRecordingVideo,
        UnsupportedVisiosensDriverVersion,
        UnsupportedVisiosensDriverVersion2,
        VisiosensDriversMismatch,
        VisiosensDriversMissing,
        VisiosensDriversUnsupportedVersion,
        VisiosensDriversVersion2Required,
        WhiteBalanceNotSet,
    };

    /// <summary>
    /// Each value equals its factor, so a cast to int gives 1, 2 or 4 directly.
    /// </summary>
    public enum ZoomFactorValues
    {
        X1 = 1,
        X2 = 2,
        X4 = 4,
        // The names the vEye driver plug-in (177) uses for the same factors.
        BinningFactor1 = X1,
        /// <summary>
        /// The aliases share the numbers of X1, X2 and X4, so they compare equal to them, and
        /// converting such a value to text may yield either name.
        /// </summary>
        BinningFactor2 = X2,
        BinningFactor4 = X4
    }

    /// <summary>
    /// Type of Visiosens camera.
    /// </summary>
    public enum enCameraType
    {
        /// <summary>
        /// Unknown is 0, so the cameraType field reads Unknown until it is assigned, and
        /// TryDeduceCameraType returns Unknown when both deductions fail.
        /// </summary>
        Unknown,
        Housed,
        Standard,
        Board,
        Simulated,
    };
    #endregion
}
