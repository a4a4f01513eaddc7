/*
 * Bindable record for one sensor: its assembly, number, assigned file, manufacturing date and
 * serial number, each raising change notification only when the value differs. Setting
 * SerialNumber recomputes SerialNumberSensorOk with the eight-digit rule of SerialNumberIsOk,
 * which SetupSensors also uses to judge whether sensor setup is complete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BaseClasses;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    public class SensorAndAssignedFile : SimpleINotifyPropertyChangedImplementation
    {
        private SensorAssembly _sensorAssembly;
        private int _sensorNumber;
        private string _assignedFile;

        private DateTime _sensorManufacturingDate;
        private string _serialNumber;
        /// <summary>
        /// Starts false, so a record with no serial number yet reads as not OK.
        /// </summary>
        private bool _serialNumberSensorOk ;

        public SensorAssembly SensorAssembly
        {
            get { return _sensorAssembly; }
            set
            {
                if (_sensorAssembly != value)
                {
                    _sensorAssembly = value;
                    OnPropertyChanged("SensorAssembly");
                }
            }
        }

        public int SensorNumber
        {
            get { return _sensorNumber; }
            set 
            {
                if (_sensorNumber != value)
                {
                    _sensorNumber = value;
                    OnPropertyChanged("SensorNumber");
                }
            }
        }

        public string AssignedFile
        {
            get { return _assignedFile; }
            set 
            {
                if (_assignedFile != value)
                {
                    _assignedFile = value;
                    OnPropertyChanged("AssignedFile");
                }
            }
        }

        public DateTime SensorManufacturingDate
        {
            get { return _sensorManufacturingDate; }
            set
            {
                if (_sensorManufacturingDate != value)
                {
                    _sensorManufacturingDate = value;
                    OnPropertyChanged("SensorManufacturingDate");
                }
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                    OnPropertyChanged("SerialNumber");
                    // Validity is recomputed only when the serial number actually changes, after
                    // its own notification; SerialNumberSensorOk also has a public setter, so it
                    // can be set apart from this check.
                    SerialNumberSensorOk = SerialNumberIsOk(value, 8);
                }
            }
        }

        public bool SerialNumberSensorOk 
        {
            get { return _serialNumberSensorOk; }
            set
            {
                if (_serialNumberSensorOk != value)
                {
                    _serialNumberSensorOk = value;
                    OnPropertyChanged("SerialNumberSensorOk");
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-empty string of exactly length characters, each accepted by
        /// Char.IsDigit: with length 8, "12345678" passes, while "1234567" and "1234567A" fail.
        /// Char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
        /// </summary>
        internal static bool SerialNumberIsOk(string serialNumber, int length)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }
            if (serialNumber.Length != length)
            {
                return false;
            }
            for (int i = 0; i < serialNumber.Length; i++)
            {
                if (!Char.IsDigit(serialNumber[i]))
                {
                    return false; 
                }
            }
            return true;
        }

    
    }
}
