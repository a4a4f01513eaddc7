/*
 * Defines the abstract base for force sensors: it holds identity, rating, calibration data, an ADC
 * window and filter settings as change-notifying properties, and turns them to and from XML
 * element by element. Derived sensors supply ReadXml and may override ReadXMLElement, whose switch
 * maps each element name that WriteXml emits back onto a property and also absorbs older element
 * names. Filter file names are parsed for a cut-off frequency, and five times that value is
 * proposed as the sample frequency. SanityCheck and ReportConfiguration work on whatever state has
 * been loaded, and Equals and GetHashCode draw on the same set of persisted members.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;
using System.Reflection;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using System.Collections.Generic;
using WELRORA.BaseClasses;
using WELRORA.SensorAssemblies.Views;
using WELRORA.SensorAssemblies.ViewModels;
using System.IO;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.MeasurementUnitInterface;
using System.Linq;

namespace WELRORA.CondorSigma {
  #region Serialized as xml representation

  /// <summary>
  /// Equality, XML writing, sanity checks and report output are implemented here for every derived
  /// sensor, while DefaultCollisionDetectForce, GetSensorType and ReadXml are left abstract for
  /// them.
  /// </summary>
  public abstract class BaseSensor : SimpleINotifyPropertyChangedImplementation, ISensor, ISupportsReportConfiguration, IXmlSerializable, IEquatable<BaseSensor> {
    #region Constants
    internal const string GenericRootElementName = "Sensor";
    public static readonly string SerialNrUnInitializedSensor = "---------";
    /// <summary>
    /// The calibration process will apply a margin to this value
    /// Even if the sensor is factory calibrated and could handle 100% of its rated range, we avoid this to avoid getting trouble
    /// due to out of rage conversions if we push the sensor to the limit during full_c
    /// </summary>
    public static readonly double ForceMargin = 1.02;
    #endregion

    #region Constructors
    /// <summary>
    /// Field initializers, MaxADCount among them, run before this body, so the ADC window can be
    /// derived from it: floor(0.05 × 8388607) = floor(419430.35) = 419430 and ceil(0.95 × 8388607)
    /// = ceil(7969176.65) = 7969177.
    /// </summary>
    public BaseSensor() {
      // Starts from the sample data of SensorCalibrationData rather than null, so SanityCheck,
      // which dereferences CalibrationData, has an object to work on before any XML is read.
      CalibrationData = SensorCalibrationData.GetSampleSensorCalibrationData();
      TemperatureCalibrationData = new TemperatureCalibrationData();
      AdcLevelMin = (int)Math.Floor(0.05 * MaxADCount);
      AdcLevelMax = (int)Math.Ceiling(0.95 * MaxADCount);
      FilterMeasurement = new DspFilterDefinedByCoefficients();
      // CorrelationFactor 1.0 lies inside the 0.5 to 2.0 range that SanityCheck accepts, and
      // DeflectionConstant starts at 0.0, the same value ReadXMLElement substitutes for a stored
      // 1.0.
      CorrelationFactor = 1.0;
      DeflectionConstant = 0.0;
      XTraGain = 1.0;
    }

    /// <summary>
    /// This constructor does not chain to the default one, so a null source leaves every member at
    /// its type default or field initializer, including a null CalibrationData; a source of the
    /// same runtime type is refused with CopyCtorDoesNotImplementDeepCopy.
    /// </summary>
    public BaseSensor(BaseSensor p)
    {
      if (p == null) { return; }
      if (p.GetType() == GetType()) {
        throw new CopyCtorDoesNotImplementDeepCopy("Copy ctor not suitable for copying, transforming only");
      }

      // Reference members such as CalibrationData and TemperatureCalibrationData are assigned, not
      // cloned, so source and result share those objects; TouchdownProviderType,
      // FilterMeasurement, MaxCalValue and NrOfTests are not copied and keep their initial values.
      Name = p.Name;
      SerialNumber = p.SerialNumber;
      ManufacturingDate = p.ManufacturingDate;
      MaxValue = p.MaxValue;
      MaxLandingSpeed = p.MaxLandingSpeed;
      CalibrationData = p.CalibrationData;
      TemperatureCalibrationData = p.TemperatureCalibrationData;
      CorrelationFactor = p.CorrelationFactor;
      DeflectionConstant = p.DeflectionConstant;
      XTraGain = p.XTraGain;
      EnableFilterNullTracking = p.EnableFilterNullTracking;
      NameFilterNullTracking = p.NameFilterNullTracking;
      EnableFilterScreenUpdate = p.EnableFilterScreenUpdate;
      NameFilterScreenUpdate = p.NameFilterScreenUpdate;
      EnableFilterToolProtectAndTouchdownDetection = p.EnableFilterToolProtectAndTouchdownDetection;
      NameFilterToolProtectAndTouchdownDetection = p.NameFilterToolProtectAndTouchdownDetection;
      EnableFilterMeasurement = p.EnableFilterMeasurement;
      NameFilterMeasurement = p.NameFilterMeasurement;
      NameFilterCalibration = p.NameFilterCalibration;
      AdcLevelMin = p.AdcLevelMin;
      AdcLevelMax = p.AdcLevelMax;
    }
    #endregion

    #region Abstract
    public abstract double DefaultCollisionDetectForce { get; }

    public abstract Type GetSensorType();

    /// <remarks>
    /// IXmlSerializable members
    /// </remarks>
    public abstract void ReadXml(XmlReader reader);
    #endregion

    #region Properties
    /// <summary>
    /// Questionable if this is the best way to implement 'summing up' of the type
    /// But it is very convenient...
    /// Allows for instance a class name of 'SensorNanoS' as a string, while not being required to explicitly implement an abstract method throughout all derived sensor classes
    /// </summary>
    public string Type => GetType().Name;

    private string _name;
    /// <summary>
    /// Unlike most setters here, Name and SerialNumber raise PropertyChanged on every assignment,
    /// even when the new value equals the old one.
    /// </summary>
    public string Name {
      get => _name;
      set {
        _name = value;
        OnPropertyChanged(nameof(Name));
      }
    }

    private string _serialNumber;
    public string SerialNumber {
      get => _serialNumber;
      set {
        _serialNumber = value;
        OnPropertyChanged(nameof(SerialNumber));
      }
    }

    private DateTime _manufacturingDate;
    public DateTime ManufacturingDate {
      get => _manufacturingDate;
      set {
        if (_manufacturingDate != value) {
          _manufacturingDate = value;
          OnPropertyChanged(nameof(ManufacturingDate));
        }
      }
    }

    private double _maxValue;
    public double MaxValue {
      get => _maxValue;
      set {
        if (_maxValue != value) {
          _maxValue = value;
          // Any change of rating discards MaxCalValue by writing the backing field directly, so no
          // MaxCalValue change notification is raised for this reset.
          _maxCalValue = null;
          OnPropertyChanged(nameof(MaxValue));
        }
      }
    }
    /// <summary>
    /// Null after construction and after each MaxValue change; it is neither written nor read as
    /// XML, and neither Equals nor GetHashCode looks at it.
    /// </summary>
    private double? _maxCalValue;
    public double? MaxCalValue {
      get => _maxCalValue;
      set {
        if (_maxCalValue != value) {
          _maxCalValue = value;
          OnPropertyChanged(nameof(MaxCalValue));
        }
      }
    }




    private double _maxLandingSpeed;
    public double MaxLandingSpeed {
      get => _maxLandingSpeed;
      set {
        if (_maxLandingSpeed != value) {
          _maxLandingSpeed = value;
          OnPropertyChanged(nameof(MaxLandingSpeed));
        }
      }
    }

    /// <summary>
    /// Plain auto-properties without change notification; WriteXml, GetHashCode and
    /// ReportConfiguration skip a null value, but SanityCheck calls into both objects directly, so
    /// they must be non-null before it runs.
    /// </summary>
    public ICalibrationData CalibrationData { get; set; }
    public ITemperatureCalibrationData TemperatureCalibrationData { get; set; }

    private double _correlationFactor;
    public double CorrelationFactor {
      get => _correlationFactor;
      set {
        if (_correlationFactor != value) {
          _correlationFactor = value;
          OnPropertyChanged(nameof(CorrelationFactor));
        }
      }
    }

    /// <summary>
    /// A value of exactly 1.0 read from XML is replaced by 0.0 in ReadXMLElement.
    /// </summary>
    private double _deflectionConstant;
    public double DeflectionConstant {
      // Deflection per unit of Y force the tip exerts, normalized to unit of 'MaxForce'
      // Calculated on CalPoint1
      get => _deflectionConstant;
      set {
        if (_deflectionConstant != value) {
          _deflectionConstant = value;
          OnPropertyChanged(nameof(DeflectionConstant));
        }
      }
    }

    /// <summary>
    /// Inverse is both the initial value and the fallback when a stored name cannot be parsed as a
    /// TouchdownProviderType.
    /// </summary>
    private TouchdownProviderType _touchdownProviderType = TouchdownProviderType.Inverse;
    public TouchdownProviderType TouchdownProviderType {
      get => _touchdownProviderType;
      set {
        if (_touchdownProviderType != value) {
          _touchdownProviderType = value;
          OnPropertyChanged(nameof(TouchdownProviderType));
        }
      }
    }

    /// <summary>
    /// Gain for X-Tra filter for the given sensor, independent of its length
    /// </summary>
    private double _xTraGain;
    public double XTraGain {
      get => _xTraGain;
      set {
        if (_xTraGain != value) {
          _xTraGain = value;
          OnPropertyChanged(nameof(XTraGain));
        }
      }
    }

    /// <summary>
    /// Each filter use has an enable flag and a file name; for null tracking, screen update and
    /// tool protect only the name is persisted, and filter objects found for them in older XML are
    /// read and discarded.
    /// </summary>
    private bool _enableFilterNullTracking;
    public bool EnableFilterNullTracking {
      get => _enableFilterNullTracking;
      set {
        if (_enableFilterNullTracking != value) {
          _enableFilterNullTracking = value;
          OnPropertyChanged(nameof(EnableFilterNullTracking));
        }
      }
    }

    private string _nameFilterNullTracking;
    public string NameFilterNullTracking {
      get => _nameFilterNullTracking;
      set {
        if (_nameFilterNullTracking != value) {
          _nameFilterNullTracking = value;
          OnPropertyChanged(nameof(NameFilterNullTracking));
        }
      }
    }

    private bool _enableFilterScreenUpdate;
    public bool EnableFilterScreenUpdate {
      get => _enableFilterScreenUpdate;
      set {
        if (_enableFilterScreenUpdate != value) {
          _enableFilterScreenUpdate = value;
          OnPropertyChanged(nameof(EnableFilterScreenUpdate));
        }
      }
    }

    private string _nameFilterScreenUpdate;
    public string NameFilterScreenUpdate {
      get => _nameFilterScreenUpdate;
      set {
        if (_nameFilterScreenUpdate != value) {
          _nameFilterScreenUpdate = value;
          OnPropertyChanged(nameof(NameFilterScreenUpdate));
        }
      }
    }

    private bool _enableFilterToolProtectAndTouchdownDetection;
    public bool EnableFilterToolProtectAndTouchdownDetection {
      get => _enableFilterToolProtectAndTouchdownDetection;
      set {
        if (_enableFilterToolProtectAndTouchdownDetection != value) {
          _enableFilterToolProtectAndTouchdownDetection = value;
          OnPropertyChanged(nameof(EnableFilterToolProtectAndTouchdownDetection));
        }
      }
    }

    private string _nameFilterToolProtectAndTouchdownDetection;
    public string NameFilterToolProtectAndTouchdownDetection {
      get => _nameFilterToolProtectAndTouchdownDetection;
      set {
        if (_nameFilterToolProtectAndTouchdownDetection != value) {
          _nameFilterToolProtectAndTouchdownDetection = value;
          OnPropertyChanged(nameof(NameFilterToolProtectAndTouchdownDetection));
        }
      }
    }

    private bool _enableFilterMeasurement;
    public bool EnableFilterMeasurement {
      get => _enableFilterMeasurement;
      set {
        if (_enableFilterMeasurement != value) {
          _enableFilterMeasurement = value;
          OnPropertyChanged(nameof(EnableFilterMeasurement));
        }
      }
    }

    /// <summary>
    /// The only filter held as an object; the setter compares references, so assigning a distinct
    /// but equal filter still raises a notification, and WriteXml stores the object only while
    /// NameFilterMeasurement is null.
    /// </summary>
    private IDspFilter _filterMeasurement;
    public IDspFilter FilterMeasurement {
      get => _filterMeasurement;
      set {
        if ((_filterMeasurement != value)) {
          _filterMeasurement = value;
          OnPropertyChanged(nameof(FilterMeasurement));
        }
      }
    }

    private string _nameFilterMeasurement;
    public string NameFilterMeasurement {
      get => _nameFilterMeasurement;
      set {
        if (_nameFilterMeasurement != value) {
          _nameFilterMeasurement = value;
          OnPropertyChanged(nameof(NameFilterMeasurement));
        }
      }
    }

    /// <summary>
    /// Only the file name is kept; a FilterCalibration element found in XML is consumed and
    /// reported as an error instead of being restored.
    /// </summary>
    private string _nameFilterCalibration;
    public string NameFilterCalibration {
      get => _nameFilterCalibration;
      set {
        if (_nameFilterCalibration != value) {
          _nameFilterCalibration = value;
          OnPropertyChanged(nameof(NameFilterCalibration));
        }
      }
    }

    // ADC@1
    public int AdcLevelMin { get; set; }
    // ADC@2
    public int AdcLevelMax { get; set; }

    /// <summary>
    /// Backed by _nrOfTests and notifies on change; it is not written to XML, compared in Equals or
    /// included in the hash.
    /// </summary>
    public int NrOfTests {
      get => _nrOfTests;
      set {
        if (_nrOfTests != value) {
          _nrOfTests = value;
          OnPropertyChanged(nameof(NrOfTests));
        }
      }
    }
    #endregion

    #region Fields
    /// <summary>
    /// Instance readonly field set by its initializer before any constructor body runs, which lets
    /// the default constructor scale AdcLevelMin and AdcLevelMax from it.
    /// </summary>
    public readonly int MaxADCount = 8388607;
    public readonly int MinADCount;
    private int _nrOfTests;
    #endregion

    #region Convenience methods
    /// <summary>
    /// Set the polynominal coefficients
    /// </summary>
    /// <param name="calibrationValuesLowerOrderFirst"></param>
    /// <remarks>Some classes (CollisionSensorWithPAxis for instance)  need to tweak the polynominal coefficients</remarks>
    public void SetCalibrationValues(double[] calibrationValuesLowerOrderFirst) {
      // Coefficients reach the calibration only when it implements ICalibrationDataPolynominal;
      // for any other implementation, or a null CalibrationData, the call does nothing and reports
      // nothing.
      if (CalibrationData is ICalibrationDataPolynominal theCalibrationData) {
        theCalibrationData.Update(calibrationValuesLowerOrderFirst);
      }
    }

    /// <summary>
    /// Each call builds a new control bound to this sensor; the method is virtual, so a derived
    /// sensor can return its own screen.
    /// </summary>
    public virtual UIElement GetUIElementSensorInfo(IUserRightsEvaluator userRightsEvaluator, int displayLevel, bool allowEditing = true) {
      return new UserControlSensorInfo(this, userRightsEvaluator, displayLevel);
    }

    public UIElement GetUIElementSimpleCalibrationScreen(ISensorController sensorController) {
      return new UserControlSimpleCalibrationScreen(sensorController, this);
    }

    /// <summary>
    /// These interfaces are essentially simple wrappers around static WPF screens.
    /// For several sensors, static wpf screens with dynamic parts will do the trick
    /// For a more uniqe sensor, additonal interface classes can be made.
    /// </summary>
    /// <returns></returns>
    public virtual UIElement GetUIElementSensorEditProperties(IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParameters) {
      return new UserControlEditSensorProperties(this, userRightsEvaluator, machineParameters);
    }

    public virtual Window GetWindowChangeTool(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, List<UserControl> toolToCameraControls, 
                                              UIElement changeTweezerControl, IUserRightsEvaluator userRightsEvaluator, UIElement concentricitywizard = null) {
      return new WindowChangeTool(new ViewModelChangeTool(tester, measurementUnit, sensorAssembly, userRightsEvaluator, null, concentricitywizard), toolToCameraControls, changeTweezerControl);
    }

    public bool IsSuitableForForce(double forceLimit) {
      bool result;
      // The limit is raised by ForceMargin before comparing: a sensor rated 100 accepts a limit of
      // 98 (98 × 1.02 = 99.96) but rejects 99 (99 × 1.02 = 100.98); the test is strict, so a
      // product exactly equal to MaxValue still passes.
      if (forceLimit * ForceMargin > MaxValue) {
        result = false;
      } else {
        result = true;
      }
      return result;
    }

    /// <summary>
    /// Boolean method to indicate if sensor can be used for repeatability assessment on a test wafer (so without being calibrated)
    /// </summary>
    /// <param name="forcerange">Force range of a test wafer</param>
    /// <returns></returns>
    public bool IsSuitableForForceRange(double forcerange) {
      //Margin of -10% and +40%
      double minusTenPercentOfforcerange = forcerange * 0.90;
      double plusFourtyPercentOfforcerange = forcerange * 1.40;
      
      // Both ends are inclusive: for a force range of 100 the window is 90 to 140, so MaxValue 90
      // or 140 passes and 89 or 141 fails.
      if (MaxValue >= minusTenPercentOfforcerange && MaxValue <= plusFourtyPercentOfforcerange) {
          return true;
      }
      return false;
    }
    #endregion

    #region Filter related
    /// <summary>
    /// Sample frequency for 'measurement' filter
    /// </summary>
    /// <returns>Frequency in Hz</returns>
    public double GetSampleFrequencyFromMeasurementFilterName() => SamplingFrequencyFromName(NameFilterMeasurement);

    /// <summary>
    /// Sample frequency for 'calibration' filter
    /// </summary>
    /// <returns>Frequency in Hz</returns>
    public double GetSampleFrequencyFromCalibrationFilterName() => SamplingFrequencyFromName(NameFilterCalibration);

    /// <summary>
    /// Extract cut off frequency from file name
    /// Assumes something like, for instance 'X200Hz_0001.flt' (for 200Hz), or 'X40Hz-SlowStep90.txt' (for 40Hz)
    /// </summary>
    private static double CutOffFrequencyFromName(string filtername)
    {
      // A null or empty name skips the parsing and reaches the throw at the end of the method.
      if(!string.IsNullOrEmpty(filtername)) { 
        try {
          // seperator is '-' (things may follow its name after this -, which we need to discssard)
          int splitIndex = filtername.IndexOf("-");
          // Only the text before the first '-' is parsed. Without one, the whole name is parsed.
          string filternameWithoutExtension = splitIndex >= 0 ? filtername.Substring(0, splitIndex) : filtername;
          // The search ignores case, so 'mHz' matches here too and the number is divided by 1000:
          // 'X500mHz.flt' parses '500' and gives 0.5.
          int hzIx = filternameWithoutExtension.IndexOf("MHz", StringComparison.OrdinalIgnoreCase);
          // The unit must start after index 0; a name beginning with the unit leaves no digits and
          // is treated as not found.
          if (hzIx > 0) {
            // "MHz" is tried before "Hz" because "Hz" also matches inside "MHz". The number is
            // read from index 1 up to the unit, so the one-character prefix is skipped.
            double res = Convert.ToDouble(filternameWithoutExtension.Substring(1, hzIx - 1)) / 1000.0;
            return res;
          }
          hzIx = filternameWithoutExtension.IndexOf("Hz", StringComparison.OrdinalIgnoreCase);
          if (hzIx > 0) {
            // Worked example: "X200Hz-a.flt" keeps "X200Hz", finds "Hz" at index 4, and parses
            // Substring(1, 3) = "200", giving 200.
            double res = Convert.ToDouble(filternameWithoutExtension.Substring(1, hzIx - 1));
            return res;
          }
        }
        catch (Exception exc) {
          // Parse failures keep the original exception as the inner one; a name with no unit at
          // all falls through to the throw after the try, which has no inner exception.
          throw new CannotDetermineCutofFrequencyFromFileNameException($"Cannot determine cut off frequency from '{Path.GetFileNameWithoutExtension(filtername)}'", exc);
        }
      }
      throw new CannotDetermineCutofFrequencyFromFileNameException($"Cannot determine cut off frequency from '{Path.GetFileNameWithoutExtension(filtername)}'");
    }

    /// <summary>
    /// Calculate sampling frequency from filter name
    /// </summary>
    /// <param name="filtername"></param>
    /// <returns>Frequency in Hz</returns>
    private double SamplingFrequencyFromName(string filtername) {
      // Both public frequency getters pass through here, so each of them throws while
      // EnableFilterMeasurement is false, the calibration one included.
      if (EnableFilterMeasurement==false) {
        throw new CannotDetermineCutofFrequencyFromFileNameException($"Cannot determine cut off frequency because the measurement filter has been disabled");
      }
      double cutoffFrequencyHz = CutOffFrequencyFromName(filtername);
      // The proposal is five times the cut-off: a 40 Hz filter gives 200 Hz and a 200 Hz filter
      // gives 1000 Hz, and the result is also written to the trace.
      double sampleFrequencyHz = 5 * cutoffFrequencyHz;
      Trace.WriteLine(FormattableString.Invariant($"Proposed sample frequency when using filter '{Path.GetFileNameWithoutExtension(filtername)}' with cutoff frequency of {cutoffFrequencyHz:F0} [Hz] = {sampleFrequencyHz:F0} [Hz]"));
      return sampleFrequencyHz;
    }
    #endregion

    #region XML
    /// <summary>
    /// Consumes the content of one child element named elementName and returns true; an unknown
    /// name is handed to XmlUtils.HandleUnhandledElement and false is returned, so an override can
    /// try its own names and fall back here.
    /// </summary>
    protected virtual bool ReadXMLElement(string elementName, XmlReader reader) {
      switch (elementName) {
        // The version text is read only to move the reader past the element; its value is not
        // kept.
        case "AssemblyVersion": {
            reader.ReadString();
            break;
          }
        case "Name": {
            Name = reader.ReadString();
            break;
          }
        case "SerialNumber": {
            SerialNumber = reader.ReadString();
            break;
          }
        case "ManufacturingDate": {
            // Reads back the 'o' round-trip text written by WriteXml, and RoundtripKind keeps the
            // DateTimeKind it was written with.
            ManufacturingDate = DateTime.Parse(reader.ReadString(), null, DateTimeStyles.RoundtripKind);
            break;
          }
        case "MinValue": {
            double minValue = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            break;
          }
        case "MaxValue": {
            // Going through the property also clears MaxCalValue.
            MaxValue = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            break;
          }
        case "MaxLandingSpeed": {
            MaxLandingSpeed = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            break;
          }
        case "CalibrationData": {
            CalibrationData = LocalXmlUtils.Read<ICalibrationData>(reader);
            break;
          }
        case "TemperatureCalibrationData": {
            TemperatureCalibrationData = LocalXmlUtils.Read<ITemperatureCalibrationData>(reader);
            break;
          }
        case "RecommendedTouchdownParameters": {
            var t = LocalXmlUtils.Read<ITouchdownParameters>(reader);
            // Not maintained, not used
            break;
          }
        case "TouchdownParameters": {
            var t = LocalXmlUtils.Read<ITouchdownParameters>(reader);
            // Uses MaxValue as read so far, so in a file where this element comes before MaxValue
            // the conversion sees the earlier value.
            CompatibilityTouchdownParameters.FromObsoleteClasses(t, MaxValue);
            break;
          }
        case "CorrelationFactor": {
            CorrelationFactor = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            break;
          }
        case "DeflectionConstant": {
            DeflectionConstant = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            if (DeflectionConstant == 1.0) { // Sensors get a value of '1' if they are new.
              Trace.WriteLine("Reject a DeflectionConstant of 1");
              DeflectionConstant = 0.0;
            }
            break;
          }
        case "TouchdownProviderType": {
            // Enum.TryParse here is case-sensitive and also accepts numeric text; empty or unknown
            // text falls back to Inverse instead of failing the read.
            if (Enum.TryParse(reader.ReadString(), out TouchdownProviderType tt)) {
              TouchdownProviderType = tt;
            } else {
              TouchdownProviderType = TouchdownProviderType.Inverse;
            }
            break;
          }
        case "XTraGain": {
            XTraGain = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
            break;
          }
        case "EnableFilterNullTracking": {
            // Boolean.Parse accepts 'True' and 'False' in any letter case, which matches what
            // bool.ToString writes in WriteXml; any other text throws FormatException.
            EnableFilterNullTracking = Boolean.Parse(reader.ReadString());
            break;
          }
        case "FilterNullTracking": {
            // (Backwards compatibility)
            LocalXmlUtils.Read<IDspFilter>(reader);
            break;
          }
        case "NameFilterNullTracking": {
            NameFilterNullTracking = reader.ReadString();
            break;
          }
        case "EnableFilterScreenUpdate": {
            EnableFilterScreenUpdate = Boolean.Parse(reader.ReadString());
            break;
          }
        case "FilterScreenUpdate": {
            // (Backwards compatibility)
            LocalXmlUtils.Read<IDspFilter>(reader);
            break;
          }
        case "NameFilterScreenUpdate": {
            NameFilterScreenUpdate = reader.ReadString();
            break;
          }
        case "EnableFilterToolProtectAndTouchdownDetection": {
            EnableFilterToolProtectAndTouchdownDetection = Boolean.Parse(reader.ReadString());
            break;
          }
        case "FilterToolProtectAndTouchdownDetection": {
            // (Backwards compatibility)
            LocalXmlUtils.Read<IDspFilter>(reader);
            break;
          }
        case "NameFilterToolProtectAndTouchdownDetection": {
            NameFilterToolProtectAndTouchdownDetection = reader.ReadString();
            break;
          }
        case "EnableFilterMeasurement": {
            EnableFilterMeasurement = Boolean.Parse(reader.ReadString());
            break;
          }
        case "FilterMeasurement": {
            // Restores the explicit measurement filter object, which WriteXml writes only when
            // NameFilterMeasurement is null.
            FilterMeasurement = LocalXmlUtils.Read<IDspFilter>(reader);
            break;
          }
        case "NameFilterMeasurement": {
            NameFilterMeasurement = reader.ReadString();
            break;
          }
        case "FilterCalibration": {
            // Deliberately not kept
            LocalXmlUtils.Read<IDspFilter>(reader);
            // The element is still consumed before the error is reported, so the reader moves past
            // it like any other element.
            Utils.ReportError(new FilterStorageException("Calibration filter"));
            break;
          }
        case "NameFilterCalibration": {
            NameFilterCalibration = reader.ReadString();
            break;
          }
        case "AdcLevelMin": {
            // Int32.Parse uses the current culture, as does the plain ToString that WriteXml uses
            // for these two values.
            AdcLevelMin = Int32.Parse(reader.ReadString());
            break;
          }
        case "AdcLevelMax": {
            AdcLevelMax = Int32.Parse(reader.ReadString());
            break;
          }
        default: {
            XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
            return false;
          }
      }
      return true;
    }

    /// <summary>
    /// Returning null is the value IXmlSerializable permits here; the element layout is set
    /// entirely by ReadXml and WriteXml.
    /// </summary>
    public XmlSchema GetSchema() => null;

    public virtual void WriteXml(XmlWriter writer) {
      // Records the version of the assembly that defines the runtime sensor type; ReadXMLElement
      // reads this element and discards it.
      writer.WriteElementString("AssemblyVersion", Assembly.GetAssembly(GetType()).GetName().Version.ToString());
      // Null strings are omitted, so on reading these properties keep whatever value they had
      // before ReadXml ran.
      if (Name != null) {
        writer.WriteElementString("Name", Name);
      }
      if (SerialNumber != null) {
        writer.WriteElementString("SerialNumber", SerialNumber);
      }
      writer.WriteElementString("ManufacturingDate", ManufacturingDate.ToString("o"));
      // The 'R' format with the invariant culture produces text that Double.Parse with the
      // invariant culture turns back into the same double.
      writer.WriteElementString("MaxValue", MaxValue.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("MaxLandingSpeed", MaxLandingSpeed.ToString("R", CultureInfo.InvariantCulture));
      if (CalibrationData != null) {
        XmlUtils.XmlWriteWithTypeInfo(writer, "CalibrationData", CalibrationData as IXmlSerializable);
      }
      if (TemperatureCalibrationData != null) {
        XmlUtils.XmlWriteWithTypeInfo(writer, "TemperatureCalibrationData", TemperatureCalibrationData as IXmlSerializable);
      }
      writer.WriteElementString("CorrelationFactor", CorrelationFactor.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("DeflectionConstant", DeflectionConstant.ToString("R", CultureInfo.InvariantCulture));
      // Written as the enum member name, which the TryParse in ReadXMLElement reads back.
      writer.WriteElementString("TouchdownProviderType", TouchdownProviderType.ToString());
      writer.WriteElementString("XTraGain", XTraGain.ToString("R", CultureInfo.InvariantCulture));
      writer.WriteElementString("EnableFilterNullTracking", EnableFilterNullTracking.ToString(CultureInfo.InvariantCulture));
      if (NameFilterNullTracking != null) {
        writer.WriteElementString("NameFilterNullTracking", NameFilterNullTracking);
      }
      writer.WriteElementString("EnableFilterScreenUpdate", EnableFilterScreenUpdate.ToString(CultureInfo.InvariantCulture));
      if (NameFilterScreenUpdate != null) {
        writer.WriteElementString("NameFilterScreenUpdate", NameFilterScreenUpdate);
      }
      writer.WriteElementString("EnableFilterToolProtectAndTouchdownDetection", EnableFilterToolProtectAndTouchdownDetection.ToString(CultureInfo.InvariantCulture));
      if (NameFilterToolProtectAndTouchdownDetection != null) {
        writer.WriteElementString("NameFilterToolProtectAndTouchdownDetection", NameFilterToolProtectAndTouchdownDetection);
      }
      writer.WriteElementString("EnableFilterMeasurement", EnableFilterMeasurement.ToString(CultureInfo.InvariantCulture));
      // With a name set, the FilterMeasurement object is not written, so after reading such a file
      // FilterMeasurement keeps the value it had before reading.
      if (NameFilterMeasurement != null) {
        // ignore 'explicit' FIR-Based filter data
        writer.WriteElementString("NameFilterMeasurement", NameFilterMeasurement);
      } else if (FilterMeasurement != null) {
        // only write any data in case of 'explicit' FIR-Based filter data, since we should now use filter files
        XmlUtils.XmlWriteWithTypeInfo(writer, "FilterMeasurement", FilterMeasurement as IXmlSerializable);
      }
      if (NameFilterCalibration != null) {
        // ignore 'explicit' FIR-Based filter data
        writer.WriteElementString("NameFilterCalibration", NameFilterCalibration);
      }

      writer.WriteElementString("AdcLevelMin", AdcLevelMin.ToString());
      writer.WriteElementString("AdcLevelMax", AdcLevelMax.ToString());
    }

    #endregion

    #region Object
    /// <summary>
    /// Compares the persisted members one at a time and stops at the first difference; strings
    /// compare by value, nested objects through Utils.Equals and doubles with !=, so a NaN value
    /// never matches, and the runtime types, MaxCalValue and NrOfTests are not compared.
    /// </summary>
    public bool Equals(BaseSensor other) {
      if (Name != other.Name) {
        return false;
      }
      if (SerialNumber != other.SerialNumber) {
        return false;
      }
      if (ManufacturingDate != other.ManufacturingDate) {
        return false;
      }
      if (MaxValue != other.MaxValue) {
        return false;
      }
      if (MaxLandingSpeed != other.MaxLandingSpeed) {
        return false;
      }
      if (!Utils.Equals(CalibrationData, other.CalibrationData)) {
        return false;
      }
      if (!Utils.Equals(TemperatureCalibrationData, other.TemperatureCalibrationData)) {
        return false;
      }
      if (CorrelationFactor != other.CorrelationFactor) {
        return false;
      }
      if (DeflectionConstant != other.DeflectionConstant) {
        return false;
      }
      if (TouchdownProviderType != other.TouchdownProviderType) {
        return false;
      }
      if (XTraGain != other.XTraGain) {
        return false;
      }
      if (EnableFilterNullTracking != other.EnableFilterNullTracking) {
        return false;
      }
      if (NameFilterNullTracking != other.NameFilterNullTracking) {
        return false;
      }
      if (EnableFilterScreenUpdate != other.EnableFilterScreenUpdate) {
        return false;
      }
      if (NameFilterScreenUpdate != other.NameFilterScreenUpdate) {
        return false;
      }
      if (EnableFilterToolProtectAndTouchdownDetection != other.EnableFilterToolProtectAndTouchdownDetection) {
        return false;
      }
      if (NameFilterToolProtectAndTouchdownDetection != other.NameFilterToolProtectAndTouchdownDetection) {
        return false;
      }
      if (EnableFilterMeasurement != other.EnableFilterMeasurement) {
        return false;
      }
      if (!Utils.Equals(FilterMeasurement, other.FilterMeasurement)) {
        return false;
      }
      if (NameFilterMeasurement != other.NameFilterMeasurement) {
        return false;
      }
      if (NameFilterCalibration != other.NameFilterCalibration) {
        return false;
      }
      if (AdcLevelMin != other.AdcLevelMin) {
        return false;
      }
      if (AdcLevelMax != other.AdcLevelMax) {
        return false;
      }
      return true;
    }

    public override bool Equals(object other) {
      // Any object derived from BaseSensor is accepted, whatever its exact type; anything else,
      // null included, gives false.
      if (!(other is BaseSensor sensor)) {
        return false;
      }
      return Equals(sensor);
    }

    public override int GetHashCode() {
      // XORs the hash codes of the members that Equals compares, skipping null references; XOR
      // ignores order and cancels equal inputs, so if Name and SerialNumber hold the same string
      // their two contributions give 0, and because every member is settable the hash changes
      // whenever one of them does.
      int hashCode = 0;
      if (Name != null) {
        hashCode ^= Name.GetHashCode();
      }
      if (SerialNumber != null) {
        hashCode ^= SerialNumber.GetHashCode();
      }
      hashCode ^= ManufacturingDate.GetHashCode();
      hashCode ^= MaxValue.GetHashCode();
      hashCode ^= MaxLandingSpeed.GetHashCode();
      if (CalibrationData != null) {
        hashCode ^= CalibrationData.GetHashCode();
      }
      if (TemperatureCalibrationData != null) {
        hashCode ^= TemperatureCalibrationData.GetHashCode();
      }
      hashCode ^= CorrelationFactor.GetHashCode();
      hashCode ^= DeflectionConstant.GetHashCode();
      hashCode ^= TouchdownProviderType.GetHashCode();
      hashCode ^= XTraGain.GetHashCode();
      hashCode ^= EnableFilterNullTracking.GetHashCode();
      if (NameFilterNullTracking != null) {
        hashCode ^= NameFilterNullTracking.GetHashCode();
      }
      hashCode ^= EnableFilterScreenUpdate.GetHashCode();
      if (NameFilterScreenUpdate != null) {
        hashCode ^= NameFilterScreenUpdate.GetHashCode();
      }
      hashCode ^= EnableFilterToolProtectAndTouchdownDetection.GetHashCode();
      if (NameFilterToolProtectAndTouchdownDetection != null) {
        hashCode ^= NameFilterToolProtectAndTouchdownDetection.GetHashCode();
      }
      hashCode ^= EnableFilterMeasurement.GetHashCode();
      if (FilterMeasurement != null) {
        hashCode ^= FilterMeasurement.GetHashCode();
      }
      if (NameFilterMeasurement != null) {
        hashCode ^= NameFilterMeasurement.GetHashCode();
      }
      if (NameFilterCalibration != null) {
        hashCode ^= NameFilterCalibration.GetHashCode();
      }
      hashCode ^= AdcLevelMin.GetHashCode();
      hashCode ^= AdcLevelMax.GetHashCode();
      return hashCode;
    }

    /// <summary>
    /// Builds a one-line summary: the quoted Name padded with spaces to 20 characters, ';', the
    /// quoted SerialNumber, ';', then the formatted manufacturing date; a null Name or SerialNumber
    /// leaves its field empty but the separators stay.
    /// </summary>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      if (Name != null) {
        sb.AppendFormat("'{0}'", Name.PadRight(20));
      }
      sb.Append(';');
      if (SerialNumber != null) {
        sb.AppendFormat(CultureInfo.InvariantCulture, "'{0}'", SerialNumber);
      }
      sb.Append(';');
      sb.Append(Utils.FormatDateTime(ManufacturingDate));
      // Sensors that implement IHasPAxis also show the concentricity correction vector of their
      // axis.
      if (this is IHasPAxis haspaxis) {
        sb.Append($"; CC = {haspaxis.Axis.ConcentricityCorrectionVector.ToString()}");
      }
      return sb.ToString();
    }

    /// <summary>
    /// An optional leading lowercase 's' is dropped before parsing, so 's12345678' and '12345678'
    /// both give 12345678 while 'S12345678' fails; Int32.TryParse also allows surrounding
    /// whitespace and a sign and fails above 2147483647.
    /// </summary>
    private static bool ParseSerialNumber(string serialNumberString, out int serialNumber) {
      if (serialNumberString.StartsWith("s")) {
        return int.TryParse(serialNumberString.Substring(1), out serialNumber);
      }
      return Int32.TryParse(serialNumberString, out serialNumber);
    }

    #endregion

    #region Sanity
    public virtual void SanityCheck(bool hasTweezer) {
      // A missing or empty serial is reported on its own, and only a present serial reaches
      // ParseSerialNumber, which keeps null away from StartsWith.
      if (string.IsNullOrEmpty(SerialNumber)) {
        Utils.ReportError(new SanityException(
          $"Sensor '{Name}': Does not have a serial number)", SanityExceptionErrors.SensorSerialNotDefined));
      } else {
        if (!ParseSerialNumber(SerialNumber, out _)) {
          Utils.ReportError(new SanityException(
            $"Sensor '{Name}': '{SerialNumber}' does not look like a good serial number (should be 8 digits, no alphabetic characters)",
            SanityExceptionErrors.BadSerialNrPattern));
        }
      }
      // The accepted range is 0.5 to 2.0 inclusive; a factor of 0.45 or 2.1 is reported.
      if (CorrelationFactor > 2.0 || CorrelationFactor < 0.5) {
        Utils.ReportError(new SanityException(string.Format(CultureInfo.InvariantCulture, "Sensor '{0}': The sensor's correlation factor = {1}", Name, CorrelationFactor), SanityExceptionErrors.BadCorrelationFactor));
      }
      CalibrationData.SanityCheck();
      TemperatureCalibrationData.SanityCheck(Name);
      // Warns once fewer than 30 days remain: for example 20 gives the 'recommended before'
      // message, while 0 or -12 take the branch below and report the overdue count as an absolute
      // value, 0 or 12 days.
      if (CalibrationData.DaysBeforeCalibrationRequired < 30) {
        string message;
        if (CalibrationData.DaysBeforeCalibrationRequired < 1) {
          DateTime neverCalibratedDate = new DateTime(2010, 1, 1);
          // A last calibration time before the fixed cut-off date, DateTime.MinValue included, is
          // reported as never calibrated instead of overdue.
          if (CalibrationData.LastCalibrationTime < neverCalibratedDate) {
            message = string.Format("Sensor '{0}' (S/N '{1}') has never been calibrated", Name, SerialNumber);
          } else {
            message = string.Format(
              "Sensor '{0}' (S/N '{1}') has last been calibrated at {2:d}. Calibration exceeded by {3} days",
              Name, SerialNumber, CalibrationData.LastCalibrationTime,
              Math.Abs(CalibrationData.DaysBeforeCalibrationRequired));
          }
        } else {
          message = string.Format(
            "Sensor '{0}' (S/N '{1}') has last been calibrated at {2:d}. Calibration recommended before {3:d} (in {4} days)",
            Name, SerialNumber, CalibrationData.LastCalibrationTime,
            CalibrationData.DueCalibrationTime, CalibrationData.DaysBeforeCalibrationRequired);
        }
        SanityException asex = new SanityException(message, SanityExceptionErrors.NotCalibratedRecently);
        asex.ErrorSeverity = ErrorSeverity.Warning; // Only warn
        asex.Accumulate = false; // Not useful to get all warnings
        Utils.ReportError(asex);
      }
    }
    #endregion

    #region ISupportsReportConfiguration Members
    /// <summary>
    /// Writes the sensor identity for a configuration report; the manufacturing date uses a fixed
    /// 'yyyy-MM-dd HH:mm:ss' pattern rather than the round-trip format WriteXml uses.
    /// </summary>
    public void ReportConfiguration(XmlWriter writer) {
      writer.WriteElementString("SerialNumber", SerialNumber);
      writer.WriteElementString("Name", Name);
      writer.WriteElementString("ManufacturingDate", ManufacturingDate.ToString("yyyy-MM-dd HH:mm:ss"));
      if (CalibrationData != null) {
        // The last calibration time is added only when CalibrationData is set.
        writer.WriteElementString("LastCalibrationTime", Utils.FormatDateTime(CalibrationData.LastCalibrationTime));
      }
    }
    #endregion
  } // class BaseSensor
} // namespace CondorSigma
#endregion
