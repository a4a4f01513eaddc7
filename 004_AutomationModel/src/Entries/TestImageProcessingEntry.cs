/*
 * Runs a test step that uses a camera image to find a target and then tests at the found spot.
 * ExecImageDetect moves the camera over the nominal point, takes a picture and runs the analysis
 * on it. It then stores the pixel offsets, converted to distances, and the image angle in the
 * TestImageProcessingPosition record that Parent keeps under this entry's index. ExecuteAsync
 * later reads that record and lets CalculateTestPosition turn it into a stage position, converting
 * the angle with HalconAngleToSigmaAngle. The sensor data and ProgrammedToolToCameraOffset are
 * cached on the entry, filled in lazily and cleared whenever StagePosition changes. Setters raise
 * change notifications for the computed properties that depend on them.
 */
#pragma warning disable 1591

namespace AutomationModel.Entries
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using AutomationModel.Helpers;
    using AutomationModel.Services;
    using AutomationModel.ViewModels;
    using AutomationModel.Views;
    using WELRORA.AutoFocus.Models;
    using WELRORA.BridgeInterfaces;
    using WELRORA.CameraService.BackwardsCompatibility;
    using WELRORA.CondorSigma;
    using WELRORA.ImageProcessing.Models;
    using WELRORA.ImageProcessing.ServiceUI;
    using WELRORA.MoveApi;
    using WELRORA.NuGet.CameraService.Common.ServiceUI;
    using WELRORA.SharedClasses;
    using WELRORA.SigmaInterfaces;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Properties marked XmlIgnore are computed or runtime-only and stay out of XML output; the
    /// plain public read/write properties (ToolColorRGBA, TeachImage, the offsets, the teach-image
    /// values) carry the persisted state.
    /// </summary>
    [Serializable]
    public class TestImageProcessingEntry : TestAtPositionEntry, IContainsImagingProcessData, INotifyPropertyChanged, IImageProsessingTestOffsets, IContainTestQuadrant
    {
        /// <summary>
        /// Degrees added or removed in every conversion between image angles and stage angles, and
        /// in CalculateToolToObjectVector.
        /// </summary>
        private const double pullHookCompensationAngle = 90;
        /// <summary>
        /// Tool-side position saved by MoveToStagePosition just before it switches to a camera
        /// stage position, so the switch back can return there; it is private and XML serialization
        /// skips it, so it lives only for the current session.
        /// </summary>
        private Position rememberToolPosition;

        /// <summary>
        /// StartPoint stores copies into this one instance rather than keeping the caller's
        /// Position, so outside changes to the passed object never alter the entry.
        /// </summary>
        private Position _startPoint = new Position();
        private double _wireLength;
        private int _waitForExposure;
        private string _additionalInfoText = "";
        private FocusFindingModel _focusFindingModel;
        private StagePosition _stagePosition;
        private ENWireRecognitionResult _wireRecognitionResult;
        private double _zHeightFromTestPoint;
        private byte[] _imageProcessingProgram;
        private bool _autoFocus;
        private BasePELVILIAVector _programmedToolToCameraOffset;
        private string _sensorSerialNr;
        private double _ForceRange;
        /// <summary>
        /// Until something else is assigned, SensorType resolves to the IShearSensor interface
        /// type.
        /// </summary>
        private string _sensorTypeString = typeof(IShearSensor).AssemblyQualifiedName;
        private bool _enableManualCorrection = true;
        private ENTestQuadrant _testQuadrant;
        private bool _ignoreRotation;
        /// <summary>
        /// NaN means no angle has been taught; IsAnalyzed and ExecImageDetect treat that as not
        /// analysed unless IgnoreRotation is set.
        /// </summary>
        private double _teachedAngle = double.NaN;
        private double _offsetX;
        private double _offsetY;
        private double _offsetAngle;
        /// <summary>
        /// With the default of 1.0, the pixel views of OffsetX and OffsetY equal the distances
        /// themselves.
        /// </summary>
        private double _pixelSize = 1.0;

        public TestImageProcessingEntry()
        {
            // Every constructor chains to this one, so each instance starts with command type 24.
            this.CommandType = 24;
        }

        public TestImageProcessingEntry(bool useLatestSettings)
            : this()
        {
            if (useLatestSettings)
            {
                // Fills this entry from the stored latest settings; when the flag is false, the
                // defaults from the field initializers remain.
                LatestSettingsForTestImageProcessing.Restore(this);
            }
        }

        public TestImageProcessingEntry(TestImageProcessingEntry original)
            : this()
        {
            this.CommandType = 24;
            // Copies the settings one by one; byte arrays such as ExposureParameters,
            // ImageProcessingProgram and TeachImage are copied as references, so the two entries
            // share the same array.
            this.IsRelativeMove = original.IsRelativeMove;
            // The original's StartPoint is handed in through MovePosition.
            this.MovePosition = original.StartPoint;
            this.EndPoint = original.EndPoint;
            this.DistanceFromStartPointAsPercentage = original.DistanceFromStartPointAsPercentage;
            this.DistanceFrom = original.DistanceFrom;
            this.ZHeightFromTestPoint = original.ZHeightFromTestPoint;
            this.SafeZheight = original.SafeZheight;
            this.UseZHeightCorrection = original.UseZHeightCorrection;
            this.RelativZHeightCorrection = original.RelativZHeightCorrection;
            // StagePosition must be assigned before SensorSerialNr, ForceRange and
            // ProgrammedToolToCameraOffset, because its setter clears those three; assigning it
            // later would wipe the copied values.
            this.StagePosition = original.StagePosition;
            this.ExposureParameters = original.ExposureParameters;
            this.WireRecognitionResult = original.WireRecognitionResult;
            this.WireLength = original.WireLength;
            this.ImageProcessingProgram = original.ImageProcessingProgram;
            this.AutoFocus = original.AutoFocus;
            this.WireDetectMode = original.WireDetectMode;
            this.TestQuadrant = original.TestQuadrant;
            this.ClockWise = original.ClockWise;
            this.SensorSerialNr = original.SensorSerialNr;
            this.SensorType = original.SensorType;
            this.ForceRange = original.ForceRange;
            this.ProgrammedToolToCameraOffset = original.ProgrammedToolToCameraOffset;
            this.EnableManualCorrection = original.EnableManualCorrection;
            this.IgnoreRotation = original.IgnoreRotation;
            this.TeachedAngle = original.TeachedAngle;
            this.WaitForExposure = original.WaitForExposure;
            this.AdditionalInfoText = original.AdditionalInfoText;
            this.OffsetX = original.OffsetX;
            this.OffsetY = original.OffsetY;
            this.OffsetAngle = original.OffsetAngle;
            // This goes through the brush, so the copy gets a new RGBA array; an original with no
            // valid RGBA array yields an explicit orange array in the copy.
            this.ToolColor = original.ToolColor;
            this.ToolThickness = original.ToolThickness;
            this.TeachImage = original.TeachImage;
            this.PixelOffsetFromCenterTeachImageX = original.PixelOffsetFromCenterTeachImageX;
            this.PixelOffsetFromCenterTeachImageY = original.PixelOffsetFromCenterTeachImageY;
            this.RotationTeachImage = original.RotationTeachImage;
            this.CameraFoVTeachImageX = original.CameraFoVTeachImageX;
            this.CameraFoVTeachImageY = original.CameraFoVTeachImageY;
            this.FocusFindingModel = original.FocusFindingModel;
        }
        /// <summary>
        /// Static, so a single value is shared by all entries.
        /// </summary>
        public static string HalconPath { get; set; }

        [XmlIgnore]
        public bool Analyzed => this.IsAnalyzed(this.IgnoreRotation, this.TeachedAngle);

        [XmlIgnore]
        public override string TypeName => Resources.Test_image_processing;

        [XmlIgnore]
        public override bool SupportEditAction => true;

        [XmlIgnore]
        public override bool SupportEditMove => true;

        [XmlIgnore]
        public override bool SupportEditRefresh => true;

        [XmlIgnore]
        public override bool SupportEditTeach => true;

        /// <summary>
        /// Always false; passed as the spread argument to every GotoPosition call in this class.
        /// </summary>
        [XmlIgnore]
        public bool Spread => false;

        /// <summary>
        /// Always false; passed to GotoPosition as the home-P-axis argument.
        /// </summary>
        [XmlIgnore]
        public bool HomePAxis => false;

        /// <summary>
        /// Although typed as nullable, this is never null: it is true for quadrant B and false for
        /// every other quadrant.
        /// </summary>
        [XmlIgnore]
        public bool? BlueDirection => this.TestQuadrant == ENTestQuadrant.B;

        /// <summary>
        /// Stored only as the assembly-qualified name in SensorTypeString; the getter resolves it
        /// with Type.GetType and yields null when the name cannot be resolved. The setter reads
        /// value.AssemblyQualifiedName, so it needs a non-null type, and a change raises
        /// notifications for both properties.
        /// </summary>
        [XmlIgnore]
        public Type SensorType { get { return Type.GetType(this.SensorTypeString); } set { if (this.SensorTypeString != value.AssemblyQualifiedName) { this.SensorTypeString = value.AssemblyQualifiedName; this.OnPropertyChanged(nameof(SensorType)); } } }

        [XmlIgnore]
        public SolidColorBrush ToolColor
        {
            get
            {
                // Orange is used whenever ToolColorRGBA is missing or is not exactly four bytes
                // long.
                var ret = new SolidColorBrush(Colors.Orange);
                if (this.ToolColorRGBA != null && this.ToolColorRGBA.Length == 4)
                {
                    // The bytes are read in R, G, B, A order, the same order the setter writes
                    // them.
                    ret = new SolidColorBrush(new Color { R = this.ToolColorRGBA[0], G = this.ToolColorRGBA[1], B = this.ToolColorRGBA[2], A = this.ToolColorRGBA[3] });
                }

                return ret;
            }

            set
            {
                // Each assignment writes a new four-byte array and raises no notification; the
                // brush itself is not stored.
                this.ToolColorRGBA = new byte[4];
                this.ToolColorRGBA[0] = value.Color.R;
                this.ToolColorRGBA[1] = value.Color.G;
                this.ToolColorRGBA[2] = value.Color.B;
                this.ToolColorRGBA[3] = value.Color.A;
            }
        }

        [XmlIgnore]
        public double PixelDist { get; set; }

        public override Position StartPoint
        {
            get
            {
                return this._startPoint;
            }

            set
            {
                if (value == null)
                {
                    // Null resets the stored point to all zeros, and notifies only if it was not
                    // already zero.
                    if (!this._startPoint.Equals(new Position()))
                    {
                        this._startPoint.x = 0;
                        this._startPoint.y = 0;
                        this._startPoint.z = 0;
                        this._startPoint.p = 0;

                        this.OnPropertyChanged(nameof(this.StartPoint));
                    }
                }
                else
                {
                    if (!value.Equals(this._startPoint))
                    {
                        // Copies x, y, z and p into the owned instance; the notification fires
                        // only when Equals reports a difference.
                        this._startPoint.x = value.x;
                        this._startPoint.y = value.y;
                        this._startPoint.z = value.z;
                        this._startPoint.p = value.p;

                        this.OnPropertyChanged(nameof(this.StartPoint));
                    }
                }
            }
        }

        public double WireLength
        {
            get
            {
                return this._wireLength;
            }

            set
            {
                // Like most setters below, this raises PropertyChanged only when the value
                // actually changes; FocusFindingModel is the exception and notifies on every
                // assignment.
                if (this._wireLength != value)
                {
                    this._wireLength = value;
                    this.OnPropertyChanged(nameof(this.WireLength));
                }
            }
        }

        public int WaitForExposure
        {
            get
            {
                return this._waitForExposure;
            }

            set
            {
                if (this._waitForExposure != value)
                {
                    this._waitForExposure = value;
                    this.OnPropertyChanged(nameof(this.WaitForExposure));
                }
            }
        }

        public string AdditionalInfoText
        {
            get
            {
                return this._additionalInfoText;
            }

            set
            {
                // The field starts as an empty string, not null.
                if (!this._additionalInfoText.Equals(value))
                {
                    this._additionalInfoText = value;
                    this.OnPropertyChanged(nameof(this.AdditionalInfoText));
                }
            }
        }

        /// <summary>
        /// These teach-image values start as NaN and are set from outside this class; the copy
        /// constructor carries them over.
        /// </summary>
        public double PixelOffsetFromCenterTeachImageX { get; set; } = double.NaN;

        public double PixelOffsetFromCenterTeachImageY { get; set; } = double.NaN;

        public double RotationTeachImage { get; set; } = double.NaN;

        public byte[] TeachImage { get; set; }

        public byte[] ToolColorRGBA { get; set; }

        public int ToolThickness { get; set; }

        public double CameraFoVTeachImageX { get; set; }

        public double CameraFoVTeachImageY { get; set; }

        public byte[] ExposureParameters { get; set; }

        public FocusFindingModel FocusFindingModel
        {
            get
            {
                return this._focusFindingModel;
            }

            set
            {
                // No equality check here, so assigning the same model again still raises a
                // notification.
                this._focusFindingModel = value;
                this.OnPropertyChanged(nameof(this.FocusFindingModel));
            }
        }

        public StagePosition StagePosition
        {
            get
            {
                return this._stagePosition;
            }

            set
            {
                if (value != this._stagePosition)
                {
                    // Switching the camera stage makes the cached sensor and offset data stale, so
                    // they are cleared. VerifySensor and VerifyProgrammedToolToCameraOffset fill
                    // them again the next time they are needed.
                    this._stagePosition = value;
                    this.SensorSerialNr = null;
                    this.ForceRange = 0;
                    this.ProgrammedToolToCameraOffset = null;
                    this.OnPropertyChanged(nameof(this.StagePosition));
                }
            }
        }

        public ENWireRecognitionResult WireRecognitionResult
        {
            get
            {
                return this._wireRecognitionResult;
            }

            set
            {
                if (value != this._wireRecognitionResult)
                {
                    this._wireRecognitionResult = value;
                    this.OnPropertyChanged(nameof(this.WireRecognitionResult));
                }
            }
        }

        public double ZHeightFromTestPoint
        {
            get
            {
                return this._zHeightFromTestPoint;
            }

            set
            {
                if (this._zHeightFromTestPoint != value)
                {
                    this._zHeightFromTestPoint = value;
                    this.OnPropertyChanged(nameof(this.ZHeightFromTestPoint));
                }
            }
        }

        public byte[] ImageProcessingProgram
        {
            get
            {
                return this._imageProcessingProgram;
            }

            set
            {
                // Null clears the program, with a notification only if one was stored.
                if (value == null)
                {
                    if (this._imageProcessingProgram != null)
                    {
                        this._imageProcessingProgram = null;
                        this.OnPropertyChanged(nameof(this.ImageProcessingProgram));
                    }
                }
                else
                {
                    if (this._imageProcessingProgram == null)
                    {
                        this._imageProcessingProgram = value;
                        this.OnPropertyChanged(nameof(this.ImageProcessingProgram));
                    }
                    else
                    {
                        // Compares contents with SequenceEqual, so assigning an identical array
                        // does not notify, while any changed byte does. The array is stored by
                        // reference, not copied.
                        if (!value.SequenceEqual(this._imageProcessingProgram))
                        {
                            this._imageProcessingProgram = value;
                            this.OnPropertyChanged(nameof(this.ImageProcessingProgram));
                        }
                    }
                }
            }
        }

        public bool AutoFocus
        {
            get
            {
                return this._autoFocus;
            }

            set
            {
                if (this._autoFocus != value)
                {
                    this._autoFocus = value;
                    this.OnPropertyChanged(nameof(this.AutoFocus));
                }
            }
        }

        public BasePELVILIAVector ProgrammedToolToCameraOffset
        {
            get
            {
                return this._programmedToolToCameraOffset;
            }

            set
            {
                if (value == null)
                {
                    if (this._programmedToolToCameraOffset != null)
                    {
                        this._programmedToolToCameraOffset = null;
                        this.OnPropertyChanged(nameof(this.ProgrammedToolToCameraOffset));
                    }
                }
                else
                {
                    // Uses the vector's Equals; null is handled above, so the comparison always
                    // has a value to call on.
                    if (!value.Equals(this._programmedToolToCameraOffset))
                    {
                        // Assign property
                        this._programmedToolToCameraOffset = value;
                        this.OnPropertyChanged(nameof(this.ProgrammedToolToCameraOffset));
                    }
                }
            }
        }

        public string SensorSerialNr
        {
            get
            {
                return this._sensorSerialNr;
            }

            set
            {
                // String comparison by value; assigning null clears the serial number, and
                // VerifySensor then re-reads it from the active sensor.
                if (this._sensorSerialNr != value)
                {
                    this._sensorSerialNr = value;
                    this.OnPropertyChanged(nameof(this.SensorSerialNr));
                }
            }
        }

        public string SensorTypeString
        {
            get { return this._sensorTypeString; }

            set
            {
                if (this._sensorTypeString != value)
                {
                    this._sensorTypeString = value;
                    this.OnPropertyChanged(nameof(this.SensorTypeString));
                }
            }
        }

        public double ForceRange
        {
            get
            {
                return this._ForceRange;
            }

            set
            {
                if (this._ForceRange != value)
                {
                    this._ForceRange = value;
                    this.OnPropertyChanged(nameof(this.ForceRange));
                }
            }
        }

        public bool EnableManualCorrection
        {
            get
            {
                return this._enableManualCorrection;
            }

            set
            {
                if (this._enableManualCorrection != value)
                {
                    this._enableManualCorrection = value;
                    this.OnPropertyChanged(nameof(this.EnableManualCorrection));
                }
            }
        }

        public ENTestQuadrant TestQuadrant
        {
            get
            {
                return this._testQuadrant;
            }

            set
            {
                if (this._testQuadrant != value)
                {
                    this._testQuadrant = value;
                    this.OnPropertyChanged(nameof(this.TestQuadrant));
                    // BlueDirection depends only on the quadrant, so it is notified together with
                    // it.
                    this.OnPropertyChanged(nameof(this.BlueDirection));
                }
            }
        }

        public bool IgnoreRotation
        {
            get
            {
                return this._ignoreRotation;
            }

            set
            {
                if (this._ignoreRotation != value)
                {
                    this._ignoreRotation = value;
                    this.OnPropertyChanged(nameof(this.IgnoreRotation));
                    // Analyzed depends on this flag, so listeners are told to re-read it.
                    this.OnPropertyChanged(nameof(this.Analyzed));
                }
            }
        }

        public double TeachedAngle
        {
            get
            {
                return this._teachedAngle;
            }

            set
            {
                if (this._teachedAngle != value)
                {
                    this._teachedAngle = value;
                    this.OnPropertyChanged(nameof(this.TeachedAngle));
                    // Setting a real angle here makes Analyzed true even when IgnoreRotation is
                    // false.
                    this.OnPropertyChanged(nameof(this.Analyzed));
                }
            }
        }

        public double OffsetX
        {
            get
            {
                return this._offsetX;
            }

            set
            {
                if (this._offsetX != value)
                {
                    this._offsetX = value;
                    this.OnPropertyChanged(nameof(this.OffsetX));
                    // The pixel view depends on both OffsetX and PixelSize, so it is notified as
                    // well.
                    this.OnPropertyChanged(nameof(this.OffsetXInPixels));
                }
            }
        }

        public double OffsetY
        {
            get
            {
                return this._offsetY;
            }

            set
            {
                if (this._offsetY != value)
                {
                    this._offsetY = value;
                    this.OnPropertyChanged(nameof(this.OffsetY));
                    this.OnPropertyChanged(nameof(this.OffsetYInPixels));
                }
            }
        }

        public double OffsetAngle
        {
            get
            {
                return this._offsetAngle;
            }

            set
            {
                if (this._offsetAngle != value)
                {
                    this._offsetAngle = value;
                    this.OnPropertyChanged(nameof(this.OffsetAngle));
                    this.OnPropertyChanged(nameof(this.OffsetAngleInRadials));
                }
            }
        }

        public double PixelSize
        {
            get
            {
                return this._pixelSize;
            }

            set
            {
                if (this._pixelSize != value)
                {
                    this._pixelSize = value;
                    this.OnPropertyChanged(nameof(this.PixelSize));
                    // A new pixel size changes both pixel views even though the distances stay the
                    // same.
                    this.OnPropertyChanged(nameof(this.OffsetXInPixels));
                    this.OnPropertyChanged(nameof(this.OffsetYInPixels));
                }
            }
        }

        [XmlIgnore]
        public double OffsetXInPixels => FromDistanceToPixels(this.OffsetX, this.PixelSize);

        [XmlIgnore]
        public double OffsetYInPixels => FromDistanceToPixels(this.OffsetY, this.PixelSize);

        [XmlIgnore]
        public double OffsetAngleInRadials
        {
            get
            {
                // Computed from the degree value each time; only OffsetAngle is stored.
                return FromAngleToRadians(this.OffsetAngle);
            }

            set
            {
                // Writes through OffsetAngle in degrees, so its change check and notifications
                // apply; 3.14159 radians stores about 180.
                this.OffsetAngle = FromRadiansToAngle(value);
            }
        }

        [XmlIgnore]
        public bool SetOffsetsMode { get; set; }

        public static double FromDistanceToPixels(double val, double pixelsize)
        {
            // Distance over pixel size; example: 10 with pixel size 2 gives 5.
            return val / pixelsize;
        }

        public static double FromPixelsToDistance(double val, double pixelsize)
        {
            // Inverse of FromDistanceToPixels: 5 pixels at size 2 gives 10.
            return val * pixelsize;
        }

        public static double FromAngleToRadians(double val)
        {
            // Example: 180 degrees gives π and 90 gives π/2.
            return val * (Math.PI / 180);
        }

        public static double FromRadiansToAngle(double val)
        {
            // Example: π/2 gives 90.
            return val / (Math.PI / 180);
        }

        public override string ToString()
        {
            // Parameters() comes from the base entry and adds its own settings text.
            return $"Test with image processing entry, Camera: {this.StagePosition}, {this.Parameters()}";
        }

        public override async Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            // Makes this indexed entry current before the helpers below are fetched;
            // ClearIndexedAutomationEntry at the end undoes this.
            this.SetIndexedAutomationEntry(indexedEntry);
            var runSettings = this.GetActiveRunSettings();
            var runStorage = this.GetRunStorage();
            ITester tester = this.GetTester();
            var automation = this.GetAutomation();
            var sampleDefintion = this.GetSampleDefinition();

            // Moves to a waiting position clear of any positioning actions
            var automationEntryIndex = $"{this.Parent.AutomationEntries.IndexOf(this)}";
            // The detection record is looked up by this entry's position in
            // Parent.AutomationEntries, written as a string; the same key is used by
            // MoveToSafeTestPoint and MoveToTestPoint.
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(automationEntryIndex);
            // The switch back to the tool stage is skipped only when skip-test mode and
            // act-at-current-stage are both on.
            if (!(runSettings.SkipTestMode && runSettings.ActionAndVerifyAtCurrentStagePoistion))
            {
                this.Parent.ToToolStagePosition(false);
            }

            // Verify that test image processing data has been loaded
            if (testImageProcessingPosition == null)
            {
                // Nothing is moved or tested when no detection record exists for this index.
                this.SetLogAutomationMessage($"Test imaging position not available for index {automationEntryIndex}.");
                return;
            }
            else
            {
                // When already at the tool stage, the tool approaches from above the test point at
                // SafeZheight; otherwise it goes to the test point itself.
                if (tester.IsAtToolPosition)
                {
                    this.MoveToSafeTestPoint(indexedEntry, true);
                }
                else
                {
                    this.MoveToTestPoint(indexedEntry, true);
                }

                // In skip-test mode the run ends here, with the tool left at the waiting position
                // just reached.
                if (runSettings.SkipTestMode)
                {
                    // Skip test mode puts us at a waiting position clear of any positioning task
                    return;
                }

                this.PauseIfRequested();

                // PerformTest is set by ExecImageDetect when the object was found, or by a
                // confirmed manual correction.
                if (testImageProcessingPosition.PerformTest)
                {
                    // This is efectively a Pull test
                    this.MoveToTestPoint(indexedEntry, false);
                    this.PauseIfRequested();

                    // In wire-detect mode the test runs inside the auto-hook wrapper, with
                    // ClockWise passed as the hook direction.
                    if (this.WireDetectMode)
                    {
                        // Auto-hook parameters active in the run settings take precedence;
                        // otherwise the sample method's parameters are used, if the method
                        // implements IMethodAutoHook.
                        var autoHookParameters = runSettings.ActiveAutohookParameters ?? (sampleDefintion.Method as IMethodAutoHook)?.AutoHookParameters;
                        // Missing parameters, a disabled auto hook, or a disabled along-the-wire
                        // position all stop the run with AutoHookNotAvailable before any test
                        // movement.
                        if (autoHookParameters == null || !autoHookParameters.EnableAutoHook || !autoHookParameters.EnablePositionAlongWire)
                        {
                            throw new RunAutomationException("Test with image processing for wire detect requires auto hook to be enabled and along the wire for the pull test. Please verify the method settings"
                                                            , AutomationApplicationErrors.AutoHookNotAvailable);
                        }

                        await AutohookSettings.WrapAroundOverruleAsync(() => this.ExecuteTestOnlyAsync(indexedEntry), autoHookParameters, this.ClockWise).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    else
                    {
                        // Without wire detect, the plain test runs at the current position with no
                        // extra arguments.
                        await this.ExecuteTestAsync(sampleDefintion, null, null).ConfigureAwait(continueOnCapturedContext: false);
                    }

                    // On OK
                    this.MoveToSafeTestPoint(indexedEntry, false);
                }
                else
                {
                    // Save an empty measurement place holder
                    TesterServices.SaveEmptyMeasurementPlaceHolder(this, sampleDefintion, tester, runSettings, runStorage, this.Designation, this.CorrelationFactor, this.Export);
                }
            }

            // Reached only on the path that went through the movement branch.
            this.ClearIndexedAutomationEntry();
        }

        public override async Task ActionAsync(IndexedAutomationEntry indexedEntry)
        {
            var tester = this.GetTester();
            var runSettings = this.GetActiveRunSettings();

            // Saves the stage position from before detection, so the code can tell afterwards
            // whether detection switched to a camera stage.
            var stagePosition = tester.CurrentStagePosition;
            this.SetIndexedAutomationEntry(indexedEntry);
            // Loads the detection records before the lookup, so an action works on its own without
            // a previous run having filled them.
            this.Parent.LoadTestImageProcessing();
            var automationEntryIndex = $"{this.Parent.AutomationEntries.IndexOf(this)}";
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(automationEntryIndex);
            // Detection runs with the run-wide tool-to-camera difference turned off; the action
            // flag makes ExecImageDetect write the shorter designation without the cell/matrix
            // postfix.
            await runSettings.TemporarilyDisableUseToolToCameraDifferenceAsync(() => this.ExecImageDetect(indexedEntry, testImageProcessingPosition, true)).ConfigureAwait(continueOnCapturedContext: false);

            // Move to a waiting position clear of stage position.
            if (tester.CurrentStagePosition != stagePosition)
            {
                // Only when detection moved to another stage: the tool stage is restored and the
                // unspread step is applied.
                this.Parent.ToToolStagePosition(true);
                TesterServices.UnSpread(tester, runSettings);
            }

            // Ends at the safe point above the newly detected test position when at the tool
            // stage, or otherwise at the test position.
            if (tester.IsAtToolPosition)
            {
                this.MoveToSafeTestPoint(indexedEntry, true);
            }
            else
            {
                this.MoveToTestPoint(indexedEntry, true);
            }

            // Closes the image processing window that ExecImageDetect opened with
            // ShowImageProcessingMonitor.
            runSettings.CleanupImageProcessWindow();
            this.ClearIndexedAutomationEntry();
        }

        public override Task MoveToAsync(IndexedAutomationEntry indexedEntry)
        {
            this.SetIndexedAutomationEntry(indexedEntry);
            var tester = this.GetTester();
            var runSettings = this.GetActiveRunSettings();

            // A null result means there is no position to move to, and the entry returns without
            // moving.
            var movPos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedEntry, false);
            if (movPos != null)
            {
                if (tester.IsAtToolPosition && this.UseZHeightCorrection)
                {
                    // Z-height correction applies only at the tool stage, and only when
                    // UseZHeightCorrection is on; example: z 10 with a correction of 0.3 goes to
                    // 9.7.
                    movPos.z -= this.RelativZHeightCorrection;
                }

                // HighSpeedMove chooses between the run's maximum and low speeds; the same choice
                // is used by the other test-point moves.
                TesterServices.GotoPosition(tester, runSettings, this.Parent.EasyAutomation, this, movPos, this.HighSpeedMove ? runSettings.MaxSpeed : runSettings.LowSpeed, true, this.Spread, this.HomePAxis, true);
            }

            this.ClearIndexedAutomationEntry();
            // All the work above is synchronous, so a finished task is returned.
            return Task.CompletedTask;
        }

        public override BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            var tester = this.GetTester();

            // Both checks fill cached values only when they are missing, so repeated calls cost
            // nothing once the cache is filled.
            this.VerifySensor();
            this.VerifyProgrammedToolToCameraOffset(tester, calcpos);

            // Uses stored pre programmed tool to camera offset if tool point is chosen so no sensor is needed
            if (tester.CurrentStagePosition == StagePosition.StagePositionTool || tester.CurrentStagePosition == this.StagePosition)
            {
                // At the tool stage or at this entry's own camera stage, the cached programmed
                // offset is returned and no sensor query is made.
                return this.ProgrammedToolToCameraOffset;
            }

            // At any other stage, the offset is asked for the current stage, and the serial number
            // reported back is written into the entry.
            var offset = TesterServices.GetToolToCameraOffset(tester, this.SensorSerialNr, this.SensorType, this.ForceRange, tester.CurrentStagePosition, calcpos, true, out var serialnumber);
            this.SensorSerialNr = serialnumber;
            return offset;
        }

        private void MoveToSafeTestPoint(IndexedAutomationEntry indexedEntry, bool useSafeZHeight)
        {
            var automationEntryIndex = $"{this.Parent.AutomationEntries.IndexOf(this)}";
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(automationEntryIndex);
            if (testImageProcessingPosition != null)
            {
                var tester = this.GetTester();
                var runSettings = this.GetActiveRunSettings();
                // Uses the DistX, DistY and HookAngle stored by detection or manual correction, so
                // the hook angle is converted from image terms to a stage angle inside
                // CalculateTestPosition.
                Position position =
                    this.CalculateTestPosition(testImageProcessingPosition.DistX, testImageProcessingPosition.DistY, testImageProcessingPosition.HookAngle, indexedEntry, tester.CurrentStagePosition);
                // Offsets z by SafeZheight from the test position, giving the point to approach
                // from or retreat to.
                position.z -= this.SafeZheight;
                TesterServices.GotoPosition(tester, runSettings, this.Parent.EasyAutomation, this, position, this.HighSpeedMove ? runSettings.MaxSpeed : runSettings.LowSpeed, useSafeZHeight, this.Spread, this.HomePAxis, true);
            }
        }

        private void MoveToTestPoint(IndexedAutomationEntry indexedEntry, bool useSafeZHeight)
        {
            var automationEntryIndex = $"{this.Parent.AutomationEntries.IndexOf(this)}";
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(automationEntryIndex);
            if (testImageProcessingPosition != null)
            {
                var tester = this.GetTester();
                var runSettings = this.GetActiveRunSettings();
                Position position =
                    this.CalculateTestPosition(testImageProcessingPosition.DistX, testImageProcessingPosition.DistY, testImageProcessingPosition.HookAngle, indexedEntry, tester.CurrentStagePosition);

                // Only the final move down to the test point is clipped; moves that use the safe Z
                // height are left alone.
                if (!useSafeZHeight)
                {
                    this.ClipToLowerLimit(position);
                }

                TesterServices.GotoPosition(tester, runSettings, this.Parent.EasyAutomation, this, position, this.HighSpeedMove ? runSettings.MaxSpeed : runSettings.LowSpeed, useSafeZHeight, this.Spread, this.HomePAxis, true);
            }
        }

        private void VerifySensor()
        {
            Trace.WriteLine("Performing: TestImageProcessingEntry.VerifySensor");
            var tester = this.GetTester();

            // Any missing item (serial number, resolvable type, or a force range of 0) causes all
            // three to be re-read from the active sensor assembly.
            if (this.SensorSerialNr == null || this.SensorType == null || this.ForceRange == 0)
            {
                var assembly = tester.CurrentlyActiveSensorAssembly;
                if (assembly is null)
                {
                    // With no active sensor assembly, the stored values stay as they are,
                    // including missing ones.
                    return;
                }

                this.SensorSerialNr = assembly.GetSensorSerialNumber();
                this.ForceRange = assembly.GetForceRange();
                this.SensorType = assembly.GetSensorType();
                Trace.WriteLine($"Storing for: TestImageProcessingEntry.VerifySensor, sensor serial number {this.SensorSerialNr}, type {this.SensorType}, range {this.ForceRange}");
            }
        }

        // Calculates the camera target position if object was programmed with a tool offset, the offset is added to CurPosition in order to find the target
        public Position CalculateCameraPosition(Position CurPosition, ITester tester)
        {
            // The tester's current position is read first; only its p value is used below.
            Position currentPosition = tester.GetPosition(true, true);

            Position cameraCurPosition = CurPosition;

            if (this.ProgrammedToolToCameraOffset == null)
            {
                // Fills the cache once; later calls reuse the stored offset even after the tester
                // moves.
                this.ProgrammedToolToCameraOffset = this.GetToolToCameraOffset(CurPosition);
            }

            BasePELVILIAVector offset = this.ProgrammedToolToCameraOffset;

            if (offset == null || cameraCurPosition == null)
            {
                // Returns null when no offset can be obtained or no position was passed.
                return null;
            }

            var ret = new Position();

            ret.x = cameraCurPosition.x + offset.x;
            ret.y = cameraCurPosition.y + offset.y;
            ret.z = cameraCurPosition.z + offset.z;
            // x, y and z are shifted by the offset, while the rotation is taken from the tester's
            // current p and not from CurPosition.
            ret.p = currentPosition.p;

            return ret;
        }

        public BasePELVILIAVector CalculateStartPointToEndPointVector(double distanceFromStartPointAsPercentage, IndexedAutomationEntry indexedentry, Position startPoint = null, Position endPoint = null)
        {
            var start = startPoint;
            var end = endPoint;

            // Start and end are computed only when both arguments are null; otherwise the given
            // points are used as they are.
            if (start == null && end == null)
            {
                var startPoint1 = this.CalculateStartPosition(indexedentry, false);
                var endPoint2 = this.CalculateEndPosition(indexedentry, false);
                if (endPoint2 == null)
                {
                    // Returns null when the entry has no end point.
                    return null;
                }

                start = startPoint1;
                end = endPoint2;
            }

            // Create Vector
            var vec = new BasePELVILIAVector
            {
                x = end.x - start.x,
                y = end.y - start.y,
                z = end.z - start.z
            };

            // Multiply Vector against Distance factor
            double distVec = distanceFromStartPointAsPercentage / 100;
            // Scales the start-to-end vector by a percentage; example: start (0,0,0), end (10,4,2)
            // and 25% give (2.5, 1, 0.5). The rotation is not included.
            var dVec = new BasePELVILIAVector
            {
                x = distVec * vec.x,
                y = distVec * vec.y,
                z = distVec * vec.z
            };

            return dVec;
        }

        public BaseXYVector CalculateToolToObjectVector(double halconangle, double distancefrom)
        {
            // Convert HalconScript angle to Vector
            var vec = new BaseXYVector();
            // The image angle is turned by the 90-degree compensation before it becomes a
            // direction.
            double angle = halconangle + pullHookCompensationAngle;

            // Sums of 90 or 270 are fixed to the unit vector (0,1), so image angles 0 and 180 both
            // point along +y.
            if (angle == pullHookCompensationAngle || angle == 270)
            {
                vec.x = 0.0;
                vec.y = 1.0;
            }
            else
            {
                // For other angles the direction is (cos, sin); example: image angle 90 gives 180
                // degrees, so (-1, about 0), and with distancefrom 2 the result is about (-2, 0).
                var FromDegToRad = ((2 * Math.PI) / 360);
                vec.x = Math.Cos(angle * FromDegToRad);
                vec.y = Math.Sin(angle * FromDegToRad);
            }

            var ToolToObjectVec = new BaseXYVector
            {
                x = distancefrom * vec.x,
                y = distancefrom * vec.y
            };

            return ToolToObjectVec;
        }

        public double CalculateAngleFromVector(BaseXYVector vec)
        {
            double angle = 0.0;
            if (vec.x != 0.0)
            {
                // Math.Atan returns only -90 to 90 degrees, so (1,1) and (-1,-1) both give 45; a
                // zero x gives 0 instead of ±90.
                angle = SiUnitsBase.DegreesFromRadians(Math.Atan(vec.y / vec.x));
            }

            return angle;
        }

        public double HalconAngleToSigmaAngle(double calchalconangle)
        {
            // Uses the entry's own wire-detect mode, quadrant and clockwise settings.
            return this.HalconAngleToSigmaAngle(calchalconangle, this.WireDetectMode, this.TestQuadrant, this.ClockWise);
        }

        public void SetOffsetsFromPixelValue(double pixelvaluex, double pixelvaluey)
        {
            // Converts pixels to distances and stores them through the OffsetX and OffsetY
            // setters, so notifications for the pixel views follow.
            this.OffsetX = FromPixelsToDistance(pixelvaluex, this.PixelSize);
            this.OffsetY = FromPixelsToDistance(pixelvaluey, this.PixelSize);
        }

        private double HalconAngleToSigmaAngle(double calchalconangle, bool wireDetectMode, ENTestQuadrant quadrant, bool clockwise)
        {
            // Image angles run opposite to stage angles, so the sign is flipped first.
            double angle = -1.0 * calchalconangle;

            if (wireDetectMode)
            {
                if (quadrant != ENTestQuadrant.B)
                {
                    // In wire-detect mode, quadrants other than B get an extra half turn. Example:
                    // image angle 30 in quadrant A gives -30, then 150, then 240 after the
                    // 90-degree compensation.
                    angle = (angle + 180.0) % 360.0;
                }

                angle = (angle + pullHookCompensationAngle) % 360.0;
                // For counter-clockwise another half turn is added: the 240 from the example
                // becomes 60.
                angle = clockwise ? angle : (angle + 180.0) % 360.0;
            }
            else
            {
                // Without wire detect and with IgnoreRotation set, the image angle is dropped and
                // the start point's p is used instead.
                if (this.IgnoreRotation)
                {
                    angle = this.StartPoint.p;
                }

                if (quadrant == ENTestQuadrant.B)
                {
                    // Quadrant B adds a half turn; example: image angle 30 gives -30 and then 150.
                    angle = (angle + 180.0) % 360.0;
                }
            }

            return angle;
        }

        private double SigmaAngleToHalconAngle(double angle, bool wireDetectMode, ENTestQuadrant quadrant, bool clockwise)
        {
            double _angle = angle;

            if (wireDetectMode)
            {
                // Undoes HalconAngleToSigmaAngle step by step in reverse order. C# % keeps the
                // sign of the left operand, so the result can be negative: stage angle 60,
                // counter-clockwise, quadrant A gives -120, then -210, then -390 % 360 = -30.
                _angle = clockwise ? angle : (angle - 180.0) % 360.0;
                _angle = (_angle - pullHookCompensationAngle) % 360.0;

                if (quadrant != ENTestQuadrant.B)
                {
                    // Clockwise example: 240 in quadrant A gives 150 after the compensation and
                    // -30 here, which the final sign flip turns back into image angle 30.
                    _angle = (_angle - 180.0) % 360.0;
                }
            }
            else
            {
                if (this.IgnoreRotation)
                {
                    _angle = this.StartPoint.p;
                }

                if (quadrant == ENTestQuadrant.B)
                {
                    // Without wire detect, quadrant B adds a half turn to the incoming angle;
                    // example: 150 gives 330 and then -330 after the sign flip, the same direction
                    // as 30.
                    _angle = (angle + 180.0) % 360.0;
                }
            }

            // Dividing by -1 flips the sign back to the image convention.
            _angle = _angle / -1;
            return _angle;
        }

        public double SigmaAngleToHalconAngle(double angle)
        {
            return this.SigmaAngleToHalconAngle(angle, this.WireDetectMode, this.TestQuadrant, this.ClockWise);
        }

        public Position CalculateStartPositionUnderCamera(IndexedAutomationEntry indexedentry, bool ignorefiducials = false)
        {
            Position startpos = this.CalculateStartPosition(indexedentry, ignorefiducials);
            // The start position is moved by the offset that GetToolToCameraOffset returns for it,
            // which may fill the sensor and offset caches on the way.
            return Position.AddOffset(startpos, this.GetToolToCameraOffset(startpos));
        }

        private void ClipToLowerLimit(Position position)
        {
            // Works in place on the given object and returns with no change when there is no
            // position or no tester.
            if (position == null)
            {
                return;
            }

            ITester tester = this.GetTester();
            if(tester == null)
            {
                return;
            }

            if (tester.IsAtToolPosition)
            {
                var limit = tester.GetLowerLimit();
                // Clips only at the tool stage, and only for a positive limit; example: limit 12
                // clips z 15 to 12 and leaves z 10 unchanged, while a limit of 0 or none turns
                // clipping off.
                if (limit.HasValue && limit.Value > 0 && position.z > limit.Value)
                {
                    position.z = limit.Value;
                }
            }
        }
        
        public Position CalculateTestPosition(bool wireDetectMode, ENTestQuadrant quadrant, double distanceFrom, double zheightFromTestPoint, bool clockWise, double distfromstartaspercentage, double distx, double disty, double calchalconangle, IndexedAutomationEntry indexedentry, bool applydistancevector = true, Position startPoint = null, Position endPoint = null)
        {
            // Start and end are computed from the indexed entry only when they are not passed in;
            // the end point is used only in wire-detect mode.
            startPoint = startPoint ?? this.CalculateStartPosition(indexedentry, false);
            endPoint = endPoint ?? this.CalculateEndPosition(indexedentry, false);
            Position sigmaPosition = null;
            // The image angle is converted to a stage angle once and becomes p of every result.
            double sigmaAngle = this.HalconAngleToSigmaAngle(calchalconangle, wireDetectMode, quadrant, clockWise);

            if (wireDetectMode)
            {
                if (applydistancevector)
                {
                    // Calculate the Wire Position on the Objects last painted path (start/end position)
                    var thestartPoint = startPoint;
                    // Object mark = start + percentage × (end − start); a null vector or null
                    // start point leaves the result null.
                    var toendPntVec = this.CalculateStartPointToEndPointVector(distfromstartaspercentage, indexedentry, startPoint, endPoint);
                    if (toendPntVec != null && thestartPoint != null)
                    {
                        var finalObjectMarkVec = new Position();
                        finalObjectMarkVec.x = thestartPoint.x + toendPntVec.x;
                        finalObjectMarkVec.y = thestartPoint.y + toendPntVec.y;
                        finalObjectMarkVec.z = thestartPoint.z + toendPntVec.z;
                        finalObjectMarkVec.p = 0.0;
                        Position objectMark = finalObjectMarkVec;

                        // Calculate the Wire Position applying the distance Vector
                        var newTeachedWirePosition = new Position();
                        // x subtracts distx while y adds disty. Example: mark (5,0,5), distx 1,
                        // disty 2, zheight 0.5 gives (4, 2, 4.5).
                        newTeachedWirePosition.x = objectMark.x - distx;
                        newTeachedWirePosition.y = objectMark.y + disty;
                        newTeachedWirePosition.z = objectMark.z - zheightFromTestPoint;
                        newTeachedWirePosition.p = sigmaAngle;
                        sigmaPosition = newTeachedWirePosition;
                    }
                }
                else
                {
                    // Second Calculation : do not care about the distance form wire, only care about the distx and disty
                    var distancefromStartToEnd = this.CalculateStartPointToEndPointVector(distfromstartaspercentage, indexedentry, startPoint, endPoint);
                    var calcstartPoint = startPoint;
                    if (distancefromStartToEnd != null && calcstartPoint != null)
                    {
                        var finalObjectMarkVec = new Position();
                        finalObjectMarkVec.x = calcstartPoint.x + distancefromStartToEnd.x;
                        finalObjectMarkVec.y = calcstartPoint.y + distancefromStartToEnd.y;
                        finalObjectMarkVec.z = calcstartPoint.z + distancefromStartToEnd.z;
                        finalObjectMarkVec.p = 0.0;
                        Position objectMark = finalObjectMarkVec;

                        var newTeachedWirePosition = new Position();
                        // With the distance vector off, the object mark itself is used and only
                        // the z height is applied.
                        newTeachedWirePosition.x = objectMark.x;
                        newTeachedWirePosition.y = objectMark.y;
                        newTeachedWirePosition.z = objectMark.z - zheightFromTestPoint;
                        newTeachedWirePosition.p = sigmaAngle;
                        sigmaPosition = newTeachedWirePosition;
                    }
                }
            }
            else
            {
                // No wiredetect is true
                var objectMark = startPoint;
                // Without wire detect, the start point itself is the object mark, so the
                // percentage and end point have no effect.
                if (objectMark != null)
                {
                    if (applydistancevector)
                    {
                        var newTeachedPosition = new Position();
                        newTeachedPosition.x = objectMark.x - distx;
                        newTeachedPosition.y = objectMark.y + disty;
                        newTeachedPosition.z = objectMark.z - zheightFromTestPoint;
                        newTeachedPosition.p = sigmaAngle;
                        sigmaPosition = newTeachedPosition;
                    }
                    else
                    {
                        var newTeachedPosition = new Position();
                        newTeachedPosition.x = objectMark.x;
                        newTeachedPosition.y = objectMark.y;
                        // This branch takes the entry's ZHeightFromTestPoint property instead of
                        // the zheightFromTestPoint argument.
                        newTeachedPosition.z = objectMark.z - this.ZHeightFromTestPoint;
                        newTeachedPosition.p = sigmaAngle;
                        sigmaPosition = newTeachedPosition;
                    }
                }
            }

            // Null whenever the needed start point or vector could not be computed.
            return sigmaPosition;
        }

        public Position CalculateTestPosition(double distx, double disty, double calchalconangle, IndexedAutomationEntry indexedentry, StagePosition stagePosition, bool applydistancevector = true)
        {
            // Fills every setting from the entry, so only the offsets, the angle and the stage
            // decide the result.
            var baseSigmaPosition = this.CalculateTestPosition(this.WireDetectMode, this.TestQuadrant, this.DistanceFrom, this.ZHeightFromTestPoint, this.ClockWise, this.DistanceFromStartPointAsPercentage, distx, disty, calchalconangle, indexedentry, applydistancevector);
            // This depends on the stagePosition argument. The result is null when no start point
            // can be computed, so this line would throw in that case.
            if (stagePosition == StagePosition.StagePositionTool && this.UseZHeightCorrection)
            {
                baseSigmaPosition.z -= this.RelativZHeightCorrection;
            }
            
            return baseSigmaPosition;
        }

        private async Task<ICameraServiceUi> PrepareCameraAsync(ITester tester)
        {
            // The camera is chosen by the entry's StagePosition, not by the tester's current
            // stage; null is returned to callers, which turn it into an error.
            var camera = tester.CameraFromStagePosition(this.StagePosition);
            if (camera == null)
            {
                return null;
            }

            // The wait runs only when applying the exposure reports true and the tester is not at
            // the tool stage.
            if (camera.ApplyCameraExposure(this.ExposureParameters, $"Applying Test image detection exposure settings to camera with serial number: {camera.GetSerialNumber()}" ) && !tester.IsAtToolPosition)
            {
                // WaitForExposure is in milliseconds; 0 returns almost at once.
                await Task.Delay(this.WaitForExposure).ConfigureAwait(false);
                Trace.WriteLine($"Applied Test image detection exposure to camera with serial number: {camera.GetSerialNumber()} and waited for {this.WaitForExposure} [ms]");
            }

            return camera;
        }

        private async Task<Position> MoveToCalculatedPositionAndFocusIfRequiredAsync(ITester tester, RunSettings runsettings, ICameraServiceUi cameraApi, IndexedAutomationEntry indexedentry, bool skipFocusForManualMode)
        {
            DateTime tmBeforeGotoPosition = DateTime.Now;
            // Zero offsets, zero angle and no distance vector give the nominal object mark, with p
            // set to the converted zero angle.
            Position newPos = this.CalculateTestPosition(0.0, 0.0, 0.0, indexedentry, tester.CurrentStagePosition, false);
            // Off the entry's camera stage, MoveToStagePosition switches stage and adds the
            // tool-to-camera offset; already on it, the move runs directly without turning the P
            // axis.
            if (tester.CurrentStagePosition != this.StagePosition)
            {
                this.MoveToStagePosition(newPos, this.StagePosition);
            }
            else
            {
                TesterServices.GotoPositionWithoutPAxisMovement(tester, runsettings, this.Parent.EasyAutomation, this, newPos, runsettings.MaxSpeed, false, false, false);
            }

            DateTime tmAfterGotoPosition = DateTime.Now;
            Utils.ReportProgress($"ELAPSED => Moved to the position for test image processing. Goto position takes {(tmAfterGotoPosition - tmBeforeGotoPosition).Milliseconds} [ms]");

            // Execute refocus prior to image detection, we need to focus independent of the current focus offset first - that is why we use the FindFocusUnconditionallyAsync
            if (!skipFocusForManualMode && this.AutoFocus)
            {
                // skipFocusForManualMode is true for manual correction, so the operator focuses by
                // hand there.
                await tester.FindFocusUnconditionallyAsync(cameraApi, runsettings.CancellationToken, this.FocusFindingModel).ConfigureAwait(false);
            }

            // The position is read again after the move and focus, so callers measure against
            // where the stage really ended up.
            return tester.GetPosition(true, true);
        }
        
        public async Task ManualCorrectionAsync(IndexedAutomationEntry indexedEntry, TestImageProcessingPosition testImageProcessingPosition)
        {
            var tester = this.GetTester();
            var runSettings = this.GetActiveRunSettings();

            if (testImageProcessingPosition != null)
            {
                // Clear skip if set: Makes sure that skip is limited to one manual correction operation, case4971
                runSettings.ClearSkip();
                // Cancellation is checked before and after each slow step, and a cancelled run
                // returns without changing the record.
                if (runSettings.CancelAutomation())
                {
                    return;
                }

                this.SetRunAutomationMessage($"Execute manual correction for {testImageProcessingPosition.Designation}.");
                // A missing camera clears RunningAutomation before throwing, so the run is marked
                // as stopped.
                var camera = await this.PrepareCameraAsync(tester).ConfigureAwait(false);
                if (camera == null)
                {
                    tester.RunningAutomation = false;
                    throw new RunAutomationException($"No camera found on {this.StagePosition}. Automation will be halted", AutomationApplicationErrors.NoCameraAtThisStagePosition);
                }

                if (runSettings.CancelAutomation())
                {
                    return;
                }

                // Moves to the nominal point without autofocus; the returned position is the
                // reference the operator's correction is measured from.
                var newPositionUnderCamera = await this.MoveToCalculatedPositionAndFocusIfRequiredAsync(tester, runSettings, camera, indexedEntry, true).ConfigureAwait(false);
                if (runSettings.CancelAutomation()) { return; }

                // Wait for operator input
                runSettings.LoadTestImageProcessingPosition(testImageProcessingPosition);
                // The joystick and the skip, cancel and next buttons are enabled only while the
                // operator is being waited for.
                tester.WrapAroundEnabledJoyStick(() => runSettings.WrapAroundAllowSkipCancelAndNextButtons(() =>
                {
                    do
                    {
                        // Polls every 100 ms on the calling thread until the operator skips or
                        // confirms.
                        System.Threading.Thread.Sleep(100);
                        if (runSettings.CancelAutomation())
                        {
                            return;
                        }

                        // Cancelling manual correction stops the whole automation with an
                        // exception, while a general automation cancel just leaves the loop.
                        if (runSettings.IsManualCorrectionCanceled())
                        {
                            throw new RunAutomationException("Cancel manual correction procedure. Automation will stop", AutomationApplicationErrors.ManualCorrectionProcedureCancelled);
                        }
                    }
                    while (!(runSettings.IsManualCorrectionSkipped() || runSettings.IsManualCorrectionConfirmed()));
                }));

                if (runSettings.CancelAutomation())
                {
                    return;
                }

                // Verify was the manual correction cancelled or skipped.
                bool cancel = runSettings.IsManualCorrectionCanceled();
                bool skip = runSettings.IsManualCorrectionSkipped();

                // Values are taken only on confirm; after a skip the record keeps its earlier
                // values, including PerformTest.
                if (!(cancel || skip))
                {
                    this.SetRunAutomationMessage($"Manual correction succeeded.");
                    var position = tester.GetPosition(true, true);
                    // Stores the operator's shift from the reference point, with x multiplied by
                    // the tester's column sign; example: with a sign of 1, reference x 10.0 and
                    // final x 10.4 give DistX 0.4.
                    testImageProcessingPosition.DistX = TesterServices.GetColumnSignFromTester(tester) * (position.x - newPositionUnderCamera.x);
                    testImageProcessingPosition.DistY = position.y - newPositionUnderCamera.y;
                    // The stage rotation is converted back to an image angle, so later
                    // CalculateTestPosition calls convert it forward again.
                    testImageProcessingPosition.HookAngle = this.SigmaAngleToHalconAngle(position.p);
                    testImageProcessingPosition.PerformTest = true;
                }

                this.SetRunAutomationMessage($"Performed manual correction for {testImageProcessingPosition.Designation}. Skipped: {skip}, perform test: {testImageProcessingPosition.PerformTest}.");
            }
        }

        public async Task ExecImageDetect(IndexedAutomationEntry indexedEntry, TestImageProcessingPosition testImageProcessingPosition, bool action = false)
        {
            this.SetIndexedAutomationEntry(indexedEntry);
            var tester = this.GetTester();
            var runSettings = this.GetActiveRunSettings();
            var imageProcessingAlgorithm = runSettings.ImageProcessingService;
            // Fails early, before any movement, when the image processing service is missing or
            // reports no valid license; RunningAutomation is cleared first.
            if (imageProcessingAlgorithm == null || !imageProcessingAlgorithm.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                tester.RunningAutomation = false;
                throw new RunAutomationException("Test with image detection required for this automation, but advanced pattern recognition not enabled or the Halcon license is not valid", AutomationApplicationErrors.ImageRecognitionSoftwareNotAvailable) { ShowInMessageBox = true };
            }

            if (runSettings.ShapeModelDictionary != null)
            {
                // Passes the run's shape models to the shared singleton, which is updated only
                // when the run provides some.
                ShapeModelDictionarySingleton.Instance.ShapeModelDictionary = runSettings.ShapeModelDictionary;
            }

            // Same rule as IsAnalyzed: without IgnoreRotation, a taught angle is required.
            if (!this.IgnoreRotation && double.IsNaN(this.TeachedAngle))
            {
                tester.RunningAutomation = false;
                throw new RunAutomationException("No image (wire) detection script has been programmed or the image detection script has not yet been analyzed. Please verify", AutomationApplicationErrors.NoImageDetectionScriptOrScriptNotAnalyzed) { ShowInMessageBox = true };
            }

            // Without a detection record nothing is detected and nothing is reported.
            if (testImageProcessingPosition != null)
            {
                Stopwatch imageprocessingstopwatch = new Stopwatch();
                imageprocessingstopwatch.Start();

                DateTime startTime = DateTime.Now;

                this.SetRunAutomationMessage($"Execute image detection for {testImageProcessingPosition.Designation}.");

                string designation = "Image detect";
                string indexnr = indexedEntry.Index;
                // Example for a run with index "3" and no Designation: "Index: [3], Postfix:
                // [...], Designation: 'Image detect'"; actions leave the postfix out.
                if(action == true)
                {
                    testImageProcessingPosition.Designation = $"Index : {(indexnr == null ? null : $"[{indexnr}]")}" + $", Designation: '{(string.IsNullOrEmpty(this.Designation) ? designation : this.Designation)}'";
                }
                else
                {
                    // Parent may be null here, and the postfix is then empty.
                    string cellmatrixpostfix = this.Parent?.GetCurrentCellAndMatrixPostfix();
                    testImageProcessingPosition.Designation = $"Index: {(indexnr == null ? "" : $"[{indexnr}]")}" + $", Postfix: [{cellmatrixpostfix}]" + $", Designation: '{(string.IsNullOrEmpty(this.Designation) ? designation : this.Designation)}'";
                }

                var camera = await this.PrepareCameraAsync(tester).ConfigureAwait(false);
                if (camera == null)
                {
                    tester.RunningAutomation = false;
                    throw new RunAutomationException($"No camera found on {this.StagePosition}. Automation will be halted", AutomationApplicationErrors.NoCameraAtThisStagePosition);
                }

                // Opens the monitor window that ActionAsync later closes with
                // CleanupImageProcessWindow.
                runSettings.ShowImageProcessingMonitor(camera);

                DateTimeOffset tm1 = DateTimeOffset.Now;
                this.SetRunAutomationMessage($"ELAPSED => Execute image detection for {testImageProcessingPosition.Designation}. Camera and exposure set. Time: {(tm1 - startTime).Milliseconds} [ms]");

                var newPositionUnderCamera = await this.MoveToCalculatedPositionAndFocusIfRequiredAsync(tester, runSettings, camera, indexedEntry, false).ConfigureAwait(false);
                // Cleared first, so a failed offset lookup cannot leave an older found position in
                // place.
                testImageProcessingPosition.FoundPosition = null;
                if (newPositionUnderCamera != null)
                {
                    // The offset is asked for the entry's own camera stage; the returned serial
                    // number is dropped here.
                    var offset = TesterServices.GetToolToCameraOffset(tester, this.SensorSerialNr, this.SensorType, this.ForceRange, this.StagePosition, newPositionUnderCamera, false, out var _);
                    if (offset != null)
                    {
                        // The found position is the camera-side position moved back by the
                        // tool-to-camera offset, which gives the matching tool-side point.
                        testImageProcessingPosition.FoundPosition = Position.SubtractOffset(newPositionUnderCamera, offset);
                        Trace.WriteLine($"Found test image processing position under camera: {newPositionUnderCamera}, at tool: '{testImageProcessingPosition.FoundPosition}', camera to tool offset used: {offset}");
                    }
                }

                var picturePath = imageProcessingAlgorithm.GetHalconImagePath();
                startTime = DateTime.Now;
                
                // The picture is saved to the path the analysis later reads; the pixel sizes
                // returned are used for every conversion below.
                var (pixelSizeX, pixelSizeY) = await CameraExtensions.SaveCameraPictureAsync(camera, this, picturePath, camera.GetDefaultImageFormat()).ConfigureAwait(false);
                
                tm1 = DateTimeOffset.Now;
                this.SetRunAutomationMessage($"ELAPSED => Execute image detection {testImageProcessingPosition.Designation}. Finished to take a picture. Time: {(tm1 - startTime).Milliseconds} [ms]");

                startTime = DateTime.Now;

                // Example: DistanceFrom 200 with pixel size 5 gives 40 pixels; this is set before
                // the analysis, which receives this entry.
                this.PixelDist = this.DistanceFrom / pixelSizeX;

                // The analysis runs on the thread pool with the stored program bytes; a null
                // result leaves the record as it was.
                var positionOffset = await Task.Run(() => imageProcessingAlgorithm.ExecuteWireDetectAnalyse(picturePath, this.ImageProcessingProgram, this)).ConfigureAwait(false);

                tm1 = DateTimeOffset.Now;
                this.SetRunAutomationMessage($"ELAPSED => Execute image detection {testImageProcessingPosition.Designation}. Performed image detection. Time: {(tm1 - startTime).Milliseconds} [ms]");

                if (positionOffset != null)
                {
                    var (pixeloffsetx, pixeloffsety, angle) = positionOffset.Value;
                    // NaN in any of the three values counts as not found: PerformTest is not
                    // changed here, and the run stops only if WireRecognitionResult requests it.
                    if (double.IsNaN(pixeloffsetx) || double.IsNaN(pixeloffsety) || double.IsNaN(angle))
                    {
                        testImageProcessingPosition.ImageProcessingMessage = "Object not found with selected algorithm.";
                        if (this.WireRecognitionResult == ENWireRecognitionResult.StopAutomationIfWireNotFound)
                        {
                            throw new RunAutomationException("Image detection failed. Object not found and stop automation if not found is enabled.", AutomationApplicationErrors.StopRequested);
                        }
                    }
                    else
                    {
                        FormatterLengthToUserPreference formatterLength = new FormatterLengthToUserPreference();
                        FormatterAngleToUserPreference formatterAngle = new FormatterAngleToUserPreference();
                        this.SetLogAutomationMessage($"Pixel offset x: {pixeloffsetx:F1}, pixel offset y: {pixeloffsety:F1}");
                        this.SetLogAutomationMessage($"Pixel size x: {formatterLength.Convert(pixelSizeX, typeof(string), null, UnitLengthPreset.Culture)} [µm], pixel size y: {formatterLength.Convert(pixelSizeY, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.UnitInBrackets}");
                        // Pixels times pixel size gives the stage distance per axis; example: 12
                        // px × 3.5 gives 42.
                        var dx = pixeloffsetx * pixelSizeX;
                        var dy = pixeloffsety * pixelSizeY;
                        this.SetLogAutomationMessage($"dx: {formatterLength.Convert(dx, typeof(string), null, UnitLengthPreset.Culture)}, dy: {formatterLength.Convert(dy, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.UnitInBrackets}, angle: {formatterAngle.Convert(angle, typeof(string), null, UnitAnglePreset.Culture)} {UnitAnglePreset.UnitInBrackets}.");
                        testImageProcessingPosition.PerformTest = true;
                        testImageProcessingPosition.DistX = dx;
                        testImageProcessingPosition.DistY = dy;
                        // The angle is kept in image terms; MoveToSafeTestPoint and
                        // MoveToTestPoint convert it through CalculateTestPosition.
                        testImageProcessingPosition.HookAngle = angle;
                    }
                }

                // Shows the updated record, or the not-found message, in the monitor window.
                runSettings.ShowImageProcessingResultInMonitorWindow(testImageProcessingPosition);

                this.ClearIndexedAutomationEntry();
                imageprocessingstopwatch.Stop();
                this.SetRunAutomationMessage($"ELAPSED => Execute image detection {testImageProcessingPosition.Designation}. Total PR Time: {imageprocessingstopwatch.ElapsedMilliseconds} [ms]");
            }
        }

        private void VerifyProgrammedToolToCameraOffset(ITester tester, Position movpos)
        {
            // Get the correct tool to camera offset
            if (this.ProgrammedToolToCameraOffset == null)
            {
                // Filled only once; the offset is asked for the entry's StagePosition and the
                // reported serial number is stored.
                var offset = TesterServices.GetToolToCameraOffset(tester, this.SensorSerialNr, this.SensorType, this.ForceRange, this.StagePosition, movpos, true, out var serialnr);
                this.SensorSerialNr = serialnr;
                this.ProgrammedToolToCameraOffset = offset;
            }
        }

        public void MoveToStagePosition(Position movpos, StagePosition stagePos)
        {
            var tester = this.GetTester();
            var runSettings = this.GetActiveRunSettings();

            this.VerifySensor();
            this.VerifyProgrammedToolToCameraOffset(tester, movpos);

            // Does nothing when the tester is already at the target stage, apart from the sensor
            // and offset checks above.
            if (tester.CurrentStagePosition != stagePos)
            {
                if (stagePos == StagePosition.StagePositionTool)
                {
                    AutomationLogging.LogAutomation($"Move to tool position");
                    // Returns to the remembered tool position when there is one; otherwise it goes
                    // to movpos at the run's safe Z height.
                    var pos = this.rememberToolPosition ?? new Position(movpos) { z = runSettings.SafeZHeight };
                    tester.SetStagePositionRestoreOnError(stagePos, () =>
                    {
                        // Concentricity correction is applied only on the move back to the tool.
                        tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(pos) { ApplyConcentricityCorrection = true }, runSettings.MaxSpeed, runSettings.SafeZHeight, false, null);
                    });
                }
                else
                {
                    AutomationLogging.LogAutomation($"Moving to stage position: {stagePos}");
                    if (tester.IsAtToolPosition)
                    {
                        // Saves the tool position before leaving, so the return move can restore
                        // it.
                        this.rememberToolPosition = tester.GetPosition(true, true);
                    }

                    // The camera target is movpos combined with the programmed offset through
                    // Position.AddOffset; the P axis is held still during this move.
                    Position mov = Position.AddOffset(movpos, this.ProgrammedToolToCameraOffset);
                    tester.SetStagePositionRestoreOnError(stagePos, () =>
                    {
                        // SetStagePositionRestoreOnError wraps the move, so the stage switch and
                        // the move go together.
                        tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(mov) { ApplyConcentricityCorrection = false, MoveP = false }, movpos, runSettings.MaxSpeed, runSettings.SafeZHeight, true, null);
                    });
                }
            }
        }

        public bool IsAnalyzed(bool ignorerotation, double teachedangle)
        {
            // IgnoreRotation alone is enough; otherwise a taught angle other than NaN is required.
            if (ignorerotation == true)
            {
                return true;
            }

            if (double.IsNaN(teachedangle))
            {
                return false;
            }

            return true;
        }

        public void MoveToStagePositionStartPoint(StagePosition stagePos, IndexedAutomationEntry indexedentry)
        {
            var runSettings = this.GetActiveRunSettings();
            // The start position is computed with the tool-to-camera difference turned off, and
            // the stage move happens inside the same scope.
            runSettings.TemporarilyDisableUseToolToCameraDifference(() =>
            {
                var automationStartPoint = this.CalculateStartPosition(indexedentry, false);
                this.MoveToStagePosition(automationStartPoint, stagePos);
            });
        }

        public void MoveToStagePositionTestPoint(StagePosition stagePos, IndexedAutomationEntry indexedentry)
        {
            // Targets the nominal object mark, with z correction applied when the target stage is
            // the tool.
            var testPoint = this.CalculateTestPosition(0, 0, 0, indexedentry, stagePos, false);
            this.MoveToStagePosition(testPoint, stagePos);
        }

        public Window GetTestImageProcessingEditWindow(Window parent, IndexedAutomationEntry indexedentry)
        {
            if (indexedentry != null)
            {
                // Finds the indexed entry that holds the fiducial for this one, and records it
                // only if its item is a SetFiducialEntry.
                var tt = FindFiducialHelpers.FindIndexedEntryWithFiducialFromIndexedEntry(indexedentry, false);
                if (tt != null)
                {
                    this.StartPointSetFiducial = tt.Item as SetFiducialEntry;
                }
            }

            // The editor's view model works on this same entry instance, not on a copy.
            return new ViewTestImageProcessingEditor(new ViewModelTestImageProcessingEditor(this, indexedentry));
        }
    }
}
