/*
 * Maps a fixed set of GenICam parameter ids onto the uEye camera API, both to read a parameter
 * with its value and range and to write a new value. GetParameter copies a template from the
 * static Parameters table and names it. Per id, it then fills the copy from the camera or from
 * cached fields through builders such as CreateIntParameter and CreateFloatParameterFrom.
 * SetParameterValue converts the incoming object and routes each id to a setter that calls the
 * camera through the error handling service. Initialize must run first, and sensor and format data
 * are cached on the first GetParameter call and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using uEye;
using uEye.Defines;
using uEye.Types;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.MainLogger.Services;
using ColorCorrectionMode = WELRORA.NuGet.CameraService.Common.Models.ColorCorrectionMode;

namespace WELRORA.CameraService.uEyeIds.Services
{
    /// <summary>
    /// State lives in instance fields rather than being read back from the camera: the dimension
    /// cache, the requested AOI and the last auto and colour settings persist between calls. Using
    /// one instance for several cameras therefore mixes their values.
    /// </summary>
    internal class UEyeParameterService : IUEyeParameterService
    {
        /// <summary>
        /// Used as the step for integer and gain ranges, and also as the minimum binning factor
        /// reported by GetParameter.
        /// </summary>
        private const long DefaultStepSize = 1;
        /// <summary>
        /// Keyed by the largest width among the supported image formats; when that width is a key,
        /// InitializeCameraDimensions uses the mapped value as _maxImageWidth instead.
        /// </summary>
        private Dictionary<long, long> _maxEffectiveImageWidths;
        /// <summary>
        /// Keyed by the largest format height; a matching entry replaces _maxImageHeight in
        /// InitializeCameraDimensions.
        /// </summary>
        private Dictionary<long, long> _maxEffectiveImageHeights;

        /// <summary>
        /// Category names attached to the templates in Parameters; GetParameter copies them
        /// unchanged into each result.
        /// </summary>
        private const string AcquisitionControl = "AcquisitionControl";
        private const string DeviceControl = "DeviceControl";
        private const string DeviceInformation = "DeviceInformation";
        private const string ImageFormatControl = "ImageFormatControl";
        private const string AnalogControl = "AnalogControl";
        private const string ImageCorrectionControl = "ImageCorrectionControl";

        /// <summary>
        /// Every camera call that returns a Status goes through this service's CheckStatus or
        /// CheckStatusAndReportSuccess; it stays null until Initialize runs.
        /// </summary>
        private IUEyeErrorHandlingService _errorHandlingService;
        private IMainLoggerInterceptor _logger;

        /// <summary>
        /// Filled once by InitializeCameraDimensions. _cameraInfo supplies the serial number and ID
        /// strings; _sensorInfo supplies the sensor name, which also selects the pixel clock
        /// special case.
        /// </summary>
        private CameraInfo _cameraInfo;
        private SensorInfo _sensorInfo;
        /// <summary>
        /// Used only to derive the minimum and maximum width and height below.
        /// </summary>
        private ImageFormatInfo[] _supportedImageFormats;

        /// <summary>
        /// Last auto settings applied through SetParameterValue. GetParameter reports these fields
        /// instead of reading the camera, so they hold the enum default until a set succeeds.
        /// </summary>
        private CameraAutoSetting _currentExposureAuto;
        private CameraAutoSetting _currentGainAuto;
        private CameraAutoSetting _currentBalanceWhiteAuto;

        /// <summary>
        /// Only written by SetParameterValue and read by GetParameter; nothing in this class sends
        /// it to the camera.
        /// </summary>
        private SubSamplingSource _currentSubSamplingSource;
        /// <summary>
        /// Kept together because SetColorCorrection needs both: changing the mode reuses the stored
        /// matrix, and changing the matrix reuses the stored mode.
        /// </summary>
        private ColorCorrectionMode _currentColorCorrectionMode;
        private ColorCorrectionMatrixType _currentColorCorrectionMatrix;

        /// <summary>
        /// Bounds taken from the supported formats, with the maxima passed through the
        /// effective-size maps. They drive the Width, Height, Offset and Sensor ranges.
        /// </summary>
        private long _minImageHeight;
        private long _maxImageHeight;
        private long _minImageWidth;
        private long _maxImageWidth;
        /// <summary>
        /// Set after InitializeCameraDimensions completes, so later GetParameter calls skip the
        /// camera queries. It is never reset, even if a different camera is passed later.
        /// </summary>
        private bool _cameraDimensionsInitialized;

        /// <summary>
        /// Last requested AOI. Each Offset, Width or Height set updates one field and resends all
        /// four, and the field keeps its new value even when SetAOI rejects it. All four start at
        /// zero.
        /// </summary>
        private int _currentX;
        private int _currentY;
        private int _currentWidth;
        private int _currentHeight;

        /// <summary>
        /// Stored per axis so that a binning change on one axis can be ORed with the other axis's
        /// last mode before the combined mode is sent.
        /// </summary>
        private SubsamplingMode _currentHorizontalSubSamplingMode;
        private SubsamplingMode _currentVerticalSubSamplingMode;

        private readonly GenICamParameterId[] _aoiRelatedParameters;

        /// <summary>
        /// Compared with the rounded request in SetAOI; when they are equal, SetAOI returns false
        /// without touching the camera.
        /// </summary>
        private (int, int, int, int)? _currentAOI;

        /// <summary>
        /// These entries are static, so every instance shares them. GetParameter copies an entry on
        /// each call and writes Name, DisplayName, Description and Access into the copy. Only ids listed here are
        /// returned by GetAllParameters or resolved by GetParameter.
        /// </summary>
        private static readonly Dictionary<GenICamParameterId, GenICamParameter> Parameters = new Dictionary<GenICamParameterId, GenICamParameter>
        {
            { GenICamParameterId.AcquisitionFrameRate, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Double, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.BalanceWhiteAuto, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.ColorCorrectionMatrix, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = ImageCorrectionControl, Visibility = GenICamVisibility.Guru } },
            { GenICamParameterId.ColorCorrectionMode, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = ImageCorrectionControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.BinningHorizontal, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Guru } },
            { GenICamParameterId.BinningSource, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.BinningVertical, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Guru } },
            { GenICamParameterId.DeviceFirmwareVersion, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceControl, Visibility = GenICamVisibility.Beginner, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.DeviceScanType, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Double, Category = DeviceControl, Visibility = GenICamVisibility.Guru } },
            { GenICamParameterId.DeviceModelName, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceInformation, Visibility = GenICamVisibility.Guru, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.DeviceUserId, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceInformation, Visibility = GenICamVisibility.Guru, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.DeviceVendorName, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.String, Category = DeviceInformation, Visibility = GenICamVisibility.Guru, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.ExposureAuto, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.ExposureTime, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Double, Category = AcquisitionControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.Gain, new GenICamParameter<double> { GenICamParameterType = GenICamParameterType.Double, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.GainAuto, new GenICamParameter<string> { GenICamParameterType = GenICamParameterType.Enumeration, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.Height, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.OffsetX, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.OffsetY, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner  } },
            { GenICamParameterId.ReverseX, new GenICamParameter<bool> { GenICamParameterType = GenICamParameterType.Boolean, Category = ImageFormatControl, Visibility = GenICamVisibility.Guru } },
            { GenICamParameterId.ReverseY, new GenICamParameter<bool> { GenICamParameterType = GenICamParameterType.Boolean, Category = ImageFormatControl, Visibility = GenICamVisibility.Guru } },
            { GenICamParameterId.SensorHeight, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Guru, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.SensorWidth, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Guru, Access = GenICamAccessType.ReadOnly } },
            { GenICamParameterId.Width, new GenICamParameter<long> { GenICamParameterType = GenICamParameterType.Integer, Category = ImageFormatControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.GainRed, new GenICamParameter<double> {  GenICamParameterType = GenICamParameterType.Double, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.GainGreen, new GenICamParameter<double> {  GenICamParameterType = GenICamParameterType.Double, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } },
            { GenICamParameterId.GainBlue, new GenICamParameter<double> {  GenICamParameterType = GenICamParameterType.Double, Category = AnalogControl, Visibility = GenICamVisibility.Beginner } }
        };

        /// <summary>
        /// Must be called before anything else, because every camera access dereferences
        /// _errorHandlingService and would throw NullReferenceException while it is null.
        /// </summary>
        public void Initialize(IUEyeErrorHandlingService errorHandlingService, IMainLoggerInterceptor logger)
        {
            _errorHandlingService = errorHandlingService;
            _logger = logger;
        }

        /// <summary>
        /// Reads camera, sensor and format info, then takes the min and max width and height over
        /// all formats. Each maximum is swapped for its entry in the effective-size map when the
        /// raw value is a key. An empty format list makes Min throw InvalidOperationException,
        /// which leaves the initialized flag false, so the next GetParameter call tries again.
        /// </summary>
        private void InitializeCameraDimensions(Camera camera)
        {
            _errorHandlingService.CheckStatus<CameraInfo>(camera.Information.GetCameraInfo, out _cameraInfo);
            _errorHandlingService.CheckStatus<SensorInfo>(camera.Information.GetSensorInfo, out _sensorInfo);
            _errorHandlingService.CheckStatus<ImageFormatInfo[]>(camera.Size.ImageFormat.GetList, out _supportedImageFormats);

            _minImageHeight = _supportedImageFormats.Min(f => f.Size.Height);
            _maxImageHeight = _supportedImageFormats.Max(f => f.Size.Height);
            _minImageWidth = _supportedImageFormats.Min(f => f.Size.Width);
            _maxImageWidth = _supportedImageFormats.Max(f => f.Size.Width);
            // Only the maxima are remapped; the minima always come straight from the format list.
            _maxImageWidth = _maxEffectiveImageWidths.ContainsKey(_maxImageWidth) ? _maxEffectiveImageWidths[_maxImageWidth] : _maxImageWidth;
            _maxImageHeight = _maxEffectiveImageHeights.ContainsKey(_maxImageHeight) ? _maxEffectiveImageHeights[_maxImageHeight] : _maxImageHeight;
            _cameraDimensionsInitialized = true;
        }

        /// <summary>
        /// Walks the template ids in dictionary order and keeps each non-null result from
        /// GetParameter, so the output holds at most one entry per table id.
        /// </summary>
        public IEnumerable<GenICamParameter> GetAllParameters(Camera camera)
        {
            List<GenICamParameter> allParams = new List<GenICamParameter>();

            foreach (GenICamParameterId parameter in Parameters.Keys)
            {
                GenICamParameter param = GetParameter(camera, parameter);
                if (param != null)
                { allParams.Add(param); }
            }
            return allParams;
        }

        /// <summary>
        /// Builds a fresh parameter for one id: it caches the dimensions on first use, copies the
        /// static template, names the copy, and fills value and range per id. An id missing from
        /// the table returns null, but only after the dimension cache has been filled from this
        /// camera.
        /// </summary>
        public GenICamParameter GetParameter(Camera camera, GenICamParameterId parameterId)
        {
            if (!_cameraDimensionsInitialized) { InitializeCameraDimensions(camera); }
            if (!Parameters.ContainsKey(parameterId)) { return null; }

            // The copy keeps the static template untouched when Name, DisplayName, Description and
            // Access are written below.
            GenICamParameter parameter = CopyTemplate(Parameters[parameterId]);
            // Templates whose Access is NI are reported as ReadWrite; the entries set to ReadOnly
            // in the table keep that value.
            if (parameter.Access == GenICamAccessType.NI)
            { parameter.Access = GenICamAccessType.ReadWrite; }

            RopEffectMode ropEffectMode = default(RopEffectMode);
            // The ROP effect is read only for the two Reverse ids, which test different bits of
            // the same mode value.
            if (parameterId == GenICamParameterId.ReverseX || parameterId == GenICamParameterId.ReverseY)
            { _errorHandlingService.CheckStatus<RopEffectMode>(camera.RopEffect.Get, out ropEffectMode); }

            parameter.Name = parameterId.ToString();
            // DisplayName and Description both come from the id name split at case changes, so
            // AcquisitionFrameRate becomes Acquisition Frame Rate.
            parameter.DisplayName = SplitCamelCase(parameterId.ToString());
            parameter.Description = parameter.DisplayName;

            switch (parameterId)
            {
                case GenICamParameterId.AcquisitionFrameRate:
                    // Frame rate value and range are passed through unscaled, converted to double.
                    return CreateFloatParameterFrom<double>(parameter, camera.Timing.Framerate.Get, camera.Timing.Framerate.GetFrameRateRange);

                case GenICamParameterId.BalanceWhiteAuto:
                    // Enum parameters report the cached setting as Value plus a fixed list of
                    // allowed strings. Only Off and Continuous are offered here, although
                    // SetAutoWhiteBalance also accepts Once.
                    return CreateEnumParameter(parameter, _currentBalanceWhiteAuto.ToString(), new List<string>() { CameraAutoSetting.Off.ToString(), CameraAutoSetting.Continuous.ToString() });

                case GenICamParameterId.ColorCorrectionMatrix:
                    // Every ColorCorrectionMatrixType name is offered, including Custom, which
                    // SetColorCorrection rejects while the mode is Colorcorrection.
                    return CreateEnumParameter(parameter, _currentColorCorrectionMatrix.ToString(), System.Enum.GetNames(typeof(ColorCorrectionMatrixType)).ToList());

                case GenICamParameterId.ColorCorrectionMode:
                    // Only Off and Colorcorrection are offered, matching the two branches in
                    // SetColorCorrection.
                    return CreateEnumParameter(parameter, _currentColorCorrectionMode.ToString(), new List<string>() { ColorCorrectionMode.Off.ToString(), ColorCorrectionMode.Colorcorrection.ToString() });

                case GenICamParameterId.BinningHorizontal:
                    int factorHorizontal;
                    _errorHandlingService.CheckStatus<int>(camera.Size.Subsampling.GetFactorHorizontal, out factorHorizontal);
                    // The range runs from 1 up to the largest factor the camera supports, in steps
                    // of 1. Values between supported factors, such as 7, map to Disable in
                    // GetSubSamplingModeFromValue.
                    return CreateIntParameter(parameter, factorHorizontal, DefaultStepSize, GetMaxSupportedHorizontalFactor(camera), DefaultStepSize);

                case GenICamParameterId.BinningSource:
                    // ImageSize is the only source offered, while SetParameterValue accepts any
                    // name that parses as SubSamplingSource.
                    return CreateEnumParameter(parameter, _currentSubSamplingSource.ToString(), new List<string>() { SubSamplingSource.ImageSize.ToString() });

                case GenICamParameterId.BinningVertical:
                    int factorVertical;
                    _errorHandlingService.CheckStatus<int>(camera.Size.Subsampling.GetFactorVertical, out factorVertical);
                    return CreateIntParameter(parameter, factorVertical, DefaultStepSize, GetMaxSupportedVerticalFactor(camera), DefaultStepSize);

                case GenICamParameterId.DeviceScanType:
                    // This id reports the pixel clock. The integer clock and its range are
                    // converted to double and multiplied by 1,000,000, so a reading of 118 becomes
                    // 118000000; SetParameterValue divides by the same factor.
                    GenICamParameter param = CreateFloatParameterFrom<int>(parameter, camera.Timing.PixelClock.Get, camera.Timing.PixelClock.GetRange);
                    GenICamParameter<double> paramSpecific = param.GetSpecific<double>();
                    paramSpecific.Value *= 1000000;
                    paramSpecific.Range.Current *= 1000000; paramSpecific.Range.Minimum *= 1000000; paramSpecific.Range.StepSize *= 1000000; paramSpecific.Range.Maximum *= 1000000;
                    // Values lists the discrete choices derived from the already scaled range.
                    paramSpecific.Values = GetPixelClockValues(paramSpecific.Range);
                    return param;

                case GenICamParameterId.DeviceModelName:
                    // The model name comes from the sensor info, the user id from the serial
                    // number, and the vendor name from the camera info ID.
                    return CreateStringParameter(parameter, _sensorInfo.SensorName);

                case GenICamParameterId.DeviceFirmwareVersion:
                    DeviceInformation devInfo;
                    // Device info is read fresh on each call rather than cached. The reported
                    // version is the heartbeat's runtime firmware version turned into a string.
                    camera.Information.GetDeviceInfo(out devInfo);
                    string runtimeFirmwareVersion = devInfo.DeviceInfoHeartbeat.RuntimeFirmwareVersion.ToString();
                    return CreateStringParameter(parameter, runtimeFirmwareVersion);

                case GenICamParameterId.DeviceUserId:
                    return CreateStringParameter(parameter, _cameraInfo.SerialNumber);

                case GenICamParameterId.DeviceVendorName:
                    return CreateStringParameter(parameter, _cameraInfo.ID);

                case GenICamParameterId.ExposureAuto:
                    return CreateEnumParameter(parameter, _currentExposureAuto.ToString(), new List<string> { CameraAutoSetting.Off.ToString(), CameraAutoSetting.Continuous.ToString() });

                case GenICamParameterId.ExposureTime:
                    // Exposure and its whole range are multiplied by 1000 after reading, so a
                    // camera value of 2.5 is reported as 2500. SetParameterValue divides by 1000
                    // before writing, so both directions agree.
                    GenICamParameter gen = CreateFloatParameterFrom<double>(parameter, camera.Timing.Exposure.Get, camera.Timing.Exposure.GetRange);
                    GenICamParameter<double> specific = gen.GetSpecific<double>();
                    specific.Value *= 1000;
                    specific.Range.Current *= 1000; specific.Range.Minimum *= 1000; specific.Range.StepSize *= 1000; specific.Range.Maximum *= 1000;
                    return gen;

                case GenICamParameterId.Height:
                    // The maximum height shrinks by the current vertical offset: with a maximum of
                    // 1024 and _currentY of 100, the range ends at 924.
                    return CreateIntParameter(parameter, _currentHeight, _minImageHeight, _maxImageHeight - _currentY, DefaultStepSize);

                case GenICamParameterId.Width:
                    // The maximum width shrinks by the current horizontal offset: with a maximum
                    // of 1280 and _currentX of 200, the range ends at 1080.
                    return CreateIntParameter(parameter, _currentWidth, _minImageWidth, _maxImageWidth - _currentX, DefaultStepSize);

                case GenICamParameterId.GainAuto:
                    return CreateEnumParameter(parameter, _currentGainAuto.ToString(), new List<string> { CameraAutoSetting.Off.ToString(), CameraAutoSetting.Continuous.ToString() });

                case GenICamParameterId.Gain:
                    // The value is the scaled hardware master gain; the range is fixed at 0 to 100
                    // with step 1 rather than queried from the camera.
                    GenICamParameter<double> gain = parameter.GetSpecific<double>();
                    gain.Value = GetGainValue(camera, GainType.Hardware);
                    gain.Range = new GenICamRange<double> { Current = gain.Value, Minimum = 0, Maximum = 100, StepSize = DefaultStepSize };
                    return gain;

                case GenICamParameterId.SensorWidth:
                    // Sensor size is reported as the effective maximum, with a step of 0; the
                    // table marks both sensor ids ReadOnly.
                    return CreateIntParameter(parameter, _maxImageWidth, 0, _maxImageWidth, 0);

                case GenICamParameterId.SensorHeight:
                    return CreateIntParameter(parameter, _maxImageHeight, 0, _maxImageHeight, 0);

                case GenICamParameterId.OffsetX:
                    // An offset may reach the largest size minus the smallest, for example 1280 -
                    // 32 = 1248, regardless of the current width; SetAOI performs the actual
                    // bounds check.
                    return CreateIntParameter(parameter, _currentX, 0, _maxImageWidth - _minImageWidth, DefaultStepSize);

                case GenICamParameterId.OffsetY:
                    return CreateIntParameter(parameter, _currentY, 0, _maxImageHeight - _minImageHeight, DefaultStepSize);

                case GenICamParameterId.ReverseX:
                    // Any set LeftRight bit in the mode read before the switch means the image is
                    // reversed horizontally.
                    bool reverseX = (ropEffectMode & RopEffectMode.LeftRight) != 0;
                    return CreateBoolParameter(parameter, reverseX);

                case GenICamParameterId.ReverseY:
                    bool reverseY = (ropEffectMode & RopEffectMode.UpDown) != 0;
                    return CreateBoolParameter(parameter, reverseY);

                case GenICamParameterId.GainRed:
                    // The three colour gains follow the Gain case: a scaled hardware channel value
                    // with a fixed 0 to 100 range.
                    GenICamParameter<double> gainR = parameter.GetSpecific<double>();
                    gainR.Value = GetGainValue(camera, GainType.Red);
                    gainR.Range = new GenICamRange<double> { Current = gainR.Value, Minimum = 0, Maximum = 100, StepSize = DefaultStepSize };
                    return gainR;

                case GenICamParameterId.GainGreen:
                    GenICamParameter<double> gainG = parameter.GetSpecific<double>();
                    gainG.Value = GetGainValue(camera, GainType.Green);
                    gainG.Range = new GenICamRange<double> { Current = gainG.Value, Minimum = 0, Maximum = 100, StepSize = DefaultStepSize };
                    return gainG;

                case GenICamParameterId.GainBlue:
                    GenICamParameter<double> gainB = parameter.GetSpecific<double>();
                    gainB.Value = GetGainValue(camera, GainType.Blue);
                    gainB.Range = new GenICamRange<double> { Current = gainB.Value, Minimum = 0, Maximum = 100, StepSize = DefaultStepSize };
                    return gainB;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the discrete pixel clock list in the scaled units. One sensor name gets a fixed
        /// three-value list. Otherwise values run from Minimum in fixed steps of 10,000,000 while
        /// below Maximum, ignoring the range's StepSize. Example: a minimum of 5,000,000 and a
        /// maximum of 30,000,000 give 5, 15, 25 and 30 million.
        /// </summary>
        private List<double> GetPixelClockValues(GenICamRange<double> range)
        {
            if (_sensorInfo.SensorName == "UI388xCP-C")
            { return new List<double>(3) { 118000000, 237000000, 474000000 }; }

            List<double> pixelClockValues = new List<double>();
            // If Minimum already equals or exceeds Maximum, the loop adds nothing and the list
            // ends up holding only Maximum.
            for (var i = range.Minimum; i < range.Maximum; i += 10000000)
            { pixelClockValues.Add(i); }
            // The strict bound in the loop keeps Maximum out of the list, so this line always
            // appends it.
            if (!pixelClockValues.Contains(range.Maximum)) { pixelClockValues.Add(range.Maximum); }
            return pixelClockValues;
        }

        /// <summary>
        /// Tests the supported mask from the largest factor down and returns the first flag fully
        /// present. A camera supporting 2X and 4X horizontally yields 4; with no horizontal flag
        /// the result is 1.
        /// </summary>
        private int GetMaxSupportedHorizontalFactor(Camera camera)
        {
            SubsamplingMode supportedSubsampling;
            _errorHandlingService.CheckStatus(camera.Size.Subsampling.GetSupported, out supportedSubsampling);
            if ((supportedSubsampling & SubsamplingMode.Horizontal16X) == SubsamplingMode.Horizontal16X) { return 16; };
            if ((supportedSubsampling & SubsamplingMode.Horizontal8X) == SubsamplingMode.Horizontal8X) { return 8; };
            if ((supportedSubsampling & SubsamplingMode.Horizontal6X) == SubsamplingMode.Horizontal6X) { return 6; };
            if ((supportedSubsampling & SubsamplingMode.Horizontal5X) == SubsamplingMode.Horizontal5X) { return 5; };
            if ((supportedSubsampling & SubsamplingMode.Horizontal4X) == SubsamplingMode.Horizontal4X) { return 4; };
            if ((supportedSubsampling & SubsamplingMode.Horizontal3X) == SubsamplingMode.Horizontal3X) { return 3; };
            if ((supportedSubsampling & SubsamplingMode.Horizontal2X) == SubsamplingMode.Horizontal2X) { return 2; };
            return 1;
        }

        /// <summary>
        /// Translates a numeric factor into the flag for one axis. Only 2, 3, 4, 5, 6, 8 and 16
        /// have flags; every other value, including 1, gives Disable.
        /// </summary>
        private SubsamplingMode GetSubSamplingModeFromValue(int value, bool isHorizontal)
        {
            if (isHorizontal)
            {
                if (value == 2) { return SubsamplingMode.Horizontal2X; }
                if (value == 3) { return SubsamplingMode.Horizontal3X; }
                if (value == 4) { return SubsamplingMode.Horizontal4X; }
                if (value == 5) { return SubsamplingMode.Horizontal5X; }
                if (value == 6) { return SubsamplingMode.Horizontal6X; }
                if (value == 8) { return SubsamplingMode.Horizontal8X; }
                if (value == 16) { return SubsamplingMode.Horizontal16X; }
            }
            else
            {
                if (value == 2) { return SubsamplingMode.Vertical2X; }
                if (value == 3) { return SubsamplingMode.Vertical3X; }
                if (value == 4) { return SubsamplingMode.Vertical4X; }
                if (value == 5) { return SubsamplingMode.Vertical5X; }
                if (value == 6) { return SubsamplingMode.Vertical6X; }
                if (value == 8) { return SubsamplingMode.Vertical8X; }
                if (value == 16) { return SubsamplingMode.Vertical16X; }
            }
            return SubsamplingMode.Disable;
        }

        /// <summary>
        /// Same descending search as GetMaxSupportedHorizontalFactor, applied to the vertical
        /// flags.
        /// </summary>
        private int GetMaxSupportedVerticalFactor(Camera camera)
        {
            SubsamplingMode supportedSubsampling;
            _errorHandlingService.CheckStatus(camera.Size.Subsampling.GetSupported, out supportedSubsampling);
            if ((supportedSubsampling & SubsamplingMode.Vertical16X) == SubsamplingMode.Vertical16X) { return 16; };
            if ((supportedSubsampling & SubsamplingMode.Vertical8X) == SubsamplingMode.Vertical8X) { return 8; };
            if ((supportedSubsampling & SubsamplingMode.Vertical6X) == SubsamplingMode.Vertical6X) { return 6; };
            if ((supportedSubsampling & SubsamplingMode.Vertical5X) == SubsamplingMode.Vertical5X) { return 5; };
            if ((supportedSubsampling & SubsamplingMode.Vertical4X) == SubsamplingMode.Vertical4X) { return 4; };
            if ((supportedSubsampling & SubsamplingMode.Vertical3X) == SubsamplingMode.Vertical3X) { return 3; };
            if ((supportedSubsampling & SubsamplingMode.Vertical2X) == SubsamplingMode.Vertical2X) { return 2; };
            return 1;
        }

        /// <summary>
        /// Reads one of the four scaled hardware gains as an int; an unlisted GainType returns 0
        /// without touching the camera.
        /// </summary>
        private int GetGainValue(Camera camera, GainType gainType)
        {
            switch (gainType)
            {
                case GainType.Hardware:
                    int masterGain;
                    _errorHandlingService.CheckStatus<int>(camera.Gain.Hardware.Scaled.GetMaster, out masterGain);
                    return masterGain;

                case GainType.Red:
                    int redGain;
                    _errorHandlingService.CheckStatus<int>(camera.Gain.Hardware.Scaled.GetRed, out redGain);
                    return redGain;

                case GainType.Green:
                    int greenGain;
                    _errorHandlingService.CheckStatus<int>(camera.Gain.Hardware.Scaled.GetGreen, out greenGain);
                    return greenGain;

                case GainType.Blue:
                    int blueGain;
                    _errorHandlingService.CheckStatus<int>(camera.Gain.Hardware.Scaled.GetBlue, out blueGain);
                    return blueGain;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts value per id and applies it. False means a local check rejected the request or
        /// the id has no case. True means the value was handed to the camera, with failing statuses
        /// left to the error handling service. Enum.Parse and Convert throw on values of the wrong
        /// form.
        /// </summary>
        public bool SetParameterValue(Camera camera, GenICamParameterId parameterId, object value)
        {
            switch (parameterId)
            {
                case GenICamParameterId.AcquisitionFrameRate:
                    return SetFrameRateParameter(camera.Timing.Framerate.Set, value);

                case GenICamParameterId.BalanceWhiteAuto:
                    return SetAutoWhiteBalance(camera, value);

                case GenICamParameterId.ColorCorrectionMatrix:
                    // Enum.Parse throws ArgumentException for a name not in
                    // ColorCorrectionMatrixType; the stored mode is passed along unchanged.
                    return SetColorCorrection(camera, _currentColorCorrectionMode, (ColorCorrectionMatrixType)Enum.Parse(typeof(ColorCorrectionMatrixType), value.ToString()));

                case GenICamParameterId.ColorCorrectionMode:
                    return SetColorCorrection(camera, (ColorCorrectionMode)Enum.Parse(typeof(ColorCorrectionMode), value.ToString()), _currentColorCorrectionMatrix);

                case GenICamParameterId.BinningSource:
                    SubSamplingSource result;
                    // Only the cached field changes; GetParameter reports it later.
                    if (Enum.TryParse<SubSamplingSource>(value.ToString(), out result))
                    {
                        _currentSubSamplingSource = result;
                        return true;
                    }
                    return false;

                case GenICamParameterId.BinningHorizontal:
                case GenICamParameterId.BinningVertical:
                    // The new factor replaces the stored mode for its axis and is ORed with the
                    // other axis's stored mode. Setting vertical 2 after horizontal 4 therefore
                    // sends Horizontal4X | Vertical2X.
                    if (parameterId == GenICamParameterId.BinningHorizontal)
                    { _currentHorizontalSubSamplingMode = GetSubSamplingModeFromValue(Convert.ToInt32(value), true); }
                    else
                    { _currentVerticalSubSamplingMode = GetSubSamplingModeFromValue(Convert.ToInt32(value), false); }
                    SubsamplingMode bothSubSamplingMode = _currentHorizontalSubSamplingMode | _currentVerticalSubSamplingMode;
                    _errorHandlingService.CheckStatus(camera.Size.Subsampling.Set, bothSubSamplingMode);
                    // Image buffers are freed and reallocated after the subsampling change, and
                    // the case returns true whatever status the camera reported.
                    AllocateMemory(camera);
                    return true;

                case GenICamParameterId.DeviceScanType:
                    int pxCFrom, PxCRange, PxCStep;
                    camera.Timing.PixelClock.GetRange(out pxCFrom, out PxCRange, out PxCStep);
                    // Integer division by 1,000,000 reverses the scaling in GetParameter, so
                    // 118500000 is sent as 118.
                    return SetIntParameter(camera.Timing.PixelClock.Set, (int)(Convert.ToInt64(value) / 1000000));

                case GenICamParameterId.ExposureAuto:
                    // Exposure auto is switched only through the software shutter auto feature,
                    // and the call returns false without it. Any string other than Off or
                    // Continuous is also rejected.
                    if (!camera.AutoFeatures.Software.Shutter.Supported) { return false; }
                    if (value.ToString().Equals(CameraAutoSetting.Off.ToString()))
                    {
                        _errorHandlingService.CheckStatus(camera.AutoFeatures.Software.Shutter.SetEnable, false);
                        _currentExposureAuto = CameraAutoSetting.Off;
                        return true;
                    }
                    else if (value.ToString().Equals(CameraAutoSetting.Continuous.ToString()))
                    {
                        _errorHandlingService.CheckStatus(camera.AutoFeatures.Software.Shutter.SetEnable, true);
                        _currentExposureAuto = CameraAutoSetting.Continuous;
                        return true;
                    }
                    return false;

                case GenICamParameterId.ExposureTime:
                    // Dividing by 1000 undoes the read scaling, so 2500 reaches the camera setter
                    // as 2.5.
                    double exposureMiliSecond = Convert.ToDouble(value) / 1000;
                    return SetDoubleParameter(camera.Timing.Exposure.Set, exposureMiliSecond);

                case GenICamParameterId.OffsetX:
                    {
                        // The stored offset changes before SetAOI validates it, so a rejected
                        // value still becomes part of the AOI that later Width or Height sets will
                        // send.
                        _currentX = Convert.ToInt32(value);
                        return SetAOI(camera, _currentX, _currentY, _currentWidth, _currentHeight);
                    }

                case GenICamParameterId.OffsetY:
                    {
                        _currentY = Convert.ToInt32(value);
                        return SetAOI(camera, _currentX, _currentY, _currentWidth, _currentHeight);
                    }

                case GenICamParameterId.Height:
                    {
                        // With _currentWidth still at its initial zero, a height-only request
                        // sends a zero width to SetAOI, which the minimum-size check then decides
                        // on.
                        _currentHeight = Convert.ToInt32(value);
                        return SetAOI(camera, _currentX, _currentY, _currentWidth, _currentHeight);
                    }

                case GenICamParameterId.Width:
                    {
                        _currentWidth = Convert.ToInt32(value);
                        return SetAOI(camera, _currentX, _currentY, _currentWidth, _currentHeight);
                    }

                case GenICamParameterId.GainAuto:
                    return SetAutoGain(camera, value);

                case GenICamParameterId.Gain:
                    // Gain values go through Convert.ToInt32, which rounds a double to the nearest
                    // even integer at .5, so 2.5 becomes 2.
                    return SetIntParameter(camera.Gain.Hardware.Scaled.SetMaster, value);

                case GenICamParameterId.ReverseX:
                    // Passes the LeftRight effect together with the requested bool to the camera,
                    // and always returns true.
                    _errorHandlingService.CheckStatus(camera.RopEffect.Set, RopEffectMode.LeftRight, Convert.ToBoolean(value));
                    return true;

                case GenICamParameterId.ReverseY:
                    // Same as ReverseX, but for the UpDown effect.
                    _errorHandlingService.CheckStatus(camera.RopEffect.Set, RopEffectMode.UpDown, Convert.ToBoolean(value));
                    return true;

                case GenICamParameterId.GainRed:
                    return SetIntParameter(camera.Gain.Hardware.Scaled.SetRed, value);

                case GenICamParameterId.GainGreen:
                    return SetIntParameter(camera.Gain.Hardware.Scaled.SetGreen, value);

                case GenICamParameterId.GainBlue:
                    return SetIntParameter(camera.Gain.Hardware.Scaled.SetBlue, value);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns false when the camera reports Disable as its supported correction mode.
        /// Otherwise it stores the matrix and picks a uEye mode from the matrix when correction is
        /// on, or Disable when it is off. It then sends that mode and stores the requested mode.
        /// Example: Colorcorrection with Adobe sends HQ, and Off with any matrix sends Disable.
        /// </summary>
        private bool SetColorCorrection(Camera camera, ColorCorrectionMode mode, ColorCorrectionMatrixType matrixType)
        {
            uEye.Defines.ColorCorrectionMode supportedCorrectionMode;
            _errorHandlingService.CheckStatus(camera.Color.Correction.GetSupported, out supportedCorrectionMode);
            if (supportedCorrectionMode == uEye.Defines.ColorCorrectionMode.Disable) { return false; }
            _currentColorCorrectionMatrix = matrixType;
            uEye.Defines.ColorCorrectionMode pickedMode = uEye.Defines.ColorCorrectionMode.Disable;
            if (mode == ColorCorrectionMode.Colorcorrection)
            {
                switch (_currentColorCorrectionMatrix)
                {
                    case ColorCorrectionMatrixType.sRGB:
                        pickedMode = uEye.Defines.ColorCorrectionMode.Enable;
                        break;
                    case ColorCorrectionMatrixType.CIERGB:
                        pickedMode = uEye.Defines.ColorCorrectionMode.BG40Enhanced;
                        break;
                    case ColorCorrectionMatrixType.Adobe:
                        pickedMode = uEye.Defines.ColorCorrectionMode.HQ;
                        break;
                    case ColorCorrectionMatrixType.Custom:
                        // Returns before Set is called, so the camera keeps its previous
                        // correction and _currentColorCorrectionMode is unchanged, although the
                        // Custom matrix has already been stored.
                        return false;
                }
            }
            _errorHandlingService.CheckStatus(camera.Color.Correction.Set, pickedMode);
            _currentColorCorrectionMode = mode;
            return true;
        }
 
        /// <summary>
        /// Prefers the sensor's own auto gain when supported and falls back to the software one; if
        /// neither is supported it returns false. Only Off and Continuous are accepted, and
        /// _currentGainAuto changes only on success.
        /// </summary>
        private bool SetAutoGain(Camera camera, object value)
        {
            bool sensorGainAuto = camera.AutoFeatures.Sensor.Gain.Supported;
            bool softwareGainAuto = camera.AutoFeatures.Software.Gain.Supported;
            // The setter is picked before the support check, but it is invoked only after that
            // check passes.
            Func<bool, Status> setter = sensorGainAuto ? camera.AutoFeatures.Sensor.Gain.SetEnable : camera.AutoFeatures.Software.Gain.SetEnable;
            if (!sensorGainAuto && !softwareGainAuto) { return false; };

            // The comparison is exact and case-sensitive against the enum names, so off or OFF are
            // rejected.
            if (value.ToString().Equals(CameraAutoSetting.Off.ToString()))
            {
                _errorHandlingService.CheckStatus(setter, false);
                _currentGainAuto = CameraAutoSetting.Off;
                return true;
            }
            else if (value.ToString().Equals(CameraAutoSetting.Continuous.ToString()))
            {
                _errorHandlingService.CheckStatus(setter, true);
                _currentGainAuto = CameraAutoSetting.Continuous;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the AOI limits, rounds width and height up to the camera's increments, checks the
        /// bounds, and sends the AOI when it differs from the stored one. It returns false for
        /// out-of-range or unchanged requests and true once the set has been sent.
        /// </summary>
        public bool SetAOI(Camera camera, int x, int y, int w, int h)
        {
            int minW, minH, maxW, maxH, incX, incY;
            _errorHandlingService.CheckStatus<int, int, int, int, int, int>(camera.Size.AOI.GetSizeRange, out minW, out minH, out maxW, out maxH, out incX, out incY);

            // Height and width are required to be mulitple of incY and incX accordingly - find out remainders to get valid, larger w and h.
            int remainderW;
            // Example: w = 1001 with incX = 4 leaves remainder 1, so w becomes 1004. An increment
            // of zero makes DivRem throw DivideByZeroException. Negative sizes give a non-positive
            // remainder, skip rounding and reach the minimum check unchanged.
            Math.DivRem(w, incX, out remainderW);
            int remainderH;
            Math.DivRem(h, incY, out remainderH);
            if (remainderW > 0) { w += incX - remainderW; }
            if (remainderH > 0) { h += incY - remainderH; }

            // If requested max size and offsets are outside of frame, return.
            if (w < minW || h < minH || x < 0 || y < 0 || x + w > maxW || y + h > maxH) { return false; }

            // If none of values have changed, return
            (int, int, int, int) aoi = (x, y, w, h);
            // The comparison uses the rounded sizes, so a request for 1001 when 1004 is stored
            // counts as unchanged.
            if (_currentAOI == aoi) { return false; }

            // The camera receives the rounded width and height, while _currentWidth and
            // _currentHeight keep the caller's unrounded values.
            _errorHandlingService.CheckStatusAndReportSuccess(camera.Size.AOI.Set, x, y, w, h);
            return true;
        }

        /// <summary>
        /// Uses the same sensor-first choice as SetAutoGain, plus a Once mode available only with
        /// software white balance, which selects the Grayworld type and triggers a single run. Once
        /// does not change _currentBalanceWhiteAuto, so GetParameter keeps reporting the previous
        /// Off or Continuous.
        /// </summary>
        private bool SetAutoWhiteBalance(Camera camera, object value)
        {
            bool sensorWhiteBalance = camera.AutoFeatures.Sensor.Whitebalance.Supported;
            bool softwareWhiteBalance = camera.AutoFeatures.Software.WhiteBalance.Supported;
            Func<bool, Status> setter = sensorWhiteBalance ? camera.AutoFeatures.Sensor.Whitebalance.SetEnable : camera.AutoFeatures.Software.WhiteBalance.SetEnable;
            if (!sensorWhiteBalance && !softwareWhiteBalance) { return false; };

            if (value.ToString().Equals(CameraAutoSetting.Off.ToString()))
            {
                _errorHandlingService.CheckStatus(setter, false);
                _currentBalanceWhiteAuto = CameraAutoSetting.Off;
                return true;
            }
            else if (value.ToString().Equals(CameraAutoSetting.Continuous.ToString()))
            {
                _errorHandlingService.CheckStatus(setter, true);
                _currentBalanceWhiteAuto = CameraAutoSetting.Continuous;
                return true;
            }
            else if (value.ToString().Equals(CameraAutoSetting.Once.ToString()) && softwareWhiteBalance)
            {
                _errorHandlingService.CheckStatus(camera.AutoFeatures.Software.WhiteBalance.SetType, Whitebalance.Type.Grayworld);
                _errorHandlingService.CheckStatus(camera.AutoFeatures.Software.WhiteBalance.SetEnable, ActivateMode.Once);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only a boxed double above zero: an int such as 30 fails the type test and
        /// returns false, as do 0 and negative values.
        /// </summary>
        private bool SetFrameRateParameter(Func<double, Status> setter, object value)
        {
            if (!(value is double) || (double)value <= 0) { return false; }
            _errorHandlingService.CheckStatusAndReportSuccess(setter, Convert.ToDouble(value));
            return true;
        }

        /// <summary>
        /// Returns true whenever conversion succeeds; Convert throws on unconvertible input, and
        /// camera status handling belongs to the error service.
        /// </summary>
        private bool SetDoubleParameter(Func<double, Status> setter, object value)
        {
            _errorHandlingService.CheckStatus(setter, Convert.ToDouble(value));
            return true;
        }

        /// <summary>
        /// Same contract as SetDoubleParameter, with the value converted through Convert.ToInt32.
        /// </summary>
        private bool SetIntParameter(Func<int, Status> setter, object value)
        {
            _errorHandlingService.CheckStatus(setter, Convert.ToInt32(value));
            return true;
        }

        /// <summary>
        /// Queries the camera's buffer id list and, when one is returned, frees those buffers and
        /// allocates new ones; a null list skips both steps.
        /// </summary>
        private void AllocateMemory(Camera camera)
        {
            int[] memoryList;
            _errorHandlingService.CheckStatus<int[]>(camera.Memory.GetList, out memoryList);
            if (memoryList != null)
            {
                _errorHandlingService.CheckStatus<int[]>(camera.Memory.Free, memoryList);
                _errorHandlingService.CheckStatus(camera.Memory.Allocate);
            }
        }

        /// <summary>
        /// Integer parameters carry Value plus a Range whose Current mirrors Value; an inc of 0 is
        /// used for the read-only sensor sizes.
        /// </summary>
        private GenICamParameter CreateIntParameter(GenICamParameter parameter, long value, long min, long max, long inc)
        {
            GenICamParameter<long> parameterConverted = parameter.GetSpecific<long>();
            parameterConverted.Value = value;
            parameterConverted.Range = new GenICamRange<long> { Current = value, Maximum = max, Minimum = min, StepSize = inc };
            return parameterConverted;
        }

        private GenICamParameter CreateBoolParameter(GenICamParameter parameter, bool value)
        {
            GenICamParameter<bool> parameterConverted = parameter.GetSpecific<bool>();
            parameterConverted.Value = value;
            return parameterConverted;
        }

        private GenICamParameter CreateStringParameter(GenICamParameter parameter, string value)
        {
            GenICamParameter<string> parameterConverted = parameter.GetSpecific<string>();
            parameterConverted.Value = value;
            return parameterConverted;
        }

        /// <summary>
        /// Values holds the allowed strings, and nothing here checks that value is one of them.
        /// </summary>
        private GenICamParameter CreateEnumParameter(GenICamParameter parameter, string value, List<string> possibleValues)
        {
            GenICamParameter<string> parameterConverted = parameter.GetSpecific<string>();
            parameterConverted.Value = value;
            parameterConverted.Values = possibleValues;
            return parameterConverted;
        }

        /// <summary>
        /// Adapts uEye getters with out parameters: it reads the current value and the minimum,
        /// maximum and step in type T, then converts each to double. T is double for frame rate and
        /// exposure, and int for the pixel clock.
        /// </summary>
        private GenICamParameter CreateFloatParameterFrom<T>(GenICamParameter parameter, OutFunc<T> getValueFunc, OutFunc3<T> getRangeFunc)
        {
            GenICamParameter<double> parameterConverted = parameter.GetSpecific<double>();
            T currentValue; T min; T max; T inc;
            getValueFunc(out currentValue);
            getRangeFunc(out min, out max, out inc);
            parameterConverted.Value = Convert.ToDouble(currentValue);
            parameterConverted.Range = new GenICamRange<double> { Current = Convert.ToDouble(currentValue), Maximum = Convert.ToDouble(max), Minimum = Convert.ToDouble(min), StepSize = Convert.ToDouble(inc) };
            return parameterConverted;
        }

        /// <summary>
        /// Shallow copy through object.MemberwiseClone, invoked by reflection because that method
        /// is protected. Reference-typed members are shared with the template, so a member must be
        /// replaced rather than mutated in place to keep the template unchanged.
        /// </summary>
        private static GenICamParameter CopyTemplate(GenICamParameter template)
        {
            MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);
            return (GenICamParameter)memberwiseClone.Invoke(template, null);
        }

        /// <summary>
        /// Splits before a capital that follows a non-capital and before a capital followed by a
        /// lowercase letter, never at the start, then joins the pieces with spaces. DeviceUserId
        /// gives Device User Id.
        /// </summary>
        private string SplitCamelCase(string camelCasedString)
        {
            string[] splitString = Regex.Split(camelCasedString, @"(?<!(^|[A-Z]))(?=[A-Z])|(?<!^)(?=[A-Z][a-z])");
            return string.Join(" ", splitString);
        }

        /// <summary>
        /// Delegate shapes matching uEye getters with one or three out parameters, so methods such
        /// as Framerate.Get and GetFrameRateRange bind to CreateFloatParameterFrom.
        /// </summary>
        private delegate Status OutFunc<T>(out T output);

        private delegate Status OutFunc3<T>(out T output1, out T output2, out T output3);
    }
}
