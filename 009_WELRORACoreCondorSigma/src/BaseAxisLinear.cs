/*
 * Holds the configuration and live state of one linear motion axis. The configuration covers
 * work-area bounds, speed caps, hysteresis, calibration and joystick profile values. The live
 * state covers position, speed and homing, and each change raises a notification for bound UI.
 * Several getters clamp their backing fields against the calibrated work area or the machine speed
 * and store the clamped value, and EnforceNaturalLimits applies the same caps before the settings
 * are written to XML. AssertWorkArea and the lower-limit methods build on these bounds to guard
 * moves. ReadXml passes each child element to the overridable ReadXMLElement, and WriteXml, Equals
 * and GetHashCode share one set of persisted fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;

using WELRORA.TesterInterface;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
  public abstract class BaseAxisLinear : UtilsManaged45.SimpleINotifyPropertyChangedImplementation, IXmlSerializable, ISupportsReadingTemperature, ISupportsReadingHumidity, IAxis, IAxisLinear, IEquatable<BaseAxisLinear>, IDisposable
  {
    /// <summary>
    /// Floor applied by the MaxSpeedUser getter; a stored value below it is raised to it and a
    /// trace line is written.
    /// </summary>
    private const double minimumMaxSpeed = 0.001;
    internal HomingResult HomingResult;

    public const string GenericRootElementName = "Axis";        

    #region Properties

    /// <summary>
    /// Reference subtracted from AbsPosition to give RelPosition; it stays 0 until ResetRelPosition
    /// captures the current absolute position.
    /// </summary>
    private double nullPosition = 0;
    /// <summary>
    /// Both handles stay null until InitializeWaitHandles creates them, and Dispose releases them
    /// and sets them back to null, so waits must happen between those two calls.
    /// </summary>
    public EventWaitHandle WaitReadyPositioning;
    public EventWaitHandle WaitReadyGetPosition;    

    private MotionAxes _axisId;
    public MotionAxes AxisId
    {
      get
      {
        return _axisId;
      }
      set
      {
        _axisId = value;
        OnPropertyChanged("AxisId");
      }
    }


    public double SkipVelocityMin { get; set; }

    public double SkipVelocityMax { get; set; }

    private double _workAreaMin;
    /// <summary>
    /// The setter also notifies WorkAreaMinCalibrated because that value is derived from this one.
    /// </summary>
    public double WorkAreaMin
    {
      get
      {
        return _workAreaMin;

      }
      set
      {
        if (_workAreaMin != value)
        {
          _workAreaMin = value;
          OnPropertyChanged("WorkAreaMin");
          OnPropertyChanged("WorkAreaMinCalibrated");
        }
      }
    }

    private double _workAreaMax;
    public double WorkAreaMax
    {
      get
      {
        return _workAreaMax;

      }
      set
      {
        if (_workAreaMax != value)
        {
          _workAreaMax = value;
          OnPropertyChanged("WorkAreaMax");
          OnPropertyChanged("WorkAreaMaxCalibrated");
        }
      }
    }

    /// <summary>
    /// Starts at negative infinity so the first read of WorkAreaSetMin yields
    /// WorkAreaMinCalibrated.
    /// </summary>
    private double _workAreaSetMin = double.NegativeInfinity;
    public double WorkAreaSetMin
    {
      get
      {
        // Clamps into the calibrated range and stores the result, so reading changes the field.
        // With bounds 0 and 0.05, a stored -1 becomes 0 on first read and stays 0 even if the
        // bounds later widen. If the calibrated minimum were above the maximum, the second check
        // wins.
        if (_workAreaSetMin < WorkAreaMinCalibrated)
        {
          _workAreaSetMin = WorkAreaMinCalibrated;
        }

        if (_workAreaSetMin > WorkAreaMaxCalibrated)
        {
          _workAreaSetMin = WorkAreaMaxCalibrated;
        }

        return _workAreaSetMin;

      }
      set
      {
        // No clamping on write; the value is limited on the next read.
        if (_workAreaSetMin != value)
        {
          _workAreaSetMin = value;

          OnPropertyChanged("WorkAreaSetMin");
        }
      }
    }

    /// <summary>
    /// Starts at positive infinity so the first read of WorkAreaSetMax yields
    /// WorkAreaMaxCalibrated.
    /// </summary>
    private double _workAreaSetMax = double.PositiveInfinity;
    public double WorkAreaSetMax
    {
      get
      {

        // Same clamp-and-store as WorkAreaSetMin: with calibrated bounds 0 and 0.05, a stored 0.08
        // reads and stays as 0.05.
        if (_workAreaSetMax < WorkAreaMinCalibrated)
        {
          _workAreaSetMax = WorkAreaMinCalibrated;
        }

        if (_workAreaSetMax > WorkAreaMaxCalibrated)
        {
          _workAreaSetMax = WorkAreaMaxCalibrated;
        }

        return _workAreaSetMax;

      }
      set
      {
        // A new maximum also moves CurrentlyActiveWorkAreaMax to the raw value. WorkAreaOverruled
        // then compares that value with the clamping getter, so it turns true only when the value
        // exceeds WorkAreaMaxCalibrated. Example: calibrated max 0.05 and value 0.06 give active
        // max 0.06, set max 0.05 and overruled true.
        if (_workAreaSetMax != value)
        {
          _workAreaSetMax = value;
          CurrentlyActiveWorkAreaMax = value;
          WorkAreaOverruled = CurrentlyActiveWorkAreaMax > WorkAreaSetMax;
          OnPropertyChanged("WorkAreaSetMax");
        }
      }
    }

    private double _maxSpeedWhileTesting = AxisLinear.DefaultMaxSpeedWhileTesting;
    public double MaxSpeedWhileTesting
    {
      get
      {
        // Capped at MaxSpeedMachine on read and the cap is stored. There is no lower bound, so
        // while MaxSpeedMachine is still 0 this reads and stores 0.
        if (_maxSpeedWhileTesting > MaxSpeedMachine)
        {
          _maxSpeedWhileTesting = MaxSpeedMachine;
        }

        return _maxSpeedWhileTesting;

      }
      set
      {
        if (_maxSpeedWhileTesting != value)
        {
          _maxSpeedWhileTesting = value;
          OnPropertyChanged("MaxSpeedWhileTesting");
        }
      }
    }

    
    private double _maxSpeedMachine;
    public double MaxSpeedMachine
    {
      get
      {
        return _maxSpeedMachine;

      }
      set
      {
        if (_maxSpeedMachine != value)
        {
          _maxSpeedMachine = value;
          OnPropertyChanged("MaxSpeedMachine");
        }
      }
    }

    /// <summary>
    /// Positive infinity by default, so until a value is set the getter reports MaxSpeedMachine.
    /// </summary>
    private double _maxSpeedUser = double.PositiveInfinity;
    public double MaxSpeedUser
    {
      get
      {
        // First capped at MaxSpeedMachine, then raised to minimumMaxSpeed, so the floor wins over
        // the cap. Example: machine 0.02 and stored infinity read 0.02. If the machine speed is 0,
        // the cap gives 0 and the floor raises it to 0.001 with a trace line.
        if (_maxSpeedUser > MaxSpeedMachine)
        {
          _maxSpeedUser = MaxSpeedMachine;
        }

        if (_maxSpeedUser < minimumMaxSpeed)
        {
          Trace.WriteLine(string.Format("Cannot set the max speed below {0} [mm/s]", minimumMaxSpeed * Constants.MILLIMETERS));
          _maxSpeedUser = minimumMaxSpeed;
        }

        return _maxSpeedUser;

      }
      set
      {
        if (_maxSpeedUser != value)
        {
          _maxSpeedUser = value;
          OnPropertyChanged("MaxSpeedUser");
        }
      }
    }

    private double _hysteresisDown;
    public double HysteresisDown 
    {
      get
      {
        return _hysteresisDown;

      }
      set
      {
        if (_hysteresisDown != value)
        {
          _hysteresisDown = value;
          OnPropertyChanged("HysteresisDown");
        }
      }
    }

    private double _hysteresisUp;
    public double HysteresisUp
    {
      get
      {
        return _hysteresisUp;

      }
      set
      {
        if (_hysteresisUp != value)
        {
          _hysteresisUp = value;
          OnPropertyChanged("HysteresisUp");
        }
      }
    }

    public double AccelerationProfileCorrection { get; set; }

    /// <summary>
    /// Divisor for both calibrated bounds; the default of 1 makes them equal the raw bounds. Under
    /// double division a zero factor makes them infinite, or NaN when the raw bound is also zero.
    /// </summary>
    private double _calibrationFactor = 1.0;
    public double CalibrationFactor 
    {
      get
      {
        return _calibrationFactor;

      }
      set
      {
        // Both calibrated bounds depend on this factor, so both are notified along with it.
        if (_calibrationFactor != value)
        {
          _calibrationFactor = value;
          OnPropertyChanged("CalibrationFactor");
          OnPropertyChanged("WorkAreaMinCalibrated");
          OnPropertyChanged("WorkAreaMaxCalibrated");
        }
      }
    }

    private double _scalingFactor = 1.0;
    public double ScalingFactor
    {
      get
      {
        return _scalingFactor;

      }
      set
      {
        if (_scalingFactor != value)
        {
          _scalingFactor = value;
          OnPropertyChanged("ScalingFactor");
        }
      }
    }

    private bool _movesHead;
    public bool MovesHead
    {
      get
      {
        return _movesHead;

      }
      set
      {
        if (_movesHead != value)
        {
          _movesHead = value;
          OnPropertyChanged("MovesHead");
        }
      }
    }

    public double HomePositionOffset { get; set; }

    private double _temperature;
    public double Temperature {
      get
      {
        return _temperature;

      }
      set
      {
        if (_temperature != value)
        {
          _temperature = value;
          OnPropertyChanged("Temperature");
        }
      }
    }

    private double _humidity;
    public double Humidity {
      get
      {
        return _humidity;

      }
      set
      {
        if (_humidity != value)
        {
          _humidity = value;
          OnPropertyChanged("Humidity");
        }
      }
    }

    /// <summary>
    /// Joystick speed for the highest operator level. EnforceNaturalLimits caps it at
    /// MaxSpeedMachine, and it stays zero until XML or InitializeNewlyIntroducedParameters sets it.
    /// </summary>
    public double MaxSpeedJoystick { get; set; }
    public double MaxSpeedJoystickCurrentlyActive { get; set; }
    
    private double _distanceJoystickProfile;
    public double DistanceJoystickProfile
    {
      get
      {
        // A negative stored value reads as 0 without being overwritten. A value above half the raw
        // work-area span is cut to that half and stored: with WorkAreaMin 0 and WorkAreaMax 0.01,
        // a stored 0.02 becomes 0.005.
        if (_distanceJoystickProfile < 0)
        {
          return 0;
        }

        if (_distanceJoystickProfile > (WorkAreaMax - WorkAreaMin) / 2)
        {
          _distanceJoystickProfile = (WorkAreaMax - WorkAreaMin) / 2;
        }

        return _distanceJoystickProfile;

      }
      set
      {
        if (_distanceJoystickProfile != value)
        {
          _distanceJoystickProfile = value;
          OnPropertyChanged("DistanceJoystickProfile");
        }
      }
    }

    /// <summary>
    /// Four coefficients that are stored, persisted and compared here. Their starting values come
    /// from InitializeNewlyIntroducedParameters.
    /// </summary>
    public double JoystickProfileF3 { get; set; }
    public double JoystickProfileF2 { get; set; }
    public double JoystickProfileF1 { get; set; }
    public double JoystickProfileF0 { get; set; }
    
    /// <summary>
    /// SanityCheck forces this on for the Adc axis.
    /// </summary>
    public bool ShowHysteresisInUI { get; set; }

    /// <summary>
    /// en metres
    /// </summary>
    public double WorkAreaMaxCalibrated 
    {
      get
      {
        // Example: WorkAreaMax 0.1 with CalibrationFactor 2 gives 0.05. The set work-area getters
        // and EnforceNaturalLimits clamp against this value, not the raw one.
        return _workAreaMax / CalibrationFactor;
      }
    }

    /// <summary>
    /// en metres
    /// </summary>
    public double WorkAreaMinCalibrated
    {
      get
      {
        return _workAreaMin / CalibrationFactor;
      }
    }

    /// <summary>
    /// Upper bound that AssertWorkArea enforces; it can sit above WorkAreaSetMax, and AbsPosition
    /// compares against it to set CloseToWorkArea.
    /// </summary>
    private double _currentlyActiveWorkAreaMax;
    public double CurrentlyActiveWorkAreaMax {
      get
      {
        return _currentlyActiveWorkAreaMax;
      }
      set
      {
        if (_currentlyActiveWorkAreaMax != value)
        {
          _currentlyActiveWorkAreaMax = value;
          OnPropertyChanged("CurrentlyActiveWorkAreaMax");
        }
      }
    }

    /// <summary>
    /// Kept inside the set work area by SetLowerLimit. LowerLimitActive says whether it is in
    /// force, and its setter is protected so outside code goes through the limit methods.
    /// </summary>
    private double _lowerLimit;
    public double LowerLimit 
    {
      get
      {
        return _lowerLimit;
      }
      set
      {
        if (_lowerLimit != value)
        {
          _lowerLimit = value;
          OnPropertyChanged("LowerLimit");
        }
      }
    }

    private bool _lowerLimitActive = false;
    public bool LowerLimitActive 
    {
      get
      {
        return _lowerLimitActive;
      }
      protected set
      {      
        if (_lowerLimitActive != value)
        {
          _lowerLimitActive = value;
          OnPropertyChanged("LowerLimitActive");
        }
      }
    }

    /// <summary>
    /// Recomputed in the AbsPosition setter.
    /// </summary>
    private bool _closeToWorkArea = false;
    public bool CloseToWorkArea
    {
      get
      {
        return _closeToWorkArea;
      }
      protected set
      {
        if (_closeToWorkArea != value)
        {
          _closeToWorkArea = value;
          OnPropertyChanged("CloseToWorkArea");
        }
      }
    }

    /// <summary>
    /// True when the active maximum lies beyond WorkAreaSetMax; set by
    /// SetCurrentlyActiveWorkAreaMax and the WorkAreaSetMax setter.
    /// </summary>
    private bool _workAreaOverruled = false;
    public bool WorkAreaOverruled
    {
      get
      {
        return _workAreaOverruled;
      }
      protected set
      {
        if (_workAreaOverruled != value)
        {
          _workAreaOverruled = value;
          OnPropertyChanged("WorkAreaOverruled");
        }
      }
    }

    private double _absPosition;
    public double AbsPosition
    {
      get
      {
        return _absPosition;
      }
      set
      {
        // CloseToWorkArea is recomputed only when the position changes. It becomes true when the
        // position is within 5E-6 below CurrentlyActiveWorkAreaMax or anywhere above it: max 0.010
        // and position 0.009996 leave 4E-6, so true. Changing the active maximum alone does not
        // recompute it.
        if (_absPosition != value)
        {
          _absPosition = value;          
          CloseToWorkArea = (CurrentlyActiveWorkAreaMax - AbsPosition) < 1E-6 * 5;
          OnPropertyChanged("AbsPosition");
          // RelPosition is derived from AbsPosition, so it is notified too.
          OnPropertyChanged("RelPosition");
        }
      }
    }

    public double RelPosition
    {
      get
      {
        return AbsPosition - nullPosition;
      }
    }

    private double _speed;
    public double Speed
    {
      get
      {
        return _speed;
      }
      set
      {
        if (_speed != value)
        {
          _speed = value;
          OnPropertyChanged("Speed");
        }
      }
    }
    /// <summary>
    /// Public field behind MotionState; assigning it directly skips the change check and raises no
    /// notification.
    /// </summary>
    public MotionState _motionState;

    public MotionState MotionState
    {
      get
      {
        return _motionState;
      }
      set
      {
        if (_motionState != value)
        {
          _motionState = value;
          OnPropertyChanged("MotionState");
        }
      }
    }

    private MotionDirection _motionDirection;
    public MotionDirection MotionDirection
    {
      get
      {
        return _motionDirection;
      }
      set
      {
        if (_motionDirection != value)
        {
          _motionDirection = value;
          OnPropertyChanged("MotionDirection");
        }
      }
    }

    private bool _homed = false;
    public bool Homed
    {
      get
      {
        return _homed;
      }
      set
      {
        if (_homed != value)
        {
          _homed = value;
          OnPropertyChanged("Homed");
          // Raised after the property notification, only on a real change, carrying the new value.
          HomingStateChanged?.Invoke(this, new HomingStateEventArgs(value));
        }
      }
    }

    /// <summary>
    /// Fixed bounds of 1 and -1; they ignore the configured work area and the calibration factor.
    /// </summary>
    public double WorkAreaMaxUnhomed
    {
      get
      {
        return 1;
      }
    }

    public double WorkAreaMinUnhomed
    {
      get
      {
        return -1;
      }
    }

    public string AxisName
    {
      get
      {
        return AxisId.ToString();
      }
    }

    public abstract bool HomingStateCachedInDsp { get; }
    
    private ClosedLoopFeedForwardAndPIDParameters _closedLoopFeedForwardAndPIDParameters;
    public ClosedLoopFeedForwardAndPIDParameters ClosedLoopFeedForwardAndPIDParameters 
    {
      get
      {
        return _closedLoopFeedForwardAndPIDParameters;
      }
      set
      {
        if (_closedLoopFeedForwardAndPIDParameters != value)
        {
          _closedLoopFeedForwardAndPIDParameters = value;
          OnPropertyChanged("ClosedLoopFeedForwardAndPIDParameters");
        }
      }
    }

    private MotionControl _motionControlMode;
    public MotionControl MotionControlMode 
    { 
      get
      {
        return _motionControlMode;
      }
      set
      {
        // The change check guards only the ShowPIDParametersPerAxis notification, which depends on
        // this mode; nothing is raised under the MotionControlMode name itself.
        if (_motionControlMode != value)
        {
          _motionControlMode = value;
          OnPropertyChanged("ShowPIDParametersPerAxis");
        }
      }
    }
    public bool ShowPIDParametersPerAxis { get { return MotionControlMode == MotionControl.ClosedLoopFeedForwardAndPID; } }

    #endregion

    #region Constructor
    /// <summary>
    /// Fixed speed that GetMaxJoystickSpeed returns for MechanicalOnly requests above level Zero;
    /// it bypasses every configured speed, MaxSpeedMachine included.
    /// </summary>
    private readonly double maxSpeedWhenResolvingSensorOverload = 50.0E-6;

    ///<summary>
    /// Parameter-less constructor neceesarry since we are implementing IXmLSerializable
    ///</summary>
    public BaseAxisLinear()
    {
      SkipVelocityMin = 0;
      SkipVelocityMax = 0;

    }

    /// <summary>
    /// Copies through the public properties, so change notifications and setter side effects run.
    /// Values read from r pass through r's clamping getters, so the copy receives limited values
    /// and r's own fields may be adjusted as they are read. The raw work-area bounds are copied
    /// before the set bounds.
    /// </summary>
    public BaseAxisLinear(BaseAxisLinear r)
    {
      AxisId = r.AxisId;

      WorkAreaMin = r.WorkAreaMin;
      WorkAreaMax = r.WorkAreaMax;
      WorkAreaSetMin = r.WorkAreaSetMin;
      WorkAreaSetMax = r.WorkAreaSetMax;
      MaxSpeedWhileTesting = r.MaxSpeedWhileTesting;
      MaxSpeedMachine = r.MaxSpeedMachine;
      MaxSpeedUser = r.MaxSpeedUser;
      HysteresisDown = r.HysteresisDown;
      HysteresisUp = r.HysteresisUp;
      CalibrationFactor = r.CalibrationFactor;
      ScalingFactor = r.ScalingFactor;
      
      MaxSpeedJoystick = r.MaxSpeedJoystick;
      MaxSpeedJoystickLimitedUser = r.MaxSpeedJoystickLimitedUser;
      DistanceJoystickProfile = r.DistanceJoystickProfile;
      JoystickProfileF3 = r.JoystickProfileF3;
      JoystickProfileF2 = r.JoystickProfileF2;
      JoystickProfileF1 = r.JoystickProfileF1;
      JoystickProfileF0 = r.JoystickProfileF0;

      MovesHead = r.MovesHead;
      HomePositionOffset = r.HomePositionOffset;

      ShowHysteresisInUI = r.ShowHysteresisInUI;
      
      // Copied after WorkAreaSetMax because that setter overwrote the active maximum with the set
      // value; this restores the source's active maximum.
      CurrentlyActiveWorkAreaMax = r.CurrentlyActiveWorkAreaMax;
      LowerLimit = r.LowerLimit;
      LowerLimitActive = r.LowerLimitActive;
      CloseToWorkArea = r.CloseToWorkArea;
      WorkAreaOverruled = r.WorkAreaOverruled;
      // Whenever the position is non-zero, this recomputes CloseToWorkArea against the copied
      // active maximum and replaces the flag copied above.
      AbsPosition = r.AbsPosition;
      Speed = r.Speed;
      MotionState = r.MotionState;
      MotionDirection = r.MotionDirection;
      // A true value raises HomingStateChanged, but a new object has no subscribers at this point.
      Homed = r.Homed;

    }

    #endregion

    #region Methods

    /// <summary>
    /// Unlike the WorkAreaSetMax setter, this leaves WorkAreaSetMax unchanged. Raising the active
    /// maximum above it therefore marks the work area as overruled: set max 0.02 and new max 0.025
    /// give true, and returning to 0.02 clears it.
    /// </summary>
    public void SetCurrentlyActiveWorkAreaMax(double newWorkAreaMax)
    {
      UtilsManaged45.Utils45.LogFunctionCall(string.Format(CultureInfo.InvariantCulture, "{0}: {1:F1} [µm] ({2}-axis)", "newWorkAreaMax", Constants.MICROMETERS * newWorkAreaMax, AxisId));
      CurrentlyActiveWorkAreaMax = newWorkAreaMax;
      WorkAreaOverruled = CurrentlyActiveWorkAreaMax > WorkAreaSetMax;
    }

    public void SetLowerLimit(double position)
    {
      // Clamps to WorkAreaSetMax first and WorkAreaSetMin second, so if the set minimum were above
      // the set maximum the minimum would win. Example: with a set range of 0 to 0.02, position
      // 0.03 stores 0.02 and -0.01 stores 0.
      double constrainedPosition = Math.Min(position, WorkAreaSetMax);
      constrainedPosition = Math.Max(constrainedPosition, WorkAreaSetMin);
      LowerLimit = constrainedPosition;
      Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "LowerLimit = {0:F1} [µm]", Constants.MICROMETERS * LowerLimit));
      // Activated even when clamping moved the requested value.
      LowerLimitActive = true;
    }

    public void ClearLowerLimit()
    {
      // Parks the limit at the set maximum, which EnableLowerLimit treats as no limit. Re-enabling
      // after a clear therefore does nothing until SetLowerLimit places a lower value.
      LowerLimit = WorkAreaSetMax;
      LowerLimitActive = false;
    }

    public void DisableLowerLimit()
    {
      LowerLimitActive = false;
    }

    public void EnableLowerLimit()
    {
      // Strictly below: a limit equal to WorkAreaSetMax stays inactive.
      if (LowerLimit < WorkAreaSetMax)
      {
        LowerLimitActive = true;
      }
    }
    

    public void AssertWorkArea(double position)
    {
      // NaN is checked first because every comparison with NaN is false, so it would otherwise
      // pass both range checks below.
      if (double.IsNaN(position))
      {
        throw new WorkAreaExceededException(string.Format(CultureInfo.InvariantCulture, "Attempt to move {0}-axis NaN", Name));
      }
      // Homing comes before the range checks, so an unhomed axis throws MustBeHomedException even
      // for targets inside the work area.
      CheckMustbeHomed();
      // The lower bound is WorkAreaSetMin but the upper bound is CurrentlyActiveWorkAreaMax, so an
      // overruled maximum permits targets past WorkAreaSetMax. Both bounds are inclusive.
      if (position < WorkAreaSetMin)
      {
        throw new WorkAreaExceededException(string.Format(CultureInfo.InvariantCulture, Resources.F3_Attempt_to_beyond_the_minimum_work_area, Name, Constants.MICROMETERS * position, Constants.MICROMETERS * WorkAreaSetMin));
      }
      if (position > CurrentlyActiveWorkAreaMax)
      {
        throw new WorkAreaExceededException(string.Format(CultureInfo.InvariantCulture, Resources.F3_Attempt_to_beyond_the_maximum_work_area, Name, Constants.MICROMETERS * position, Constants.MICROMETERS * CurrentlyActiveWorkAreaMax));

      }
    }

    public void CheckMustbeHomed()
    {
      // Throws instead of returning a flag, so a caller stops at the first unhomed use.
      if (!Homed)
      {
        throw new MustBeHomedException(string.Format("The {0}-stage should be homed before moving to an absolute position", Name));
      }
    }

    public string Name
    {
      get
      {
        return AxisId.ToString();
      }
    }

    /// <summary>
    /// Handles start unsignaled, so a wait blocks until code sets them. Calling this again assigns
    /// new handles in place of the existing ones.
    /// </summary>
    public virtual void InitializeWaitHandles()
    {
      WaitReadyPositioning = new ManualResetEvent(false);
      WaitReadyGetPosition = new ManualResetEvent(false);
    }

    /// <summary>
    /// This function should not move the head, but assumes the position offset was allready set.
    /// </summary>
    public double ClipPosition(double position)
    {
      if (position < WorkAreaMin)
      {
        return WorkAreaMin;
      }
      else if (position > WorkAreaMaxCalibrated)
      {
        return WorkAreaMaxCalibrated;
      }
      else
      {
        return position;
      }
    }

    /// <summary>
    /// The internal builders give derived overrides of the virtual factories the base control to
    /// fall back on or wrap.
    /// </summary>
    internal UIElement GetBaseUiElementManualControl(Motherboard motherBoard)
    {      
      return new UserControlManualControlBaseAxisLinear(this, motherBoard);
    }

    public virtual UIElement GetUiElementManualControl(Motherboard motherBoard)
    {
      return GetBaseUiElementManualControl(motherBoard);
    }

    internal UIElement GetBaseUiElementEditProperies(IUserRightsEvaluator userRightsEvaluator)
    {
      return new UserControlEditBaseAxisLinearProperties(this, userRightsEvaluator);
    }
    
    public virtual UIElement GetUiElementEditProperies(IUserRightsEvaluator userRightsEvaluator)
    {
      return GetBaseUiElementEditProperies(userRightsEvaluator);
    }

    public UIElement GetUiElementAxisSettings(CoreCondorSigma tester)
    {
      return new UserControlAxisSettings(this, tester);
    }

    /// <summary>
    /// Returns an empty control by default; derived axes can override it.
    /// </summary>
    public virtual UIElement GetUiElementTemperatureCorrection(CoreCondorSigma coreCondorSigma)
    {
      return new UserControl();
    }    

    public void ResetRelPosition()
    {
      // RelPosition reads 0 at the current position from here on; AbsPosition does not change, so
      // only RelPosition is notified.
      nullPosition = AbsPosition;
      OnPropertyChanged("RelPosition");
    }

    public XmlSchema GetSchema()
    {
      // Returning null is the usual IXmlSerializable answer for GetSchema.
      return null;
    }

    protected virtual bool ReadXMLElement(string elementName, XmlReader reader)
    {
      // Each case consumes the element text with ReadString and returns true. Grouped cases accept
      // alternative element names for the same property. Unknown names go to
      // HandleUnhandledElement and return false, so an override can tell whether this method
      // handled the element. double.Parse throws on text that is not an invariant-culture number.
      switch (elementName)
      {
        case GenericRootElementName:
          // Enum.Parse is case-sensitive here and throws for a name that is not a MotionAxes
          // member.
          AxisId = (MotionAxes)Enum.Parse(typeof(MotionAxes), reader.ReadString());
          return true;
        case "SkipVelocityMinJoystick":
        case "SkipVelocityMin":
          SkipVelocityMin = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "SkipVelocityMaxJoystick":
        case "SkipVelocityMax":
          SkipVelocityMax = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "WorkAreaMin":
          WorkAreaMin = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "WorkAreaMax":
          WorkAreaMax = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "WorkAreaSetMin":
          WorkAreaSetMin = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "WorkAreaSetMax":
          WorkAreaSetMax = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "MaxSpeedSet":
        case "MaxSpeedUser":
          MaxSpeedUser = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "MaxSpeedWhileTesting":
          MaxSpeedWhileTesting = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "MaxVelocity":
        case "MaxSpeed":
        case "MaxSpeedMachine":
          MaxSpeedMachine = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "Hysteresis":
        case "HysteresisDown":
          HysteresisDown = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "HysteresisUp":
          HysteresisUp = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "CalibrationFactor":
          CalibrationFactor = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "ScalingFactor":
          ScalingFactor = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "MaxSpeedJoystick":
          MaxSpeedJoystick = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "MaxSpeedJoystickLimitedUser":
          MaxSpeedJoystickLimitedUser = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "DistanceJoystickProfile":
          DistanceJoystickProfile = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "JoystickProfileF3":
          JoystickProfileF3 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "JoystickProfileF2":
          JoystickProfileF2 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "JoystickProfileF1":
          JoystickProfileF1 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "JoystickProfileF0":
          JoystickProfileF0 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "MovesHead":
          MovesHead = bool.Parse(reader.ReadString());
          return true;
        case "HomePositionOffset":
          HomePositionOffset = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
          return true;
        case "adc":
        case "Adc":
        case "ADC":
          // The ADC content is read only to move the reader past it; the resulting object is not
          // kept.
          try
          {
            LocalXmlUtils.Read<BaseADC>(reader);
          }
          catch (UtilsManaged.GetTypeException)
          {
            // Workaround because both serialized BaseADC object and serialized AdcNi6289DualAdc object start with the tag "ADC".
            BaseADC adcRead = new BaseADC();
            adcRead.ReadXml(reader);
          }
          
          return true;
        case "ExtMotPltfGen1Parameters":
        case "ClosedLoopFeedForwardAndPIDParameters":
          // Each occurrence builds a fresh parameter object, so a repeated element replaces the
          // earlier one.
          ClosedLoopFeedForwardAndPIDParameters = new ClosedLoopFeedForwardAndPIDParameters();
          ClosedLoopFeedForwardAndPIDParameters.ReadXml(reader);
          return true;
        default:
          UtilsManaged.XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
          return false;
      }
    }

    public void ReadXml(XmlReader reader)
    {
      // Walks the nodes after the current position and hands each start element to the overridable
      // ReadXMLElement. Other node types are skipped, and the loop also ends when the stream runs
      // out.
      while (reader.Read())
      {
        switch (reader.NodeType)
        {
          case XmlNodeType.Element:
            ReadXMLElement(reader.Name, reader);
            break;
          case XmlNodeType.EndElement:
            if (reader.Name == GenericRootElementName)
            {
              // Every load resets the lower limit, leaving LowerLimit at WorkAreaSetMax and
              // inactive instead of restoring it from the file.
              ClearLowerLimit();
              reader.ReadEndElement();
              return;
            }
            break;
        }
      }
    }

    public virtual void WriteXml(XmlWriter writer)
    {
      // Runs first so the written values are the clamped ones; this changes the object's own
      // fields, not just the output.
      EnforceNaturalLimits();

      // Numbers use the round-trip "R" format with the invariant culture, so ReadXMLElement's
      // double.Parse gets back the same values. Each element name here is one of the names
      // ReadXMLElement accepts.
      writer.WriteElementString(GenericRootElementName, AxisId.ToString());
      writer.WriteElementString("SkipVelocityMin", SkipVelocityMin.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("SkipVelocityMax", SkipVelocityMax.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("WorkAreaMin", WorkAreaMin.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("WorkAreaMax", WorkAreaMax.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("WorkAreaSetMin", WorkAreaSetMin.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("WorkAreaSetMax", WorkAreaSetMax.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxSpeedWhileTesting", MaxSpeedWhileTesting.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxSpeedMachine", MaxSpeedMachine.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxSpeedUser", MaxSpeedUser.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("HysteresisDown", HysteresisDown.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("HysteresisUp", HysteresisUp.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("CalibrationFactor", CalibrationFactor.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("ScalingFactor", ScalingFactor.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxSpeedJoystick", MaxSpeedJoystick.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxSpeedJoystickLimitedUser", MaxSpeedJoystickLimitedUser.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("DistanceJoystickProfile", DistanceJoystickProfile.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("JoystickProfileF3", JoystickProfileF3.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("JoystickProfileF2", JoystickProfileF2.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("JoystickProfileF1", JoystickProfileF1.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("JoystickProfileF0", JoystickProfileF0.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MovesHead", MovesHead.ToString());
      writer.WriteElementString("HomePositionOffset", HomePositionOffset.ToString("R", CultureInfo.InvariantCulture));

      if (ClosedLoopFeedForwardAndPIDParameters != null)
      {
        // Written only when set; ReadXMLElement recognises this name and rebuilds a new object
        // from it.
        writer.WriteStartElement("ClosedLoopFeedForwardAndPIDParameters");
        ClosedLoopFeedForwardAndPIDParameters.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    public virtual void SanityCheck()
    {
      // Only the Adc axis is affected, and the flag is only ever switched on here.
      if (AxisId == MotionAxes.Adc)
      {
        ShowHysteresisInUI = true;
      }
    }

    public void EnforceNaturalLimits()
    {
      // These work-area checks read through getters that already clamp, so they rarely change
      // anything; the speed caps below make the real changes.
      if (WorkAreaSetMin < WorkAreaMinCalibrated)
      {
        WorkAreaSetMin = WorkAreaMinCalibrated;
      }

      if (WorkAreaSetMax > WorkAreaMaxCalibrated)
      {
        WorkAreaSetMax = WorkAreaMaxCalibrated;
      }

      if (MaxSpeedUser > MaxSpeedMachine)
      {
        MaxSpeedUser = MaxSpeedMachine;
      }

      if (MaxSpeedJoystick > MaxSpeedMachine)
      {
        MaxSpeedJoystick = MaxSpeedMachine;
      }

      // Example: machine speed 0.02 and joystick 0.05 give a joystick speed of 0.02. Then a
      // limited speed of 0.008 stays, while 0.03 becomes 0.02.
      MaxSpeedJoystickLimitedUser = Math.Min(MaxSpeedJoystickLimitedUser, MaxSpeedJoystick);
    }

    public override bool Equals(object other)
    {
      // Null and unrelated types fail the type test and give false; a match goes to the typed
      // Equals.
      if (other is BaseAxisLinear)
      {
        return Equals(other as BaseAxisLinear);
      }
      else
      {
        return false;
      }
    }

    public override int GetHashCode()
    {

      // XORs the hashes of the same fields that Equals compares, so equal objects get equal
      // hashes. All of these are settable, so mutating any of them changes the hash of an instance
      // already held in a hash-based collection.
      int hashcode =  AxisId.GetHashCode() ^
        SkipVelocityMin.GetHashCode() ^ SkipVelocityMax.GetHashCode() ^ WorkAreaMin.GetHashCode() ^ WorkAreaMax.GetHashCode() ^ WorkAreaSetMin.GetHashCode() ^ 
        WorkAreaSetMax.GetHashCode() ^ MaxSpeedWhileTesting.GetHashCode() ^ 
        MaxSpeedMachine.GetHashCode() ^ MaxSpeedUser.GetHashCode() ^ HysteresisDown.GetHashCode() ^ HysteresisUp.GetHashCode() ^
        CalibrationFactor.GetHashCode() ^ ScalingFactor.GetHashCode() ^ 
        MaxSpeedJoystick.GetHashCode() ^ MaxSpeedJoystickLimitedUser.GetHashCode() ^ DistanceJoystickProfile.GetHashCode() ^
        JoystickProfileF3.GetHashCode() ^ JoystickProfileF2.GetHashCode() ^ JoystickProfileF1.GetHashCode() ^ JoystickProfileF0.GetHashCode() ^
        MovesHead.GetHashCode() ^ HomePositionOffset.GetHashCode() ;

      if (ClosedLoopFeedForwardAndPIDParameters != null)
      {
        hashcode ^= ClosedLoopFeedForwardAndPIDParameters.GetHashCode();
      }

      return hashcode;
    }
    #endregion

    public override string ToString()
    {
      // Semicolon-separated axis id, four work-area values, three speeds, both hysteresis values
      // and both factors. Numbers use the default invariant format rather than "R", so they may
      // carry fewer digits than WriteXml writes.
      StringBuilder result = new StringBuilder();
      result.Append(AxisId);
      result.Append(';');
      result.Append(WorkAreaMin.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(WorkAreaMax.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(WorkAreaSetMin.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(WorkAreaSetMax.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(MaxSpeedWhileTesting.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(MaxSpeedMachine.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(MaxSpeedUser.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(HysteresisDown.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(HysteresisUp.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(CalibrationFactor.ToString(CultureInfo.InvariantCulture));
      result.Append(';');
      result.Append(ScalingFactor.ToString(CultureInfo.InvariantCulture));
      return result.ToString();
    }
    /// <summary>
    /// Compares the persisted settings only; motion state, position and homing are ignored.
    /// HysteresisUp, CalibrationFactor and ScalingFactor are compared here as GetHashCode
    /// includes them.
    /// </summary>
    public bool Equals(BaseAxisLinear other)
    {
      // A null argument gives false. Otherwise fields are compared in turn with exact double
      // equality and the method stops at the first difference, so values that differ only in the
      // last bit count as different.
      if (other == null)
      {
        return false;
      }

      if (AxisId != other.AxisId)
      {
        return false;
      }
      if (SkipVelocityMin != other.SkipVelocityMin)
      {
        return false;
      }
      if (SkipVelocityMax != other.SkipVelocityMax)
      {
        return false;
      }
      if (WorkAreaMin != other.WorkAreaMin)
      {
        return false;
      }
      if (WorkAreaMax != other.WorkAreaMax)
      {
        return false;
      }
      if (WorkAreaSetMin != other.WorkAreaSetMin)
      {
        return false;
      }
      if (WorkAreaSetMax != other.WorkAreaSetMax)
      {
        return false;
      }
      if (MaxSpeedWhileTesting != other.MaxSpeedWhileTesting)
      {
        return false;
      }
      if (MaxSpeedMachine != other.MaxSpeedMachine)
      {
        return false;
      }
      if (MaxSpeedUser != other.MaxSpeedUser)
      {
        return false;
      }

      if (HysteresisDown != other.HysteresisDown)
      {
        return false;
      }
      if (HysteresisUp != other.HysteresisUp)
      {
        return false;
      }
      if (CalibrationFactor != other.CalibrationFactor)
      {
        return false;
      }
      if (ScalingFactor != other.ScalingFactor)
      {
        return false;
      }
      if (MaxSpeedJoystick != other.MaxSpeedJoystick)
      {
        return false;
      }
      if (MaxSpeedJoystickLimitedUser != other.MaxSpeedJoystickLimitedUser)
      {
        return false;
      }
      if (DistanceJoystickProfile != other.DistanceJoystickProfile)
      {
        return false;
      }
      if (JoystickProfileF3 != other.JoystickProfileF3)
      {
        return false;
      }
      if (JoystickProfileF2 != other.JoystickProfileF2)
      {
        return false;
      }
      if (JoystickProfileF1 != other.JoystickProfileF1)
      {
        return false;
      }
      if (JoystickProfileF0 != other.JoystickProfileF0)
      {
        return false;
      }
      if (MovesHead != other.MovesHead)
      {
        return false;
      }
      if (HomePositionOffset != other.HomePositionOffset)
      {
        return false;
      }

      if (!UtilsManaged.Utils.Equals(ClosedLoopFeedForwardAndPIDParameters, other.ClosedLoopFeedForwardAndPIDParameters))
      {
        return false;
      }

      return true;
    }

    internal void InitializeNewlyIntroducedParameters() 
    {
      // Defaults apply only when all six joystick values read as zero, which is taken as never
      // configured; any non-zero value keeps everything as loaded.
      if (!NewlyIntroducedJoystickParametersHaveBeenSet() )
      {
        // Copies the getter's clamped value, so this is at most MaxSpeedMachine and at least
        // minimumMaxSpeed.
        MaxSpeedJoystick = MaxSpeedUser;
        DistanceJoystickProfile = 0.005;
        JoystickProfileF3 = 1;
        JoystickProfileF2 = 0;
        JoystickProfileF1 = 0;
        JoystickProfileF0 = 0;
        // Name is the AxisId text, upper-cased so names that differ only in case match.
        switch (Name.ToUpper())
        {
          case "X":
          case "Y":
            break;
          case "Z":
            // The Z axis gets a longer profile distance and non-zero F2 and F1. The
            // DistanceJoystickProfile getter still caps the distance at half the raw span, e.g.
            // 0.002 for a span of 0.004.
            DistanceJoystickProfile = 0.02;
            JoystickProfileF2 = 1;
            JoystickProfileF1 = 1;
            break;
          default:
            break;
        }
      }
    }

    public double MaxSpeedJoystickLimitedUser { get; set; } = 0.005; // This assumes units in meters.

    internal double GetMaxJoystickSpeed(OperatorJoystickSpeedLevel operatorJoystickSpeedLevel, OperatorJoystickSpeedRequestLevel operatorJoystickSpeedRequestLevel)
    {
      // The max. speed always depends on the OperatorJoystickSpeedRequestLevel, but the OperatorJoystickSpeedLevel only in higher levels of the OperatorJoystickSpeedRequestLevel.
      switch (operatorJoystickSpeedRequestLevel)
      {
        case OperatorJoystickSpeedRequestLevel.MechanicalOnly:
          // Any level above Zero returns the fixed overload speed; Zero and anything ordered below
          // it return 0.
          if (operatorJoystickSpeedLevel <= OperatorJoystickSpeedLevel.Zero)
          {
            return 0;
          }
          else
          {
            return maxSpeedWhenResolvingSensorOverload;
          }
        case OperatorJoystickSpeedRequestLevel.BacksideOnly:
        case OperatorJoystickSpeedRequestLevel.AuxUi:
        case OperatorJoystickSpeedRequestLevel.CheckinAutomationHandler:
          switch (operatorJoystickSpeedLevel)
          {
            // The default label shares the Zero branch, so an unlisted level value stops the axis.
            default:
            case OperatorJoystickSpeedLevel.Zero:
              return 0;
            case OperatorJoystickSpeedLevel.One:
            case OperatorJoystickSpeedLevel.Two:
              return Math.Min(MaxSpeedJoystickLimitedUser, MaxSpeedUser);
            case OperatorJoystickSpeedLevel.Three:
              return Math.Min(MaxSpeedJoystick, MaxSpeedUser);
          }
        // Same as the group above, except that level One also yields 0.
        case OperatorJoystickSpeedRequestLevel.CheckinHandler:
          switch (operatorJoystickSpeedLevel)
          {
            default:
            case OperatorJoystickSpeedLevel.Zero:
            case OperatorJoystickSpeedLevel.One:
              return 0;
            case OperatorJoystickSpeedLevel.Two:
              return Math.Min(MaxSpeedJoystickLimitedUser, MaxSpeedUser);
            case OperatorJoystickSpeedLevel.Three:
              return Math.Min(MaxSpeedJoystick, MaxSpeedUser);
          }
        // Unlisted request levels stop the axis.
        default:
          return 0;
      }
    }

    private bool NewlyIntroducedJoystickParametersHaveBeenSet()
    {
      // Zero marks each value as unset. DistanceJoystickProfile is read through its getter, so a
      // negative stored distance also counts as zero.
      if (MaxSpeedJoystick != 0)
      {
        return true;
      }
      if (DistanceJoystickProfile != 0)
      {
        return true;
      }
      if (JoystickProfileF3 != 0)
      {
        return true;
      }
      if (JoystickProfileF2 != 0)
      {
        return true;
      }
      if (JoystickProfileF1 != 0)
      {
        return true;
      }
      if (JoystickProfileF0 != 0)
      {
        return true;
      }
      return false;
    }
    #region IDisposable implementation

    public event EventHandler<HomingStateEventArgs> HomingStateChanged;
    protected virtual void Dispose(bool disposing)
    {
      // _disposed is set only on the disposing path, so a call with false does nothing and a later
      // Dispose() still releases the handles. The null checks let a handle that was never created
      // be skipped.
      if (!_disposed)
      {
        if (disposing)
        {                    
          if (WaitReadyPositioning != null)
          {
            WaitReadyPositioning.Dispose();
            WaitReadyPositioning = null;
          }
          if (WaitReadyGetPosition != null)
          {
            WaitReadyGetPosition.Dispose();
            WaitReadyGetPosition = null;
          }          
          _disposed = true;
        }
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Suppress finalization.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Guards Dispose(bool) so the handles are released at most once.
    /// </summary>
    private bool _disposed = false;

    #endregion
  }
}
