/*
 * Models one automation step that moves a test tool to a target found by image processing. It
 * holds the start and end points, the wire-detection settings, the camera exposure and the
 * imaging-program bytes, and reads and writes them as XML. New instances take their starting
 * values from the public static Latest fields, so whatever those fields hold when the
 * parameterless constructor runs becomes the default of the next command. Positions are derived in
 * stages: reading BaseTestVector caches CalculatedStartPoint and CalculatedEndPoint from
 * StartPoint and the EndPoint offset, and CalculateAngle and the CalculateTestPosition methods
 * build on those cached points. The wire-detection edit window receives this same instance, and
 * equality compares the motion and sensor settings one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Windows;
using System.Globalization;
using System.Diagnostics;
using System.Xml.Schema;

using WELRORA.UtilsManaged;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.BridgeInterfaces;

namespace WELRORA.AutomationImpl
{
  /// <summary>
  /// Each setter that writes a backing field raises change notification only when the new value
  /// differs from the stored one, so assigning an unchanged value is silent; doubles and flags are
  /// compared with exact equality.
  /// </summary>
  public class TestImageProcessing
      : TestCommandParameters, ITestImageDetection, IAutomationCommandWithIsRelative,
        IContainsImagingProcessData, IEquatable<TestImageProcessing>
  {
    /// <summary>
    /// Null means no sensor type is set; WriteXml then leaves the element out, and Equals treats it
    /// as matching only another null.
    /// </summary>
    public System.Type SensorType
    {
      get
      {
        return _SensorType;
      }
      set
      {
        if (_SensorType != value)
        {
          _SensorType = value;
          OnPropertyChanged("SensorType");
        }
      }
    }

    public double ForceRange
    {
      get
      {
        return _ForceRange;
      }

      set
      {
        if (_ForceRange != value)
        {
          _ForceRange = value;
          OnPropertyChanged("ForceRange");
        }
      }
    }

    public double MaxDistance
    {
      get
      {
        return _maxDistance;
      }

      set
      {
        if (_maxDistance != value)
        {
          _maxDistance = value;
          OnPropertyChanged("MaxDistance");
        }
      }
    }

    public double WireLength
    {
      get
      {
        return _wireLength;
      }

      set
      {
        if (_wireLength != value)
        {
          _wireLength = value;
          OnPropertyChanged("WireLength");
        }
      }
    }

    public bool IsRelativeMove
    {
      get
      {
        return _isRelativeMove;
      }

      set
      {
        if (_isRelativeMove != value)
        {
          _isRelativeMove = value;
          OnPropertyChanged("IsRelativeMove");
        }
      }
    }

    public bool HighSpeedMove
    {
      get
      {
        return _highSpeedMove;
      }

      set
      {
        if (_highSpeedMove != value)
        {
          _highSpeedMove = value;
          OnPropertyChanged("HighSpeedMove");
        }
      }
    }

    public bool Spread
    {
      get
      {
        return false;
      }

      set
      {
        //no op
      }
    }

    public bool HomePAxis
    {
      get
      {
        return false;
      }

      set
      {
        //no op
      }
    }

    public bool WireDetectMode
    {
      get
      {
        return _wireDetectMode;
      }

      // Switching wire detection on creates a zero offset EndPoint when none exists, so
      // BaseTestVector and the test-position math have an end point to work from; switching it off
      // leaves EndPoint as it is.
      set
      {
        if (_wireDetectMode != value)
        {
          _wireDetectMode = value;
          if (_wireDetectMode && EndPoint == null)
          {
            EndPoint = new Position();
          }
          OnPropertyChanged("WireDetectMode");
        }
      }
    }

    /// <summary>
    /// Chooses how the Position property maps onto the points: when true, Position is StartPoint
    /// plus the EndPoint offset; when false, Position is StartPoint itself.
    /// </summary>
    public bool SetEndPoint
    {
      get
      {
        return _setEndPoint;
      }

      set
      {
        if (_setEndPoint != value)
        {
          _setEndPoint = value;
          OnPropertyChanged("SetEndPoint");
        }
      }
    }

    /// <summary>
    /// Quadrant B also makes BlueDirection true.
    /// </summary>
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
        }
      }
    }

    public bool ClockWise
    {
      get
      {
        return _clockWise;
      }
      set
      {
        if (_clockWise != value)
        {
          _clockWise = value;
          OnPropertyChanged("ClockWise");
        }
      }
    }

    /// <summary>
    /// StartPoint is an absolute position, while EndPoint is stored as an offset from it, as the
    /// sums in Position and BaseTestVector show.
    /// </summary>
    public Position StartPoint
    {
      get;
      set;
    }

    public Position EndPoint
    {
      get;
      set;
    }

    /// <summary>
    /// Cached copies filled lazily by the BaseTestVector getter; once set, later edits of
    /// StartPoint or EndPoint don't reach them until they are set back to null.
    /// </summary>
    public Position CalculatedStartPoint
    {
      get;
      set;
    }

    public Position CalculatedEndPoint
    {
      get; set;
    }
    public Position Position
    {
      get
      {
        // With SetEndPoint on, the result is a new object that sums each axis, e.g. StartPoint
        // (10, 5, 0, 0) and EndPoint (2, 3, 0, 0) give (12, 8, 0, 0), or null if either point is
        // missing. With it off, the StartPoint object itself is returned, not a copy.
        if (SetEndPoint)
        {
          Position s = StartPoint;
          Position e = EndPoint;
          if ((s == null) || (e == null))
          {
            return null;
          }

          return new Position()
          {
            x = s.x + e.x,
            y = s.y + e.y,
            z = s.z + e.z,
            p = s.p + e.p
          };
        }
        else
        {
          return StartPoint;
        }
      }
      set
      {
        // Writes into the existing point objects rather than replacing them. With SetEndPoint on,
        // the offset becomes value minus StartPoint, e.g. value (12, 8, 0, 0) over StartPoint (10,
        // 5, 0, 0) stores EndPoint (2, 3, 0, 0), and nothing changes while StartPoint is null.
        // With it off, StartPoint is created when missing and takes all four axes of value.
        if (SetEndPoint)
        {
          Position s = StartPoint;
          if (s != null)
          {
            if (EndPoint == null) 
            {
              EndPoint = new Position();
            }

            EndPoint.x = value.x - s.x;
            EndPoint.y = value.y - s.y;
            EndPoint.z = value.z - s.z;
            EndPoint.p = value.p - s.p;
          }
       }
        else
        {
          if (StartPoint == null)
          {
            StartPoint = new Position();
          }

          StartPoint.x = value.x;
          StartPoint.y = value.y;
          StartPoint.z = value.z;
          StartPoint.p = value.p;
        }
      }
    }

    /// <summary>
    /// The vector of the complete test before the distance from start point as percentage is accounted for. 
    /// </summary>
    /// <remarks>The properties below with similar names are dependent-properties, they're calculated off
    /// this property value, so this value is the foundation.</remarks>
    public Position BaseTestVector
    {
      get
      {
        // Both points are needed; without either one the vector is null and the caches stay
        // untouched.
        if ((StartPoint == null) || (EndPoint == null))
        {
          return null;
        }

        Position s = StartPoint;
        Position e = EndPoint;
        // Cached points are set only when null, so the first read fixes them: the start is a copy
        // of StartPoint and the end is StartPoint plus the EndPoint offset.
        if (CalculatedStartPoint == null)
        {
          CalculatedStartPoint = new Position() { x = s.x, y = s.y, z = s.z, p = s.p };
        }

        if (CalculatedEndPoint == null)
        {
          Position p =  new Position()
          {
            x = s.x + e.x,
            y = s.y + e.y,
            z = s.z + e.z,
            p = s.p + e.p
          };
          CalculatedEndPoint = p;
        }

        // The scaled vector carries only x, y and z, so the returned p is StartPoint.p unscaled.
        // Example: StartPoint (0, 0, 0, 15), EndPoint (10, 4, 0, 0) and 50 percent give (5, 2, 0,
        // 15).
        BasePELVILIAVector result = CalculateStartPointToEndPointVector();
        if (result == null)
        {
          return null;
        }

        return new Position()
        {
          x = result.x,
          y = result.y,
          z = result.z,
          p = s.p
        };
      }
    }

    public BasePELVILIAVector ProgrammedToolToCameraOffset
    {
      get;
      set;
    }

    public byte[] ExposureParameters
    {
      get;
      set;
    }

    public string SensorSerialNumber
    {
      get;
      set;
    }

    public WELRORA.SigmaInterfaces.StagePosition StagePosition
    {
      get
      {
        return _stagePosition;
      }

      set
      {
        if (value != _stagePosition)
        {
          _stagePosition = value;
          OnPropertyChanged("StagePosition");
        }
      }
    }

    public ENWireRecognitionResult WireRecognitionResult
    {
      get
      {
        return _wireRecognitionResult;
      }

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
    /// Share of the start-to-end vector used for the test point: 0 puts it at the start and 100 at
    /// the end. Nothing here clamps it, so values outside that range extend or reverse the vector.
    /// </summary>
    public double DistanceFromStartPointAsPercentage
    {
      get
      {
        return _distanceFromStartPointAsPercentage;
      }

      set
      {
        if (_distanceFromStartPointAsPercentage != value)
        {
          _distanceFromStartPointAsPercentage = value;
          OnPropertyChanged("DistanceFromStartPointAsPercentage");
        }
      }
    }
    public double DistanceFrom
    {
      get
      {
        return _distanceFrom;
      }
      set
      {
        if (_distanceFrom != value)
        {
          _distanceFrom = value;
          OnPropertyChanged("DistanceFrom");
        }
      }
    }

    public double ZHeightFromTestPoint
    {
      get
      {
        return _zHeightFromTestPoint;
      }
      set
      {
        if (_zHeightFromTestPoint != value)
        {
          _zHeightFromTestPoint = value;
          OnPropertyChanged("ZHeightFromTestPoint");
        }
      }
    }

    public double SafeZheight
    {
      get
      {
        return _safeZheight;
      }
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
      // Contents are compared with SequenceEqual, so assigning a different array with identical
      // bytes keeps the old array and raises no notification; a switch between null and non-null
      // always counts as a change.
      set
      {
        if (value == null)
        {
          if (_imageProcessingProgram != null)
          {
            _imageProcessingProgram = null;
            OnPropertyChanged("ImageProcessingProgram");
          }
        }
        else if (_imageProcessingProgram == null)
        {
          _imageProcessingProgram = value;
          OnPropertyChanged("ImageProcessingProgram");
        }
        else if (!value.SequenceEqual(_imageProcessingProgram))
        {
          _imageProcessingProgram = value;
          OnPropertyChanged("ImageProcessingProgram");
        }
      }
    }

    public bool? BlueDirection
    {
      get
      {
        // True only when TestQuadrant is B; the getter never yields null.
        return TestQuadrant == ENTestQuadrant.B;
      }
    }

    public double PixelDist
    {
      get;
      set;
    }

    public double TeachedAngle
    {
      get;
      set;
    }

    public bool IgnoreRotation
    {
      get
      {
        return false;
      }
    }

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
          this.OnPropertyChanged("AutoFocus");
        }
      }
    }

    /// <summary>
    /// Operations for the imaging process, name of item is a wire, and value correlates 
    /// to the shape model with associated attributes.
    /// </summary>
    public IDictionary<string, byte[]> ShapeModelDictionary
    {
      get;
      set;
    }

    public static string HalconPath
    {
      get; set;
    }

    public TestImageProcessing()
    {
      
      // Most settings are seeded from the static Latest fields, so values remembered from an
      // earlier command carry over into this one.
      CommandType = ENAutomationCommandTypes.TestImageProcessing;

      // A null remembered exposure leaves ExposureParameters null.
      if (LatestExposureParameters != null)
      {
        ExposureParameters = LatestExposureParameters;
      }

      // NotInStation is not carried over; the stage then stays at the Stage2 default of the
      // backing field.
      if (LatestStagePosition != WELRORA.SigmaInterfaces.StagePosition.NotInStation)
      {
        StagePosition = LatestStagePosition;
      }

      // EndPoint is still null at this point, so it takes LatestEndPoint itself, the same object
      // rather than a copy.
      if (EndPoint == null)
      {
        EndPoint = LatestEndPoint;
      }

      ZHeightFromTestPoint = LatestZHeight;
      SafeZheight = LatestSafeZHeight;

      DistanceFromStartPointAsPercentage = LatestDistancePercentage;
      DistanceFrom = LatestDistanceFrom;
      ImageProcessingProgram = LatestImagingProcessing;

      // WIRE DETECTION
      MaxDistance = LatestMaxDistance;
      WireLength = LatestWireLength;

      AutoFocus = LatestAutoFocus;
      // Set after EndPoint so that turning wire detection on creates a zero offset only when no
      // remembered end point was taken.
      WireDetectMode = LatestWireDetectMode;
      TestQuadrant = LatestTestQuadrant;
      ClockWise = LatestClockWise;
      TeachedAngle = LatestTeachedAngle;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="original"></param>
    public TestImageProcessing(TestImageProcessing original)
    {
      // Point objects, the offset vector and the byte arrays are shared with original, not
      // duplicated, so in-place edits such as those made by the Position setter show in both
      // instances.
      CommandType = ENAutomationCommandTypes.TestImageProcessing;
      IsRelativeMove = original.IsRelativeMove;
      StartPoint = original.StartPoint;
      EndPoint = original.EndPoint;
      DistanceFromStartPointAsPercentage = original.DistanceFromStartPointAsPercentage;
      DistanceFrom = original.DistanceFrom;
      ZHeightFromTestPoint = original.ZHeightFromTestPoint;
      SafeZheight = original.SafeZheight;

      ProgrammedToolToCameraOffset = original.ProgrammedToolToCameraOffset;
      SensorSerialNumber = original.SensorSerialNumber;
      SensorType = original.SensorType;
      ForceRange = original.ForceRange;
      StagePosition = original.StagePosition;
      ExposureParameters = original.ExposureParameters;
      WireRecognitionResult = original.WireRecognitionResult;
      MaxDistance = original.MaxDistance;
      WireLength = original.WireLength;

      ImageProcessingProgram = original.ImageProcessingProgram;
      AutoFocus = original.AutoFocus;
      // Comes after EndPoint so the copied offset is kept; a zero EndPoint is created only when
      // original had none and wire mode is on.
      WireDetectMode = original.WireDetectMode;
      TestQuadrant = original.TestQuadrant;
      ClockWise = original.ClockWise;
      TeachedAngle = original.TeachedAngle;
    }

    private BasePELVILIAVector CalculateStartPointToEndPointVector()
    {
      // Takes the difference of the cached end and start points and scales x, y and z by the
      // percentage, or returns null when CalculatedEndPoint is missing. Example: start (1, 1, 0),
      // end (5, 3, 0) and 25 percent give the difference (4, 2, 0) and the result (1, 0.5, 0).
      if (CalculatedEndPoint == null)
      {
        return null;
      }

      Position fromStartPoint = CalculatedStartPoint;
      Position fromEndPoint = CalculatedEndPoint;

      BasePELVILIAVector vector = new BasePELVILIAVector()
      {
        x = fromEndPoint.x - fromStartPoint.x,
        y = fromEndPoint.y - fromStartPoint.y,
        z = fromEndPoint.z - fromStartPoint.z
      };

      // Percent to fraction: 25 becomes 0.25, and 0 collapses the vector to zero length.
      double multiplier = DistanceFromStartPointAsPercentage / 100;

      BasePELVILIAVector resultantVector = new BasePELVILIAVector()
      {
        x = multiplier * vector.x,
        y = multiplier * vector.y,
        z = multiplier * vector.z
      };

      return resultantVector;
    }

    /// <summary>
    /// returns the +x axis to +y axis as an angle in degrees
    /// </summary>
    /// <param name="vec"></param>
    /// <returns></returns>
    private double CalculateAngleFromVector(BaseXYVector vec)
    {
      // Math.Atan of y over x yields -90 to 90 degrees, so opposite directions give the same
      // angle: (1, 1) and (-1, -1) both give 45, while (-1, 1) gives -45. A zero x returns 90
      // whatever the sign of y, including for a zero-length vector.
      if (vec.x != 0.0)
      {
        return SiUnitsBase.DegreesFromRadians(Math.Atan(vec.y / vec.x));
      }
      else
      {
        return 90.0;
      }
    }

    public double CalculateAngle()
    {   
      // In wire mode the angle comes from the scaled vector, which reads the cached points, so
      // BaseTestVector must have been read to fill them; without CalculatedEndPoint the result is
      // 0.0. Scaling keeps the angle unless the percentage is 0, where the zero vector gives 90.
      // Outside wire mode it returns StartPoint.p, which needs StartPoint set.
      if (WireDetectMode)
      {
        BasePELVILIAVector translationVector = CalculateStartPointToEndPointVector();
        if (translationVector != null)
        {
          return CalculateAngleFromVector(translationVector);
        }
      }
      else
      {
        return StartPoint.p;
      }
      return 0.0;
    }

    /// <summary>
    /// A position object which represents the position the tool tip should be at
    /// </summary>
    /// <returns>
    /// If in wire detect mode, the position of the tool tip prior to any analysis of the image. 
    /// </returns>
    public Position CalculateTestPositionBeforeAnalysis()
    {      
      // Zero offsets and a zero detected angle yield the untouched test point, with p of -90 in
      // either mode.
      return CalculateTestPositionAfterAnalysis(0.0, 0.0, 0.0);
    }

    /// <summary>
    /// A position object which represents the position the tool tip should be at
    /// </summary>
    /// <param name="distx">If in wire detect mode, the distance the detected wire is from the center of the image 
    /// from a left right stage perspective.</param>
    /// <param name="disty">If in wire detect mode, the distance the detected wire is from the center of the image 
    /// from a fore aft stage perspective.</param>
    /// <param name="calchalconangle"></param>
    /// <returns>
    /// If in wire detect mode, resultant point where the tool tip would be located, 
    /// with respect to the provided x, y.
    /// </returns>
    public Position CalculateTestPositionAfterAnalysis(
      double distx,
      double disty,
      double calchalconangle)
    {
      // Both branches leave pos null when the needed points are missing, and the caller then
      // receives null.
      Position pos = null;
      double toolangle = 0.0;
      // Used only to show the offsets in the user's length unit in the trace message.
      FormatterLengthToUserPreference programUnitformatter = new FormatterLengthToUserPreference();

      if (WireDetectMode)
      {
        // this toolangle will end up being the value that you submit if you
        // submit a move command. For some reason it is flipped.
        // It results in an offset of 90 degrees. Once you get into the function
        // it'll add 90 again. Once you do this, the current motor position
        // should equal the calculated motor position.
        toolangle = calchalconangle + -90.0;

        Position startPoint = CalculatedStartPoint;

        Trace.WriteLine(string.Format(
          "Halcon angle {0}, tool angle {1}, distance X {2} {4}, distance Y {3} {4}" , 
          calchalconangle, 
          toolangle,
          programUnitformatter.Convert(distx, typeof(string), null, UnitLengthPreset.Culture),
          programUnitformatter.Convert(disty, typeof(string), null, UnitLengthPreset.Culture),
          UnitLengthPreset.UnitInBrackets));

        // Reading BaseTestVector also fills the cached points when they are still null.
        Position vector = BaseTestVector;
        // Read again because evaluating BaseTestVector just above may have created
        // CalculatedStartPoint for the first time.
        startPoint = CalculatedStartPoint;
        if ((vector != null) && (startPoint != null))
        {
          // The test point is the start plus the percentage-scaled vector; its p is not used,
          // because pos takes the tool angle instead.
          Position testPoint = new Position()
          {
            x = startPoint.x + vector.x,
            y = startPoint.y + vector.y,
            z = startPoint.z + vector.z,
            p = 0.0,
          };

          // x subtracts distx while y adds disty, and z drops by ZHeightFromTestPoint. Example:
          // start (0, 0, 5), EndPoint (10, 0, 0) and 50 percent give the test point (5, 0, 5);
          // distx 1, disty 2, height 3 and angle 30 then give (4, 2, 2, -60).
          pos = new Position()
          {
            x = testPoint.x - distx,
            y = testPoint.y + disty,
            z = testPoint.z - ZHeightFromTestPoint,
            p = toolangle,
          };
        }
      }
      else
      {
        // not wire detect mode.
        // we are rotating....don't know if we are actively going to find the wire. 
        // we may be moving the stage back to a location of interest. 
        toolangle = calchalconangle;
        Position startPoint = CalculatedStartPoint;

        if (startPoint != null)
        {
          // Outside wire mode only the cached start is used and the angle is mirrored: p is -90
          // minus the angle, so 30 gives -120. This branch doesn't fill the cache, so
          // BaseTestVector must have been read first or the result is null.
          pos = new Position()
          {
            x = startPoint.x,
            y = startPoint.y,
            z = startPoint.z - ZHeightFromTestPoint,
            p = -90.0 - calchalconangle,
          };
        }
      }

      return pos;
    }

    public Window GetWireDetectionEditWindow(
      Window parent,
      ITester tester,
      IWireDetect wireDetectAlgorithm,
      Velocity maxVelocity,
      WELRORA.NuGet.CameraService.Common.ServiceUI.ICameraServiceUi camApi)
    {
      // Hands this same instance to the edit window, not a copy.
      return new CommandEditUserControls.WindowTestImageProcessing(
        parent, 
        this, 
        wireDetectAlgorithm, 
        tester,
        maxVelocity,
        camApi);
    }

    public override void ReadXml(XmlReader reader)
    {
      // Reads node by node until the end tag named GenericRootElementName, setting properties
      // through their setters. Element names that match no case are passed over, elements missing
      // from the XML leave whatever the instance already holds, and errors from the Parse calls
      // propagate as exceptions.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            switch (reader.Name)
            {
              case "CommandType":
                CommandType = ParseCommandTypes(reader.ReadString());
                break;
              case "SemiAutomatic":
                SemiAutomatic = Boolean.Parse(reader.ReadString());
                break;
              case "Repeat":
                Repeat = Int32.Parse(reader.ReadString());
                break;
              case "PictureMode":
                PictureMode = (ENPictureModes)Enum.Parse(typeof(ENPictureModes), reader.ReadString());
                break;
              case "CorrelationFactor":
                // Doubles use the invariant culture, which matches the round-trip strings WriteXml
                // produces, so values read back exactly.
                CorrelationFactor = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture); 
                break;
              case "MaxDistance":
                MaxDistance = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "WireLength":
                WireLength = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "IsRelativeMove":
                IsRelativeMove = Boolean.Parse(reader.ReadString());
                break;
              case "SetEndPoint":
                SetEndPoint = Boolean.Parse(reader.ReadString());
                break;
              case "RotationQuadrant":
                // Just read it to avoid the exception since it is no longer a part of the UI
                reader.ReadString();
                break;
              case "TestQuadrant":
                TestQuadrant = (ENTestQuadrant)Enum.Parse(typeof(ENTestQuadrant), reader.ReadString());
                break;
              case "WireDetectMode":
                // A setter call here may create a zero offset EndPoint, which a later EndPoint
                // element then replaces; WriteXml emits this flag before the points.
                WireDetectMode = Boolean.Parse(reader.ReadString());
                break;
              case "HighSpeedMove":
                HighSpeedMove = Boolean.Parse(reader.ReadString());
                break;
              // CheckPoint and TestPoint are accepted as older names for StartPoint and EndPoint.
              case "CheckPoint":
              case "StartPoint":
                StartPoint = Position.FromXml(reader);
                break;
              case "TestPoint":
              case "EndPoint":
                EndPoint = Position.FromXml(reader);
                break;
              case "DistanceFromStartPointAsPercentage":
                DistanceFromStartPointAsPercentage = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "DistanceFrom":
                DistanceFrom = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;              
              // DistanceFromWire is an older name that feeds the same DistanceFrom property.
              case "DistanceFromWire":
                DistanceFrom = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "ZHeightFromTestPoint":
                ZHeightFromTestPoint = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "SafeZheight":
                SafeZheight = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "ProgrammedToolToCameraOffset":
                ProgrammedToolToCameraOffset = BaseXYZPVector.FromXml(reader);
                break;
              case "SensorType":
                // WriteXml stores the assembly-qualified name, which Type.GetType resolves; when
                // that returns null, the text goes to a legacy lookup by partial name.
                string SensorTypeText = reader.ReadString();
                SensorType = System.Type.GetType(SensorTypeText);
                
                if (SensorType == null)
                  SensorType = AutomationImplUtils.LegacyPartialSensorTypeNameToSensorType(SensorTypeText);

                break;
              case "SensorSerialNumber":
                SensorSerialNumber = reader.ReadString();
                break;
              case "ForceRange":
                ForceRange = double.Parse(reader.ReadString(), System.Globalization.CultureInfo.InvariantCulture);
                break;
              case "StagePosition":
                StagePosition = (WELRORA.SigmaInterfaces.StagePosition)Enum.Parse(typeof(SigmaInterfaces.StagePosition), reader.ReadString());
                break;
              case "WireRecognitionResult":
                WireRecognitionResult = (ENWireRecognitionResult)Enum.Parse(typeof(ENWireRecognitionResult), reader.ReadString());
                break;
              case "ExposureParameters":
                // Stored as base64 text and decoded back to the raw bytes.
                ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
                break;
              case "ImageProcessingProgram":
                ImageProcessingProgram = Convert.FromBase64String(reader.ReadElementString());
                break;
              case "AutoFocus":
                AutoFocus = Boolean.Parse(reader.ReadString());
                break;
              case "ClockWise":
                ClockWise = Boolean.Parse(reader.ReadString());
                break;
              case "AutohookSettings":
                // read it to avoid exception and retain compatibility with old save files. 
                AutoHookParameters hook = new AutoHookParameters();
                hook.ReadXml(reader);
                if (hook != null)
                {
                  hook.EnableAutoHook = true;
                  hook.EnableConcentricityCorrection = false;
                  // Of the legacy hook settings, the rotation direction is the one carried into
                  // ClockWise.
                  this.ClockWise = hook.EnableRotateClockwise;
                }
                break;
            }
            break;

          case XmlNodeType.EndElement:
            // Stops at the wrapper's closing tag, so the caller's reader is left just past this
            // command.
            if (reader.Name == GenericRootElementName)
            {
              return;
            }
            break;
        }
      }
    }

    // Given an XmlWriter, write the values of the variables of this
    // object
    public override void WriteXml(XmlWriter writer)
    {
      // The wrapper element is named after the runtime type, so a subclass writes its own name.
      writer.WriteStartElement(GetType().Name);

      writer.WriteElementString("CommandType", CommandType.ToString()); 
      writer.WriteElementString("SemiAutomatic", SemiAutomatic.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("Repeat", Repeat.ToString());
      writer.WriteElementString("PictureMode", PictureMode.ToString());
      // The R format with the invariant culture writes doubles that ReadXml parses back to the
      // same value whatever the machine's culture.
      writer.WriteElementString("CorrelationFactor", CorrelationFactor.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("IsRelativeMove", IsRelativeMove.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("SetEndPoint", SetEndPoint.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("TestQuadrant", TestQuadrant.ToString());
      writer.WriteElementString("WireDetectMode", WireDetectMode.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("HighSpeedMove", HighSpeedMove.ToString(System.Globalization.CultureInfo.InvariantCulture));
      // Points, the offset, the sensor type, the exposure and the program are left out when null,
      // and on reading their absence leaves the existing values in place.
      if (StartPoint != null)
      {
        XmlUtils.XmlWriteWithTypeInfo(writer, "StartPoint", StartPoint);
      }
      if (EndPoint != null)
      {
        XmlUtils.XmlWriteWithTypeInfo(writer, "EndPoint", EndPoint);
      }
      writer.WriteElementString("DistanceFromStartPointAsPercentage", DistanceFromStartPointAsPercentage.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("DistanceFrom", DistanceFrom.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("SafeZheight", SafeZheight.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("ZHeightFromTestPoint", ZHeightFromTestPoint.ToString("R", System.Globalization.CultureInfo.InvariantCulture));

      if (ProgrammedToolToCameraOffset != null)
      {
        XmlUtils.XmlWriteWithTypeInfo(writer, "ProgrammedToolToCameraOffset", ProgrammedToolToCameraOffset);
      }

      if (SensorType != null)
      {
        // Assembly-qualified so that Type.GetType can resolve the type on reading.
        writer.WriteElementString("SensorType", SensorType.AssemblyQualifiedName);
      }
      writer.WriteElementString("SensorSerialNumber", SensorSerialNumber);

      writer.WriteElementString("ForceRange", ForceRange.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxDistance", MaxDistance.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("WireLength", WireLength.ToString("R", System.Globalization.CultureInfo.InvariantCulture));

      if (ExposureParameters != null)
      {
        writer.WriteElementString("ExposureParameters", Convert.ToBase64String(ExposureParameters));
      }

      if (ImageProcessingProgram != null)
      {
        writer.WriteElementString("ImageProcessingProgram", Convert.ToBase64String(ImageProcessingProgram));
      }

      writer.WriteElementString("StagePosition", StagePosition.ToString());
      writer.WriteElementString("WireRecognitionResult", WireRecognitionResult.ToString());
      writer.WriteElementString("AutoFocus", AutoFocus.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteElementString("ClockWise", ClockWise.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteEndElement();
    } // end WriteXml

    /// <summary>
    /// Process-wide defaults shared by all instances; the parameterless constructor copies them
    /// into each new command, so reassigning them affects only commands built afterwards.
    /// </summary>
    public  static byte[] LatestExposureParameters = null;

    /// <summary>
    /// If this is set to NotInStation, the constructor ignores it.
    /// </summary>
    public  static WELRORA.SigmaInterfaces.StagePosition LatestStagePosition = WELRORA.SigmaInterfaces.StagePosition.Stage2;

    public static Position LatestEndPoint = null;
    public static double LatestZHeight = 0.0;
    public static double LatestSafeZHeight = 0.0;
    public static double LatestDistancePercentage = 0.0;
    public static double LatestDistanceFrom = 0.0;

    public static AutoHookParameters LatestAutohookSettings = null;

    // WIRE DETECTION
    public static double LatestMaxDistance = 0.0;
    public static double LatestWireLength = 0.0;

    public static byte[] LatestImagingProcessing = null;
    public static bool LatestAutoFocus = false;
    public static bool LatestWireDetectMode = false;

    public static ENTestQuadrant LatestTestQuadrant = ENTestQuadrant.A;

    public static double LatestTeachedDistX = 0.0;
    public static double LatestTeachedDistY = 0.0;
    public static double LatestTeachedAngle = 0.0;
    public static bool LatestClockWise = true;

    private System.Type _SensorType;
    private double _ForceRange;
    private double _maxDistance;
    private double _wireLength;
    /// <summary>
    /// HighSpeedMove isn't set by either constructor, so new commands start with high-speed moves
    /// on.
    /// </summary>
    private bool _highSpeedMove = true;
    private bool _isRelativeMove;
    private bool _wireDetectMode;
    private bool _setEndPoint;
    private ENTestQuadrant _testQuadrant;
    private bool _clockWise = true;
    /// <summary>
    /// Kept when the remembered stage is NotInStation.
    /// </summary>
    private SigmaInterfaces.StagePosition _stagePosition = SigmaInterfaces.StagePosition.Stage2;
    private ENWireRecognitionResult _wireRecognitionResult;
    private double _distanceFromStartPointAsPercentage = 50;
    private double _distanceFrom;
    private double _zHeightFromTestPoint;
    private double _safeZheight;
    private byte[] _imageProcessingProgram;
    private bool _autoFocus;

    public bool Equals(TestImageProcessing other)
    {
      // Compares the base settings first, then each listed field. Doubles use exact equality, so
      // values that differ only by rounding compare unequal. For reference members, a null on this
      // side matches only a null on the other, and a non-null one defers to that member's Equals.
      if (!base.Equals(other))
      {
        return false;
      }

      if (IsRelativeMove != other.IsRelativeMove)
      {
        return false;
      }

      if (HighSpeedMove != other.HighSpeedMove)
      {
        return false;
      }

      if (WireDetectMode != other.WireDetectMode)
      {
        return false;
      }

      if (StartPoint == null && other.StartPoint != null)
      {
        return false;
      }

      if (StartPoint != null && !StartPoint.Equals(other.StartPoint))
      {
        return false;
      }

      if (TestQuadrant != other.TestQuadrant)
      {
        return false;
      }

      if (EndPoint == null && other.EndPoint != null)
      {
        return false;
      }

      if (EndPoint != null && !EndPoint.Equals(other.EndPoint))
      {
        return false;
      }

      if (DistanceFrom != other.DistanceFrom)
      {
        return false;
      }

      if (DistanceFromStartPointAsPercentage != other.DistanceFromStartPointAsPercentage)
      {
        return false;
      }

      if (ZHeightFromTestPoint != other.ZHeightFromTestPoint)
      {
        return false;
      }

      if (SafeZheight != other.SafeZheight)
      {
        return false;
      }

      if (ProgrammedToolToCameraOffset == null && other.ProgrammedToolToCameraOffset != null)
      {
        return false;
      }

      if (ProgrammedToolToCameraOffset != null && !ProgrammedToolToCameraOffset.Equals(other.ProgrammedToolToCameraOffset))
      {
        return false;
      }

      if (SensorType == null && other.SensorType != null)
      {
        return false;
      }

      if (SensorType != null && !SensorType.Equals(other.SensorType))
      {
        return false;
      }
      if (ForceRange != other.ForceRange)
      {
        return false;
      }

      if (MaxDistance != other.MaxDistance)
      {
        return false;
      }
      if (WireLength != other.WireLength)
      {
        return false;
      }
      if (StagePosition != other.StagePosition)
      {
        return false;
      }
      
      if (WireRecognitionResult != other.WireRecognitionResult)
      {
        return false;
      }

      if (AutoFocus != other.AutoFocus)
      {
        return false; 
      }

      if (ClockWise != other.ClockWise)
      {
        return false; 
      }

      return true;
    }

    public override string ToString()
    {
      // Appends the relative and wire-detect flags to the base description, separated by a comma.
      return string.Format("{0},{1}"
      , base.ToString()
      , string.Format("Test (Image Processing): relative {0}, wire detect mode {1}"
      , IsRelativeMove
      , WireDetectMode));
    }
  }
}
