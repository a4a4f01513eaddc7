/*
 * Binds one sensor assembly to the file assigned to it, together with its number, manufacturing
 * date and serial number, and raises a change notification for each property. Setting the serial
 * number also recomputes whether it is valid. SetupSensors uses the same static validity check
 * when judging the whole unit.
 */
using System;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  /// <summary>
  /// This is een binding class betewwn sensor and mathing assigend file (from file database)
  /// </summary>
  public class SensorAndAssignedFile : SimpleINotifyPropertyChangedImplementation
  {
    private SensorAssembly _sensorAssembly;
    private int _sensorNumber;
    private string _assignedFile;
    private DateTime _sensorManufacturingDate;
    private string _serialNumber;
    private bool _serialNumberSensorOk;

    public SensorAssembly SensorAssembly {
      get { return _sensorAssembly; }
      set {
        if (_sensorAssembly != value) {
          _sensorAssembly = value;
          OnPropertyChanged("SensorAssembly");
        }
      }
    }

    /// <summary>
    /// The 1+ index: first sensor number is eq to 1
    /// </summary>
    public int SensorNumber {
      get { return _sensorNumber; }
      set {
        if (_sensorNumber != value) {
          _sensorNumber = value;
          OnPropertyChanged("SensorNumber");
        }
      }
    }

    public string AssignedFile {
      get { return _assignedFile; }
      set {
        if (_assignedFile != value) {
          _assignedFile = value;
          OnPropertyChanged("AssignedFile");
        }
      }
    }

    public DateTime SensorManufacturingDate {
      get { return _sensorManufacturingDate; }
      set {
        if (_sensorManufacturingDate != value) {
          _sensorManufacturingDate = value;
          OnPropertyChanged("SensorManufacturingDate");
        }
      }
    }

    /// <summary>
    /// A change re-evaluates SerialNumberSensorOk with a required length of eight, so that flag
    /// follows the serial. Setting the same value again does neither.
    /// </summary>
    public string SerialNumber {
        get { return _serialNumber; }
      set {
        if (_serialNumber != value) {
          _serialNumber = value;
          OnPropertyChanged("SerialNumber");

            // determine serialNumberSensorOk as well
            SerialNumberSensorOk = SerialNumberIsOk(value, 8);
        }
      }
    }

    /// <summary>
    /// The setter is public, so the flag can be set apart from SerialNumber; the next serial change
    /// overwrites it.
    /// </summary>
    public bool SerialNumberSensorOk {
      get { return _serialNumberSensorOk; }
      set {
        if (_serialNumberSensorOk != value) {
          _serialNumberSensorOk = value;
          OnPropertyChanged("SerialNumberSensorOk");
        }
      }
    }
    #region Implementation

    /// <summary>
    /// Accepts only a non-empty string of exactly the given length made up entirely of digits. With
    /// length 8, "12345678" passes, while "1234567" and "1234567A" fail. char.IsDigit also accepts
    /// non-ASCII Unicode decimal digits.
    /// </summary>
    internal static bool SerialNumberIsOk(string serialNumber, int length)
    {
      if (string.IsNullOrEmpty(serialNumber)) {
        return false;
      }


      if (serialNumber.Length != length) {
        return false;
      }

      for (var i=0; i<serialNumber.Length; ++i) {
        if (!char.IsDigit(serialNumber[i])) {
          return false;
        }
      }

      return true;
    }
    #endregion
  }
}
