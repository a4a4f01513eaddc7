/*
 * Runs an automation step that photographs a target with one of the stage cameras, analyses the
 * picture with a configurable image-processing program, and then moves the tool to a test point
 * derived from the result before running the inherited test. The entry stores a start point and an
 * end offset. The test point lies a chosen percentage along that segment, shifted by the measured
 * offsets and rotated by a quadrant- and direction-dependent angle. ExecImageDetect writes the
 * measured offsets, angle and PerformTest flag into the parent's position record for this entry's
 * list index, and Execute and MoveToTestPoint later read that same record. Action runs load,
 * detect and move in that order, and the static Latest* values seed new entries.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Serialization;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using AutomationModel.Services;
using AutomationModel.Views;
using AutomationModel.ViewModels;

namespace AutomationModel
{
    /// <summary>
    /// Public read-write properties are XML-serialized, while the [XmlIgnore] members are either
    /// derived or fixed. Most setters write the backing field and raise a change notification only
    /// when the new value differs, so assigning an equal value is silent.
    /// </summary>
    [Serializable]
    public class TestImageProcessingEntry : TestEntry, IAutomationEntryWithPosition, IContainsImagingProcessData, IToolToCameraProvider
    {
        private bool _highSpeedMove = true;
        private bool _clockWise = true;
        /// <summary>
        /// Starts as NaN rather than 0 and keeps that value until TeachedAngle is assigned.
        /// </summary>
        private double _teachedAngle = double.NaN;
        
        /// <summary>
        /// These two Position instances are never replaced. The StartPoint and EndPoint setters
        /// copy coordinates into them, so a reference taken from either getter stays tied to this
        /// entry, and changes made through it raise no notification.
        /// </summary>
        private Position _startPoint = new Position();
        /// <summary>
        /// Holds an offset relative to StartPoint, not an absolute location. CalculatedEndPoint,
        /// Position and GetVisualisation all add it to the start point.
        /// </summary>
        private Position _endPoint = new Position();
        private double _wireLength;
        StagePosition _stagePosition = StagePosition.LowerPosition;
        /// <summary>
        /// Percentage of the way from the start point to the end point where the test happens. The
        /// default of 50 targets the midpoint.
        /// </summary>
        private double _distanceFromStartPointAsPercentage = 50;
        private bool _isRelativeMove;
        private bool _wireDetectMode;
        private bool _setEndPoint;
        private ENTestQuadrant _testQuadrant;
        private ENWireRecognitionResult _wireRecognitionResult;
        private double _distanceFrom;
        private double _zHeightFromTestPoint;
        private double _safeZheight;
        /// <summary>
        /// The sensor type is kept as an assembly-qualified name string so that it serializes as
        /// plain text. SensorType turns it back into a Type.
        /// </summary>
        private string _sensorTypeString = typeof(IShearSensor).AssemblyQualifiedName;
        public static string HalconPath { get; set; }

        /// <summary>
        /// Static defaults shared by every instance. They are read only by the constructor that
        /// takes uselatestsettings, and only when that argument is true.
        /// </summary>
        public static byte[] LatestExposureParameters = null;
        public static StagePosition LatestStagePosition = StagePosition.LowerPosition;
        public static Position LatestEndPoint = null;
        public static double LatestZHeight = 0;
        public static double LatestSafeZHeight = 0;
        public static double LatestDistancePercentage = 0;
        public static double LatestDistanceFrom = 0;
        public static AutoHookParameters LatestAutohookSettings = null;
        public static double LatestWireLength = 0;
        public static byte[] LatestImagingProcessing = null;
        public static bool LatestAutoFocus = false;
        public static bool LatestWireDetectMode = false;
        public static ENTestQuadrant LatestTestQuadrant = ENTestQuadrant.A;
        public static bool LatestClockWise = true;
        public static double LatestTeachedAngle = double.NaN;

        private byte[] _imageProcessingProgram;
        private bool _autoFocus;
        private bool _ignoreRotation;
        private string _sensorSerialNr;
        private double _ForceRange;
        /// <summary>
        /// The tool-side position recorded when MoveToStagePosition leaves the tool position for a
        /// camera. It is used as the return target when moving back to StagePosition.NotRelevant.
        /// </summary>
        private Position rememberToolPosition;

        public TestImageProcessingEntry()
        {
            CommandType = AutomationCommandType.TestImageProcessing; //Test with imaging proceesing
        }

        /// <summary>
        /// With uselatestsettings false, this behaves exactly like the parameterless constructor.
        /// </summary>
        public TestImageProcessingEntry(bool uselatestsettings): this()
        {
            if (uselatestsettings)
            {
                // A null static value leaves ExposureParameters at its own default instead of
                // copying null.
                if (LatestExposureParameters != null) { this.ExposureParameters = LatestExposureParameters; }
                // NotRelevant is skipped, so a new entry keeps a concrete camera position
                // (LowerPosition by default) rather than the tool position.
                if (LatestStagePosition != StagePosition.NotRelevant) { this.StagePosition = LatestStagePosition; }
                // A null LatestEndPoint does not null the field. The EndPoint setter zeroes the
                // existing offset instead.
                this.EndPoint = LatestEndPoint;
                this.ZHeightFromTestPoint = LatestZHeight;
                this.SafeZheight = LatestSafeZHeight;
                // LatestDistancePercentage starts at 0, so unless it has been assigned, this
                // overrides the field default of 50 and places the test at the start point.
                this.DistanceFromStartPointAsPercentage = LatestDistancePercentage;
                this.DistanceFrom = LatestDistanceFrom;
                this.ImageProcessingProgram = LatestImagingProcessing;
                this.WireLength = LatestWireLength;
                this.AutoFocus = LatestAutoFocus;
                this.WireDetectMode = LatestWireDetectMode;
                this.TestQuadrant = LatestTestQuadrant;
                this.ClockWise = LatestClockWise;
                this.IgnoreRotation = IgnoreRotation;
            }
            
        }

        /// <summary>
        /// The StartPoint and EndPoint setters copy coordinates, so the copy does not share
        /// Position instances with the original. The ExposureParameters and ImageProcessingProgram
        /// arrays are assigned by reference.
        /// </summary>
        public TestImageProcessingEntry(TestImageProcessingEntry original) : this()
        {
            CommandType = AutomationCommandType.TestImageProcessing;
            this.IsRelativeMove = original.IsRelativeMove;
            this.StartPoint = original.StartPoint;
            this.EndPoint = original.EndPoint;
            this.DistanceFromStartPointAsPercentage = original.DistanceFromStartPointAsPercentage;
            this.DistanceFrom = original.DistanceFrom;
            this.ZHeightFromTestPoint = original.ZHeightFromTestPoint;
            this.SafeZheight = original.SafeZheight;
            // StagePosition must be copied before the three sensor fields below. Its setter clears
            // SensorSerialNr, ForceRange and ProgrammedToolToCameraOffset whenever the value
            // changes, so the reverse order would wipe the copied values.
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
        }

        [XmlIgnore]
        public override string TypeName { get { return Resources.Test_image_processing; } }

        [XmlIgnore]
        public bool SupportEditAction { get { return true; } }

        [XmlIgnore]
        public bool SupportEditMove { get { return true; } }

        [XmlIgnore]
        public bool SupportEditRefresh { get { return true; } }

        [XmlIgnore]
        public bool SupportEditTeach { get { return true; } }
        
        /// <summary>
        /// Chooses between settings.MaxSpeed and settings.LowSpeed in Execute, MoveTo and
        /// MoveToTestPoint.
        /// </summary>
        public bool HighSpeedMove
        {
            get { return _highSpeedMove; }
            set
            {
                if (_highSpeedMove != value)
                {
                    _highSpeedMove = value;
                    OnPropertyChanged("HighSpeedMove");
                }
            }
        }        

        /// <summary>
        /// Resolves StartPoint through CalculateMovementPosition, honouring IsRelativeMove, so that
        /// all later geometry works in the resolved coordinates.
        /// </summary>
        [XmlIgnore]
        public Position CalculatedStartPoint
        {
            get
            {
                if (this.StartPoint == null)
                {
                    return null;
                }

                return CalculateMovementPosition(StartPoint, IsRelativeMove, false);
            }
        }

        /// <summary>
        /// EndPoint is an offset, so it is first added to StartPoint and then resolved. For
        /// example, start x=10, y=20 with offset x=5, y=0 gives x=15, y=20 before resolution.
        /// </summary>
        [XmlIgnore]
        public Position CalculatedEndPoint
        {
            get
            {
                if (this.StartPoint == null || this.EndPoint == null)
                {
                    return null;
                }

                return CalculateMovementPosition(AddPosition(this.StartPoint, this.EndPoint), IsRelativeMove, false);
            }
        }

        /// <summary>
        /// Always false, and assignments are discarded. The value is passed to every GotoPosition
        /// call made by this entry.
        /// </summary>
        [XmlIgnore]
        public bool Spread
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Always false, and assignments are discarded. Like Spread, it is only forwarded to the
        /// movement services.
        /// </summary>
        [XmlIgnore]
        public bool HomePAxis
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Exposes whichever point is being edited, chosen by SetEndPoint. When the end point is
        /// edited, the getter returns the absolute end (start plus offset) and the setter converts
        /// an absolute value back into an offset.
        /// </summary>
        [XmlIgnore]
        public Position Position
        {
            get
            {
                return this.SetEndPoint ? AddPosition(this.StartPoint, this.EndPoint) : this.StartPoint;
            }
            set
            {
                if (this.SetEndPoint)
                {
                    var p = this.StartPoint;
                    if (this.EndPoint == null)
                    {
                        this.EndPoint = new Position();
                    }

                    // Converts back to an offset: with start x=10 and an incoming absolute x=15,
                    // EndPoint.x becomes 5. The coordinates are written directly, so no EndPoint
                    // change notification is raised.
                    this.EndPoint.x = value.x - p.x;
                    this.EndPoint.y = value.y - p.y;
                    this.EndPoint.z = value.z - p.z;
                    this.EndPoint.p = value.p - p.p;                    
                }
                else
                {
                    // Writes straight into the StartPoint instance, so this path raises no
                    // StartPoint notification either.
                    this.StartPoint.x = value.x;
                    this.StartPoint.y = value.y;
                    this.StartPoint.z = value.z;
                    this.StartPoint.p = value.p;       
                }
            }
        }

        /// <summary>
        /// Combines the x, y and z of the percentage-scaled start-to-end vector with the resolved
        /// start rotation. Any missing point makes it null.
        /// </summary>
        [XmlIgnore]
        private Position BaseTestVector
        {
            get
            {

                if (this.StartPoint == null || this.EndPoint == null)
                {
                    return null;
                }


                if (this.CalculatedStartPoint == null || this.CalculatedEndPoint == null)
                {
                    return null;
                }

                var v = this.CalculateStartPointToEndPointVector();

                if (v == null)
                {
                    return null;
                }

                return new Position()
                {
                    x = v.x,
                    y = v.y,
                    z = v.z,
                    p = this.CalculatedStartPoint.p
                };
            }
        }

        /// <summary>
        /// Type.GetType returns null when the stored name cannot be resolved. The setter reads
        /// value.AssemblyQualifiedName, so it needs a non-null Type.
        /// </summary>
        [XmlIgnore]
        public Type SensorType
        {
            get
            {
                return Type.GetType(SensorTypeString);
            }
            set
            {
                if (SensorTypeString != value.AssemblyQualifiedName)
                {
                    SensorTypeString = value.AssemblyQualifiedName;
                    OnPropertyChanged("SensorType");
                }
            }
        }


        /// <summary>
        /// Derived from TestQuadrant: it is true only for quadrant B. For that reason the
        /// TestQuadrant setter also raises a BlueDirection notification.
        /// </summary>
        [XmlIgnore]
        public bool? BlueDirection
        {
            get {return new bool?(TestQuadrant == ENTestQuadrant.B);}
        }

        /// <summary>
        /// Set by ExecImageDetect to DistanceFrom divided by the horizontal pixel size. For
        /// example, DistanceFrom 100 with a pixel size of 2 gives 50.
        /// </summary>
        [XmlIgnore]
        public double PixelDist { get; set; }

        public Position StartPoint
        {
            get { return _startPoint; }
            set
            {
                // Null never clears the reference. It zeroes the existing instance instead, and
                // notifies only if the point was not already equal to an all-zero Position.
                if (value == null)
                {
                    if (!_startPoint.Equals(new Position()))
                    {
                        _startPoint.x = 0;
                        _startPoint.y = 0;
                        _startPoint.z = 0;
                        _startPoint.p = 0;
                        OnPropertyChanged("StartPoint");
                    }
                }
                else
                {
                    // Change detection relies on Position.Equals. Coordinates are copied one by
                    // one so that the field keeps its own instance.
                    if (!value.Equals(_startPoint))
                    {
                        _startPoint.x = value.x;
                        _startPoint.y = value.y;
                        _startPoint.z = value.z;
                        _startPoint.p = value.p;
                        OnPropertyChanged("StartPoint");
                    }
                }
                
            }
        }

        public Position EndPoint
        {
            get { return _endPoint; }
            set
            {
                // Same rules as StartPoint: null zeroes the offset in place, and any other value
                // is copied coordinate by coordinate.
                if (value == null)
                {
                    if (!_endPoint.Equals(new Position()))
                    {
                        _endPoint.x = 0;
                        _endPoint.y = 0;
                        _endPoint.z = 0;
                        _endPoint.p = 0;
                        OnPropertyChanged("EndPoint");
                    }                    
                }
                else
                {
                    if (!value.Equals(_endPoint))
                    {
                        _endPoint.x = value.x;
                        _endPoint.y = value.y;
                        _endPoint.z = value.z;
                        _endPoint.p = value.p;
                        OnPropertyChanged("EndPoint");
                    }
                }
            }
        }

        public double WireLength
        {
            get { return _wireLength; }
            set
            {
                if (_wireLength != value)
                {
                    _wireLength = value;
                    OnPropertyChanged("WireLength");
                }
            }
        }

        /// <summary>
        /// Opaque camera settings applied by ExecImageDetect before the picture is taken. When the
        /// value is null the camera keeps its current exposure.
        /// </summary>
        public byte[] ExposureParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Changing the camera position invalidates the cached sensor serial number, force range
        /// and tool-to-camera offset. This makes MoveToStagePosition read them again from the
        /// active sensor assembly for the new camera.
        /// </summary>
        public StagePosition StagePosition
        {
            get { return _stagePosition; }
            set 
            { 
                if (value != _stagePosition) 
                {
                    _stagePosition = value;
                    this.SensorSerialNr = null;
                    this.ForceRange = 0.0;
                    this.ProgrammedToolToCameraOffset = null;
                    OnPropertyChanged("StagePosition"); 
                } 
            }
        }

        public bool IsRelativeMove
        {
            get { return _isRelativeMove; }
            set
            {
                if (_isRelativeMove != value)
                {
                    _isRelativeMove = value;
                    OnPropertyChanged("IsRelativeMove");
                }
            }
        }

        /// <summary>
        /// Switches CalculateTestPosition to the segment-based test point with quadrant and
        /// direction angle corrections. Execute also uses it to force autohook on during the test.
        /// </summary>
        public bool WireDetectMode
        {
            get { return _wireDetectMode; }
            set
            {
                if (_wireDetectMode != value)
                {
                    _wireDetectMode = value;
                    if (_wireDetectMode && this.EndPoint == null)
                    {
                        this.EndPoint = new Position();
                    }
                    OnPropertyChanged("WireDetectMode");
                }
            }
        }

        /// <summary>
        /// Selects which point the Position property reads and writes: the start point when false,
        /// the absolute end point when true.
        /// </summary>
        public bool SetEndPoint
        {
            get { return _setEndPoint; }
            set
            {
                if (_setEndPoint != value)
                {
                    _setEndPoint = value;
                    OnPropertyChanged("SetEndPoint");
                }
            }
        }

        public ENTestQuadrant TestQuadrant
        {
            get
            {
                return _testQuadrant;
            }
            set
            {
                if (_testQuadrant != value)
                {
                    _testQuadrant = value;
                    OnPropertyChanged("TestQuadrant");
                    OnPropertyChanged("BlueDirection");
                }
            }
            
        }

        /// <summary>
        /// In wire-detect mode, false adds 180 degrees to the computed test angle. Execute also
        /// passes the value into the autohook rotation flag.
        /// </summary>
        public bool ClockWise
        {
            get { return _clockWise; }
            set
            {
                if (_clockWise != value)
                {
                    _clockWise = value;
                    OnPropertyChanged("ClockWise");
                }
            }
        }

        public double TeachedAngle
        {
            get { return _teachedAngle; }
            set
            {
                if (_teachedAngle != value)
                {
                    _teachedAngle = value;
                    OnPropertyChanged("TeachedAngle");
                }
            }
        }

        /// <summary>
        /// When the value is StopAutomationIfWireNotFound, a failed detection in ExecImageDetect
        /// throws. Any other value lets automation continue.
        /// </summary>
        public ENWireRecognitionResult WireRecognitionResult
        {
            get { return _wireRecognitionResult; }
            set
            {
                if (value != _wireRecognitionResult)
                {
                    _wireRecognitionResult = value;
                    OnPropertyChanged("WireRecognitionResult");
                }
            }
        }

        /// <summary>
        /// Interpreted as 0 to 100 along the segment by CalculateStartPointToEndPointVector. Values
        /// outside that range extrapolate beyond the two points rather than being rejected.
        /// </summary>
        public double DistanceFromStartPointAsPercentage
        {
            get { return _distanceFromStartPointAsPercentage; }
            set
            {
                if (_distanceFromStartPointAsPercentage != value)
                {
                    _distanceFromStartPointAsPercentage = value;
                    OnPropertyChanged("DistanceFromStartPointAsPercentage");
                }
            }
        }

        /// <summary>
        /// Converted into a pixel count stored in PixelDist before the image analysis runs.
        /// </summary>
        public double DistanceFrom
        {
            get { return _distanceFrom; }
            set
            {
                if (_distanceFrom != value)
                {
                    _distanceFrom = value;
                    OnPropertyChanged("DistanceFrom");
                }
            }
        }

        /// <summary>
        /// Subtracted from the z coordinate of every test position that CalculateTestPosition
        /// produces.
        /// </summary>
        public double ZHeightFromTestPoint
        {
            get { return _zHeightFromTestPoint; }
            set
            {
                if (_zHeightFromTestPoint != value)
                {
                    _zHeightFromTestPoint = value;
                    OnPropertyChanged("ZHeightFromTestPoint");
                }
            }
        }

        /// <summary>
        /// Execute builds its approach position by subtracting this from the test position's z. For
        /// example, test z=3 with SafeZheight 2 gives an approach z of 1.
        /// </summary>
        public double SafeZheight
        {
            get { return _safeZheight; }
            set
            {
                if (_safeZheight != value)
                {
                    _safeZheight = value;
                    OnPropertyChanged("SafeZheight");
                }
            }
        }

        public byte[] ImageProcessingProgram
        {
            get
            {
                return _imageProcessingProgram;
            }
            set
            {
                // Although named oldProgram, this holds the incoming value.
                var oldProgram = value;

                if (oldProgram == null)
                {
                    if (_imageProcessingProgram != null)
                    {
                        _imageProcessingProgram = null;
                        OnPropertyChanged("ImageProcessingProgram");
                    }
                }
                else
                {
                    if (_imageProcessingProgram == null)
                    {
                        _imageProcessingProgram = value;
                        OnPropertyChanged("ImageProcessingProgram");
                    }
                    else if (!oldProgram.SequenceEqual(_imageProcessingProgram))
                    {
                        _imageProcessingProgram = oldProgram;
                        OnPropertyChanged("ImageProcessingProgram");
                    }
                }
            }
        }

        /// <summary>
        /// When true, ExecImageDetect runs an unconditional focus search on the camera before
        /// taking the picture.
        /// </summary>
        public bool AutoFocus 
        { 
            get
            {
                return _autoFocus;
            }
            set
            {
                if (_autoFocus != value)
                {
                    _autoFocus = value;
                    OnPropertyChanged("AutoFocus");
                }
            }
        }

        /// <summary>
        /// Cached tool-to-camera offset. MoveToStagePosition fills it when it is missing, and the
        /// StagePosition setter clears it. GetToolToCameraOffset prefers it over a live lookup.
        /// </summary>
        public BasePELVILIAVector ProgrammedToolToCameraOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Outside wire-detect mode, when true, the test angle comes from StartPoint.p instead of
        /// the measured image angle.
        /// </summary>
        public bool IgnoreRotation
        {
            get { return _ignoreRotation; }
            set
            {
                if (_ignoreRotation != value)
                {
                    _ignoreRotation = value;
                    OnPropertyChanged("IgnoreRotation");
                }
            }
        }

        public string SensorSerialNr
        {
            get {return _sensorSerialNr;}
            set
            {
                if (_sensorSerialNr != value)
                {
                    _sensorSerialNr = value;
                    OnPropertyChanged("SensorSerialNr");
                }
            }
        }

        public string SensorTypeString
        {
            get {return _sensorTypeString;}
            set
            {
                if (_sensorTypeString != value)
                {
                    _sensorTypeString = value;
                    OnPropertyChanged("SensorTypeString");
                }
            }
        }

        public double ForceRange
        {
            get { return _ForceRange; }
            set
            {
                if (_ForceRange != value)
                {
                    _ForceRange = value;
                    OnPropertyChanged("ForceRange");
                }
            }
        }

        public override UIElement GetEditControl()
        {
            return new UserControlEditTestImageProcessingParameters(this, GetChoices());
        }

        /// <summary>
        /// Includes the camera position and the inherited Parameters text.
        /// </summary>
        public override string ToString()
        {
            return "Test with image processing entry, Camera: " + StagePosition + ", " + Parameters();
        }

        /// <summary>
        /// Reads the measured offsets from the parent's record for this entry. It moves to an
        /// approach position above the test point, and only when detection succeeded does it
        /// descend, run the inherited test, and return to the approach position.
        /// </summary>
        public override void Execute(bool safeZHeight = true)
        {
            var settings = GetActiveRunSettings();
            var tester = GetTester();
            var sample = GetSampleDefinition();

            // The parent keys its position records by this entry's list index converted to a
            // string. Reordering the entries therefore changes which record is used.
            var index = this.Parent.AutomationEntries.IndexOf(this).ToString();
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(index);

            // This call runs before the null check, so it takes effect even when the method then
            // returns early.
            Parent.ToolPosition(false);

            if (testImageProcessingPosition == null)
            {
                SetLogAutomationMessage("Test imaging position not available for index " + index + ".");
                return;
            }

            // Combines the stored physical offsets and angle with the entry's own geometry
            // settings.
            var pos = CalculateTestPosition(testImageProcessingPosition.DistX, testImageProcessingPosition.DistY, testImageProcessingPosition.HookAngle);
            var flypos = new Position(pos) { z = pos.z - this.SafeZheight };           
            
            var mvspeed = this.HighSpeedMove ? settings.MaxSpeed : settings.LowSpeed;

         

            TesterServices.GotoPosition(tester, settings, this, flypos, mvspeed, safeZHeight, Spread, HomePAxis, false);


            // PerformTest is set only by a successful ExecImageDetect. Without it, Execute stops
            // after the first move to the approach position.
            if (testImageProcessingPosition != null && testImageProcessingPosition.PerformTest)
            {
                TesterServices.GotoPosition(tester, settings, this, flypos, mvspeed, safeZHeight, Spread, HomePAxis, true);
                TesterServices.GotoPosition(tester, settings, this, pos, mvspeed, safeZHeight, Spread, HomePAxis, true);

                if (WireDetectMode)
                {
                    if (settings.ActiveAutohookParameters == null)
                    {
                        // When no autohook parameters are active, they are borrowed from the
                        // sample's pull method. The assignment stays in settings after this entry
                        // finishes.
                        var testPull = sample.Method as IMethodPull;
                        if (testPull != null)
                        {
                            settings.ActiveAutohookParameters = testPull.AutoHookParameters;
                            settings.ActiveAutohookParameters.EnableRotateClockwise = this.ClockWise;
                        }
                    }

                    if (settings.ActiveAutohookParameters == null)
                    {
                        throw new RunAutomationException("Test with image processing for wiredetect requires autohook to be enabled for the pull test. Please verify the method settings", AutomationApplicationErrors.AutoHookNotAvailable);
                    }

                    // remember
                    var ah = settings.ActiveAutohookParameters.EnableAutoHook;
                    var xy = settings.ActiveAutohookParameters.EnablePositionAlongWire;
                    var z = settings.ActiveAutohookParameters.EnableAutoHookZHeight;
                    var rot = settings.ActiveAutohookParameters.EnableRotateClockwise;
                    
                    settings.ActiveAutohookParameters.EnableAutoHook = true;
                    settings.ActiveAutohookParameters.EnablePositionAlongWire = true;
                    settings.ActiveAutohookParameters.EnableAutoHookZHeight = true;
                    settings.ActiveAutohookParameters.EnableRotateClockwise = this.ClockWise;
                    base.Execute(safeZHeight);

                    settings.ActiveAutohookParameters.EnableAutoHook = ah;
                    settings.ActiveAutohookParameters.EnablePositionAlongWire = xy;
                    settings.ActiveAutohookParameters.EnableAutoHookZHeight = z;
                    settings.ActiveAutohookParameters.EnableRotateClockwise = rot;
                }
                else
                {
                   base.Execute(safeZHeight);                   
                }

                // Lifts back to the approach position after the test, so the next move starts from
                // above the test point.
                TesterServices.GotoPosition(tester, settings, this, flypos, mvspeed, safeZHeight, Spread, HomePAxis, true);      
            }           
        }

        /// <summary>
        /// Interactive run: it loads the position records, measures, restores the tool position if
        /// detection switched cameras, and then moves to the computed test point without testing.
        /// </summary>
        public override void Action()
        {          
            var tester = GetTester();
            var settings = GetActiveRunSettings();
            var oldCameraPosition = tester.CurrentStagePosition;

            Parent.LoadTestImageProcessing();

            ExecImageDetect();
            // ExecImageDetect may move the stage to a camera through MoveToStagePositionTestPoint.
            // Comparing against the saved camera detects that case, so the tool is brought back
            // before moving to the test point.
            if (tester.CurrentStagePosition != oldCameraPosition)
            {
                Parent.ToolPosition(true);               
                TesterServices.UnSpread(tester, settings);             
             }

            MoveToTestPoint();
            settings.CleanupImageProcessWindow();
        }

        /// <summary>
        /// Captures the current position through RefreshPosition and writes it through Position, so
        /// it updates the start point or the end offset depending on SetEndPoint. A null result
        /// leaves the entry unchanged.
        /// </summary>
        public override void Refresh()
        {
            var refreshPos = RefreshPosition(this.IsRelativeMove);

            if (refreshPos != null)
            {
                this.Position = refreshPos;
            }
        }

        /// <summary>
        /// Moves to the point currently being edited (start or absolute end), resolved through
        /// CalculateMovementPosition with the relative flag.
        /// </summary>
        public override void MoveTo()
        {
            var tester = GetTester();
            var settings = GetActiveRunSettings();
            var tocambufferposition = CalculateMovementPosition(this.Position, this.IsRelativeMove, false);

            if (tocambufferposition != null)
            {
                TesterServices.GotoPosition(tester, settings, this,
                    tocambufferposition, this.HighSpeedMove ? settings.MaxSpeed : settings.LowSpeed,
                    true, this.Spread, this.HomePAxis, true);
            }
        }

        /// <summary>
        /// Same target as Execute, but reached in a single move with no approach position and no
        /// test. It does nothing when no record exists for this entry's index.
        /// </summary>
        private void MoveToTestPoint()
        {
            var index = this.Parent.AutomationEntries.IndexOf(this).ToString();
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(index);

            if (testImageProcessingPosition != null)
            {
                var tester = GetTester();
                var settings = GetActiveRunSettings();

                var testPos = CalculateTestPosition(testImageProcessingPosition.DistX, testImageProcessingPosition.DistY, testImageProcessingPosition.HookAngle);

                TesterServices.GotoPosition(tester, settings, this, testPos,
                    this.HighSpeedMove ? settings.MaxSpeed : settings.LowSpeed,
                    true, this.Spread, this.HomePAxis, true);
            }
        }

        /// <summary>
        /// Gets the visualisation.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="parentPosition">The parent position.</param>
        internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            // The segment is drawn from the raw StartPoint and StartPoint plus EndPoint. The
            // arrow, by contrast, uses the resolved start point.
            var p0 = this.StartPoint;
            var p1 = AddPosition(p0, this.EndPoint);            

            var lineControl = new Line()
            {
                X1 = p0.x,
                X2 = p1.x,
                Y1 = p0.y,
                Y2 = p1.y,
                StrokeThickness = 5,
                Stroke = Brushes.DarkRed
            };

            var arrow = new Arrow()
            {
                Stroke = Brushes.Red,
                StrokeThickness = 3,
                X1 = position.x,
                X2 = this.CalculatedStartPoint.x,
                Y1 = position.y,
                Y2 = this.CalculatedStartPoint.y,
                Tag = this,
                HeadHeight = 5,
                HeadWidth = 5,
            };


            var items = new List<FrameworkElement>()
            {
                lineControl,
                arrow
            };

            // CalculatedStartPoint returns a new Position each time, so overwriting p here only
            // affects this local copy, which then gets the rotation of the point being edited.
            var newPos = this.CalculatedStartPoint;
            newPos.p = this.Position.p;

            items.AddRange(base.GetVisualisation(ref newPos, newPos));

            return items;
        }

        /// <summary>
        /// Returns the point being edited (start or absolute end, per SetEndPoint) together with
        /// the relative flag.
        /// </summary>
        public void GetPosition(out Position position, out bool isrelative)
        {
            position = this.Position;
            isrelative = this.IsRelativeMove;
        }

        /// <summary>
        /// Always resolves StartPoint, whatever SetEndPoint is set to.
        /// </summary>
        public void GetAbsolutePosition(out Position position)
        {
            position = CalculateMovementPosition(this.StartPoint, this.IsRelativeMove, false);
        }

        public void SetIsRelative(bool isrelative)
        {
            this.IsRelativeMove = isrelative;
        }

        /// <summary>
        /// The Position setter does not read IsRelativeMove, so setting the flag afterwards does
        /// not change the stored coordinates.
        /// </summary>
        public void SetPosition(Position position, bool isrelative)
        {
            this.Position = position;
            this.IsRelativeMove = isrelative;
        }


        public bool IsContainer()
        {
            return false;
        }

        /// <summary>
        /// Returns null at the tool position, since no camera offset applies there. Otherwise it
        /// uses the cached offset, or else asks the tester for the offset of its current camera
        /// position at calcpos.
        /// </summary>
        public BasePELVILIAVector GetToolToCameraOffset(Position calcpos)
        {
            var tester = this.GetTester();

            if (tester.IsAtToolPosition)
            {
                return null;
            }
            else
            {
                if (this.ProgrammedToolToCameraOffset == null)
                {
                    return tester.GetSensorSpecificOffsetFromToolToCameraAccurate(tester.CurrentStagePosition, calcpos, true);
                }
                else
                {
                    return this.ProgrammedToolToCameraOffset;
                }
            }
        }

        /// <summary>
        /// Adds the sensor-specific tool-to-camera offset for this entry's StagePosition to
        /// CurPosition, keeping the tester's current rotation. It returns null when no serial
        /// number is found, the lookup gives no vector, or CurPosition is null.
        /// </summary>
        public Position CalculateCameraPosition(Position CurPosition, ITester tester)
        {
            var tp = tester.GetPosition();
            var p = CurPosition;
            BasePELVILIAVector vec = null;
            
            var serial = TesterServices.GetSensorSerialNumber(tester, this.SensorSerialNr, this.SensorType, this.ForceRange);
                       
            if (!String.IsNullOrEmpty(serial))
            {                
                vec = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(serial, this.StagePosition, p, true);
            }

            if (vec == null || p == null)
            {
                return null;
            }

            return new Position
            {
                x = p.x + vec.x,
                y = p.y + vec.y,
                z = p.z + vec.z,
                p = tp.p
            };
        }
        
        private BasePELVILIAVector CalculateStartPointToEndPointVector()
        {
            return CalculateStartPointToEndPointVector(DistanceFromStartPointAsPercentage);
        }

        /// <summary>
        /// Returns the resolved start-to-end vector scaled by the percentage. For example, start
        /// (0,0,0) and end (10,20,4) at 50 give (5,10,2), and at 100 give the full vector. It
        /// returns null when either end point is unavailable.
        /// </summary>
        public BasePELVILIAVector CalculateStartPointToEndPointVector(double distanceFromStartPointAsPercentage)
        {
            if (this.CalculatedEndPoint == null)
            {
                return null;
            }

            var startp = this.CalculatedStartPoint;
            var endp = this.CalculatedEndPoint;

            // The z component is the height difference between the end and start points, so the
            // test point follows the height along the segment.
            var vec = new BasePELVILIAVector
            {
                x = endp.x - startp.x,
                y = endp.y - startp.y,
                z = endp.z - startp.z
            };

            double percentinpoint = distanceFromStartPointAsPercentage / 100.0;

            return new BasePELVILIAVector
            {
                x = percentinpoint * vec.x,
                y = percentinpoint * vec.y,
                z = percentinpoint * vec.z
            };
        }

        /// <summary>
        /// Rotates the given angle by 90 degrees, builds a unit direction from it, and scales it by
        /// distancefrom. For example, angle 0 becomes 90 and gives (0,1), so distance 5 yields
        /// (0,5). Angle 90 becomes 180 and yields about (-5,0).
        /// </summary>
        public BaseXYVector CalculateToolToObjectVector(double halconangle, double distancefrom)
        {
            var pullvec = new BaseXYVector();
            var newangle = 0.0;
            newangle = halconangle + 90;

            // At exactly 90 or 270 after the shift, the direction is set to (0,1) directly instead
            // of being computed with Cos and Sin.
            if (newangle == 90 || newangle == 270)
            {
                pullvec.x = 0.0;
                pullvec.y = 1;
            }
            else
            {
                var convertanglefrompitoradius = Math.PI / 180.0; // equal to pi/180.0
                pullvec.x = Math.Cos((newangle * convertanglefrompitoradius));
                pullvec.y = Math.Sin((newangle * convertanglefrompitoradius));
            }



            var pullvecms = new BaseXYVector
            {
                x = distancefrom * pullvec.x,
                y = distancefrom * pullvec.y
            };
            return pullvecms;
        }

        /// <summary>
        /// Atan of y/x gives degrees in the open range -90 to 90, so opposite directions map to the
        /// same angle. For example, (1,1) and (-1,-1) both give 45. A zero x returns 90 instead of
        /// dividing by zero.
        /// </summary>
        public double CalculateAngleFromVector(BaseXYVector vec)
        {
            if (vec.x != 0)
            {
                return SiUnitsBase.DegreesFromRadians(Math.Atan(vec.y / vec.x));
            }
            return 90;
        }

        /// <summary>
        /// Builds the test position and its rotation. Wire-detect mode places the point a
        /// percentage along the segment and corrects the image angle for quadrant, hook and
        /// direction. Otherwise it uses the start point with an optional 180-degree flip for
        /// quadrant B. It returns null when the needed points are unavailable.
        /// </summary>
        public Position CalculateTestPosition(bool wireDetectMode, ENTestQuadrant quadrant, double distanceFrom, double zheightFromTestPoint, bool clockWise, double distfromstartaspercentage, double distx, double disty, double calchalconangle, bool applydistancevector = true)
        {
            Position newPos = null;           
            
            // The measured angle is negated before any correction is applied.
            var newAngle = -1*calchalconangle;

            var by = new FormatterLengthToUserPreference();
            
            if (wireDetectMode)
            {
                Trace.WriteLine(string.Format("Quadrant: {0}, angle found by Halcon: {1}", quadrant, calchalconangle));

                // Both sign branches do the same thing: for any quadrant other than B, 180 is
                // added. C# % keeps the sign of the left operand, so results can be negative.
                if (calchalconangle >= 0)
                {
                    if (quadrant != ENTestQuadrant.B)
                    {
                        newAngle = (newAngle + 180)%360;
                    }
                    
                }
                
                if (calchalconangle < 0)
                {
                    if (quadrant != ENTestQuadrant.B)
                    {
                        newAngle = (newAngle + 180)%360;
                    }                   
                }
                
                Trace.WriteLine("Angle after quadrant check" + newAngle);
                
                // Example: a measured 30 in quadrant A gives -30, then 150, then 240 here. In
                // quadrant B it gives -30 and then 60. A measured 100 in quadrant B gives -100 and
                // then -10, because the remainder stays negative.
                newAngle = (newAngle + 90)%360; // correction pull angle toward hook
                
                Trace.WriteLine("Angle after pull hook correction" + newAngle);

                // Continuing the example, 240 stays 240 when clockwise and becomes 60 otherwise
                // (420 % 360).
                newAngle = clockWise ? newAngle : (newAngle + 180)%360; // undo correction of 90 degrees for negativ rotation
                
                Trace.WriteLine(string.Format("Angle is {0} after clockwise is {1} correction", newAngle, this.ClockWise));

                // When false, the measured offsets are ignored and only the unshifted point is
                // returned. ExecImageDetect and MoveToStagePositionTestPoint use this, with a zero
                // angle, to position the camera before the picture.
                if (applydistancevector)
                {
                    var pullpos = this.CalculatedStartPoint;
                    var pullvec = CalculateStartPointToEndPointVector(distfromstartaspercentage);

                    if (pullvec != null && pullpos != null)
                    {
                        var testp = new Position()
                            {
                                x = pullpos.x + pullvec.x,
                                y = pullpos.y + pullvec.y,
                                z = pullpos.z + pullvec.z,
                                p = 0
                            };

                        // The two offsets are applied with opposite signs. For example, a point at
                        // (100,50) with distx 2 and disty 3 becomes (98,53).
                        newPos = new Position()
                        {
                            x = testp.x - distx,
                            y = testp.y + disty,
                            z = testp.z - zheightFromTestPoint,
                            p = newAngle
                        };
                    }
                }
                else
                {
                    var pullvec = CalculateStartPointToEndPointVector(distfromstartaspercentage);
                    var pullpos = this.CalculatedStartPoint;

                    if (pullvec != null && pullpos != null)
                    {
                        var testp = new Position()
                        {
                            x = pullpos.x + pullvec.x,
                            y = pullpos.y + pullvec.y,
                            z = pullpos.z + pullvec.z,
                            p = 0
                        };

                        newPos = new Position
                        {
                            x = testp.x,
                            y = testp.y,
                            z = testp.z - zheightFromTestPoint,
                            p = newAngle
                        };
                    }
                }
            }
            else
            {
                // Outside wire-detect mode the point is the resolved start point itself.
                // DistanceFromStartPointAsPercentage plays no part.
                if (IgnoreRotation)
                {
                    // Uses the raw stored rotation of StartPoint rather than the resolved one, so
                    // the measured angle has no effect here.
                    newAngle = this.StartPoint.p;
                    if (quadrant == ENTestQuadrant.B)
                    {
                        newAngle = (newAngle + 180)%360;
                    }
                }
                else
                {
                    if (quadrant == ENTestQuadrant.B)
                    {
                        newAngle = (newAngle + 180) % 360;
                    }
                }
                
                var pullpos = this.CalculatedStartPoint;

                if (pullpos != null)
                {
                    if (applydistancevector)
                    {
                        newPos = new Position
                        {
                            x = pullpos.x - distx,
                            y = pullpos.y + disty,
                            z = pullpos.z - zheightFromTestPoint,
                            p = newAngle
                        };
                    }
                    else
                    {
                        newPos = new Position
                        {
                            x = pullpos.x,
                            y = pullpos.y,
                            z = pullpos.z - this.ZHeightFromTestPoint,
                            p = newAngle
                        };
                    }
                }
            }

            return newPos;
        }

        /// <summary>
        /// Supplies every geometry setting from this entry's own properties, so callers only pass
        /// the measured values.
        /// </summary>
        public Position CalculateTestPosition(double distx, double disty, double calchalconangle, bool applydistancevector = true)
        {
            return CalculateTestPosition(WireDetectMode, TestQuadrant, DistanceFrom,
                    ZHeightFromTestPoint, ClockWise,
                DistanceFromStartPointAsPercentage, distx, disty, calchalconangle, applydistancevector);
        }

        /// <summary>
        /// Takes a picture with this entry's camera, runs the image-processing program on it, and
        /// stores the converted offsets and angle in the parent's record for this entry.
        /// </summary>
        public void ExecImageDetect()
        {
            var index = this.Parent.AutomationEntries.IndexOf(this).ToString();
            var testImageProcessingPosition = this.Parent.GetTestImageProcessingPosition(index);
            var tester = GetTester();
            var settings = GetActiveRunSettings();
            var intf = settings.WireDetect;

            // Before throwing, this marks automation as no longer running on the tester.
            if (intf == null || !intf.CheckIfAvailable())
            {
                
                tester.RunningAutomation = false;
                throw new RunAutomationException("Test with image detection required for this automation, but advanced pattern recognition not enabled or the Halcon license is not valid.", AutomationApplicationErrors.Unknown);                   
            }

            if (testImageProcessingPosition != null)
            {
                SetRunAutomationMessage("Execute image detection for " + index + ".");

                var cam = tester.CameraFromStagePosition(this.StagePosition);
                // Without a camera for the configured stage position, it returns silently and
                // leaves the record unchanged.
                if (cam == null)
                {
                    return;
                }

                // The previous activation state is kept so the camera can be deactivated again
                // only if this method activated it.
                var oldActive = cam.IsActive;
                if (this.ExposureParameters != null)
                {
                    cam.ApplyExposureParameters(this.ExposureParameters);
                }

                if (!cam.IsActive)
                {
                    cam.Activate();
                }

                settings.ShowImageProcessingMonitor(tester, cam);

                var testPos = CalculateTestPosition(0, 0, 0, false);
                // Switching cameras goes through MoveToStagePosition, which adds the
                // tool-to-camera offset. When already at the right camera, it moves straight to
                // the unshifted test point.
                if (tester.CurrentStagePosition != this.StagePosition)
                {
                    MoveToStagePositionTestPoint(this.StagePosition);                  
                }
                else
                {
                    // Only the PELVILIA axes move here. The P axis is left alone so that the image is
                    // taken at the current rotation.
                    TesterServices.GotoPositionWithoutPAxisMovement(tester, settings, this, testPos,
                    settings.MaxSpeed, false, false, false); 
                }

                if (this.AutoFocus)
                {
                    tester.FindFocusUnconditionally(cam, settings.Cancellation);
                }

                // The same file name is reused on every call, so each picture overwrites the
                // previous one.
                var filename = System.IO.Path.Combine(settings.HalconPath, "halcon.png");
                cam.TakePicture(filename);

                double xres, yres;
                cam.GetPixelSizes(out xres, out yres);

                // PixelDist is assigned before the entry is handed to SetDetectionControlSettings,
                // so it reflects this camera's pixel size.
                this.PixelDist = this.DistanceFrom / xres;

                intf.SetDetectionControlSettings(this);
                intf.WireDetect = this.WireDetectMode;

                double distx, disty, msangle;
                // Returns pixel offsets and an angle, with NaN marking that nothing was found.
                intf.Analysis(filename, this.ImageProcessingProgram, out distx, out disty, out msangle);

                // On failure only the message is set. PerformTest, DistX, DistY and HookAngle keep
                // their previous values.
                if (Double.IsNaN(distx) || Double.IsNaN(disty) || Double.IsNaN(msangle))
                {
                        testImageProcessingPosition.ImageProcessingMessage = "Object not found with selected algorithm.";

                    if (this.WireRecognitionResult == ENWireRecognitionResult.StopAutomationIfWireNotFound)
                    {
                        throw new RunAutomationException("Image detection failed. Object not found and stop automation if not found is enabled.", AutomationApplicationErrors.StopRequested);
                    }                    
                }
                else
                {
                    var by = new FormatterLengthToUserPreference();
                    var anglebyhalcon = new FormatterAngleToUserPreference();



                    SetLogAutomationMessage(string.Format("Pixel offset x: {0:F1}, pixel offset y: {1:F1}", distx, disty));
                    SetLogAutomationMessage(string.Format("Pixel size x: {0} [µm], pixel size y: {1} {2}",
                                                            by.Convert(xres, typeof(string), null, UnitLengthPreset.Culture),
                                                            by.Convert(yres, typeof(string), null, UnitLengthPreset.Culture),
                                                                       UnitLengthPreset.UnitInBrackets));

                    // Converts pixels to physical lengths per axis. For example, 12 pixels with a
                    // pixel size of 2.5 gives 30.
                    var dx = distx * xres;
                    var dy = disty * yres;

                    SetLogAutomationMessage(string.Format("dx: {0}, dy: {1} {2}, angle: {3} {4}.",
                        by.Convert(dx, typeof(string), null, UnitLengthPreset.Culture),
                        by.Convert(dy, typeof(string), null, UnitLengthPreset.Culture),
                        UnitLengthPreset.UnitInBrackets,
                        anglebyhalcon.Convert(msangle, typeof(string), null, UnitAnglePreset.Culture),
                        UnitAnglePreset.UnitInBrackets
                        ));

                    //save measurement in position list
                    testImageProcessingPosition.PerformTest = true;
                    // These values are what Execute and MoveToTestPoint later pass to
                    // CalculateTestPosition.
                    testImageProcessingPosition.DistX = dx;
                    testImageProcessingPosition.DistY = dy;
                    testImageProcessingPosition.HookAngle = msangle;
                }

                settings.ShowImageProcessingResultInMonitorWindow(testImageProcessingPosition);

                // Deactivated only if the camera was inactive before this method ran. An already
                // active camera stays active.
                if (!oldActive)
                {
                    cam.DeActivate();
                }

                SetRunAutomationMessage("Performed execute image detection for " + index + ".");
            }
        }

        /// <summary>
        /// Moves so that the chosen camera, or the tool for NotRelevant, is over movpos, and
        /// records the new stage position on the tester. It does nothing when the tester is already
        /// there.
        /// </summary>
        public void MoveToStagePosition(Position movpos, StagePosition stagePos)
        {
            var tester = this.GetTester();
            var settings = this.GetActiveRunSettings();           

            if (tester.CurrentStagePosition != stagePos)
            {
                if (stagePos == StagePosition.NotRelevant)
                {
                    AutomationLogging.LogAutomation("Move to tool position");
                    var mvpos = this.rememberToolPosition;
                    if (mvpos == null)
                    {
                        // With no remembered tool position, the tool goes to movpos at the
                        // configured safe z height.
                        mvpos = new Position(movpos) {z = settings.SafeZHeight};     
                    }
                    
                    tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(mvpos), settings.MaxSpeed, settings.SafeZHeight);
                    tester.SetStagePosition(StagePosition.NotRelevant);                            
                    return;                    
                }

                AutomationLogging.LogAutomation(string.Format("Moving to stage position: {0}", stagePos));
                // The current coordinates are stored only when leaving the tool position, so a
                // camera-to-camera switch keeps the earlier tool position.
                if (tester.IsAtToolPosition)
                {
                    this.rememberToolPosition = tester.GetPosition();
                }

                var sensassembly = tester.CurrentlyActiveSensorAssembly;
                // Without an active sensor assembly, it returns without moving or changing the
                // stage position.
                if (sensassembly == null)
                {
                    return;
                }
                
                // The cache is refilled when either the offset or the serial number is missing.
                // The serial number is read first because the offset lookup needs it.
                if (this.ProgrammedToolToCameraOffset == null || this.SensorSerialNr == null)
                {
                    this.SensorSerialNr = sensassembly.GetSensorSerialNumber();
                    this.ProgrammedToolToCameraOffset = tester.GetSensorSpecificOffsetFromToolToCameraAccurate(this.SensorSerialNr, this.StagePosition, movpos, true);
                    this.ForceRange = sensassembly.GetForceRange();
                   this.SensorType = sensassembly.GetSensorType();
                }                      
               
                // Adds the camera offset to the target. For example, movpos (10,10,0) with offset
                // (30,-5,2) gives (40,5,2).
                var pos = AutomationEntry.AddPosition(movpos, new Position(this.ProgrammedToolToCameraOffset)); 	   

                // MoveP is false, so the stage keeps its current rotation during the camera move.
                tester.GotoPositionWithFlyHeight(new PositionWithEnabledAxes(pos){MoveP = false}, movpos, settings.MaxSpeed, settings.SafeZHeight, true);
                tester.SetStagePosition(stagePos);                
            }
        }

        public void MoveToStagePositionStartPoint(StagePosition stagePos)
        {
            var pos = CalculatedStartPoint;
            MoveToStagePosition(pos, stagePos);
        }

        /// <summary>
        /// Targets the unshifted test point with a zero angle, before any measured offsets are
        /// known.
        /// </summary>
        public void MoveToStagePositionTestPoint(StagePosition stagePos)
        {
            var testPos = CalculateTestPosition(0, 0, 0, false);
            MoveToStagePosition(testPos, stagePos);
        }

        public Window GetTestImageProceddingEditWindow(Window parent)
        {
            // The parent argument is not used.
            return new ViewTestImageProcessingEditor(new ViewModelTestImageProcessingEditor(this));
        }

        public UIElement GetTestQuadrantChoiceControl(IContainTestQuadrant objectwithTestQuadrant = null)
        {
            // Without an explicit object, the control binds to this entry, so it edits this
            // entry's TestQuadrant.
            if (objectwithTestQuadrant == null)
            {
                return new ViewTestQuadrantChoice() { DataContext = this };
            }
            else
            {
                return new ViewTestQuadrantChoice() { DataContext = objectwithTestQuadrant };
            }
        }
    }
}
