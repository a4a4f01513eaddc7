using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// This class decorates a sensassemby with meth-nr, form-nr and position information. It also implements the 
    /// INotifyPropertyChanged interface and makes it more useful for use within a datagrid using data binding.
    /// </summary>
    public class SensorAssemblyWrapper : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ISensorAssembly _sensorAssembly;
        private readonly ISPCDataProviderInterface _spcdataproviderinterface;
        /// <summary>
        /// True only while SetInitialProperties runs, so that loading the saved selection is not
        /// treated as a user change and stored again.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Last method number confirmed with the data provider; StoreSensorMethodFormSelection
        /// compares against it so that an unchanged selection is never written back.
        /// </summary>
        private int? _storedMethodNr;
        private int _storedFormNr;
        private bool _storedAllSamples;
        /// <summary>
        /// Starts at 1 so that a first call with one repeat and allSamples false writes nothing,
        /// matching these defaults.
        /// </summary>
        private int _storedNrRepeats = 1;
        private int _position;
        private int? _methodnr;
        private string _methodName;
        private int _formnr;
        private string _formName;

        /// <summary>
        /// Gets/sets the position in the sensorassembly stack in SPC Model.
        /// </summary>
        public int Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    OnPropertyChanged(nameof(Position));
                }
            }
        }

        /// <summary>
        /// Gets/sets the method number.
        /// </summary>
        public int? MethodNr
        {
            get
            {
                return _methodnr;
            }
            set
            {
                // A null value is ignored, so once a method is set the binding can never clear it;
                // the field stays null only until a first method arrives.
                if (_methodnr != value && value != null)
                {
                    _methodnr = value;
                    OnPropertyChanged(nameof(MethodNr));
                }
            }
        }

        /// <summary>
        /// Gets/sets the method name.
        /// </summary>
        public string MethodName
        {
            get
            {
                return _methodName;
            }
            set
            {
                if (_methodName != value)
                {
                    _methodName = value;
                    OnPropertyChanged(nameof(MethodName));
                }
            }
        }

        /// <summary>
        /// Gets/sets the form number.
        /// </summary>
        public int FormNr
        {
            get
            {
                return _formnr;
            }
            set
            {
                if (_formnr != value)
                {
                    _formnr = value;
                    OnPropertyChanged(nameof(FormNr));
                }
            }
        }
        /// <summary>
        /// Gets/sets the form name.
        /// </summary>
        public string FormName
        {
            get
            {
                return _formName;
            }
            set
            {
                if (_formName != value)
                {
                    _formName = value;
                    OnPropertyChanged(nameof(FormName));
                }
            }
        }

        /// <summary>
        /// Gets the force range for this sensor assembly.
        /// </summary>
        public double? ForceRange
        {
            get
            {
                // Null when there is no sensor assembly; VerifyMethodForSensor then matches only
                // methods that have no maximum force range.
                return _sensorAssembly?.GetForceRange();
            }
        }

        /// <summary>
        /// Gets a list of all method types supported by this sensor assembly.
        /// </summary>
        public IList<string> MethodTypes { get; private set; }

        /// <summary>
        /// Gets the name of the sensorassembly ("sensor+tool").
        /// </summary>
        public string SensorName
        {
            get
            {
                if (_sensorAssembly != null)
                    return _sensorAssembly.Name;
                else
                    return Resources.SensorAssemblyDecorator_NoSensor;
            }
        }

        /// <summary>
        /// Gets the serialnumber of the sensor.
        /// </summary>
        public string SensorSerialNr
        {
            get
            {
                if (_sensorAssembly?.Sensor != null)
                    return _sensorAssembly.Sensor.SerialNumber;
                else
                    return Resources.SensorAssemblyDecorator_NoSensor;
            }
        }

        /// <summary>
        /// Gets a string with the sensors name and serial nr.
        /// </summary>
        public string SensorNameSerialNr
        {
            get
            {
                if (_sensorAssembly?.Sensor != null)
                {
                    if (_sensorAssembly.Tool is IHasTweezer)
                        return SensorName + " (" + SensorSerialNr + ", Tweezer)";
                    else
                        return SensorName + " (" + SensorSerialNr + ")";
                }
                    
                else
                    return Resources.SensorAssemblyDecorator_NoSensor;
            }
        }

        /// <summary>
        /// Gets a string with the last calibration date of the sensassembby.
        /// </summary>
        public string SensorCalibrationData
        {
            get
            {
                if (_sensorAssembly?.Sensor != null)
                    return _sensorAssembly.Sensor.CalibrationData.LastCalibrationTime.ToShortDateString();
                else
                    return String.Empty;
            }
        }

        /// <summary>
        /// Get a decorative image for this sensor type.
        /// </summary>
        public BitmapImage SensorType
        {
            get
            {
                // Pull and shear sensors reuse the white picture of the matching method type from
                // the shared cache; any other sensor type, or no sensor, gets no image.
                if (_sensorAssembly?.Sensor is IPullSensor)
                    return ViewModelMethodTypeCache.ViewModelMethodTypesCache.MethodTypesCache.FirstOrDefault(m => m.MethodType is IMethodPull).MethodTypePictWhite;
                else if (_sensorAssembly?.Sensor is IShearSensor)
                    return ViewModelMethodTypeCache.ViewModelMethodTypesCache.MethodTypesCache.FirstOrDefault(m => m.MethodType is IMethodShear).MethodTypePictWhite;
                return null;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="position">The initial position of the sensassembly in the SPC Models internal list of sensassemblies.</param>
        /// <param name="sensorAssembly">The sensassembly decorated by this class.</param>
        public SensorAssemblyWrapper(int position, ISensorAssembly sensorAssembly)
        {
            _spcdataproviderinterface = SPCModel.GetSPCDataProviderInterface();
            _sensorAssembly = sensorAssembly;
            // Position is set before the provider lookup so the first change notification already
            // carries the final position.
            Position = position;
            SetInitialProperties();
            MethodTypes = _spcdataproviderinterface?.GetMethodTypesForSensorAssembly(sensorAssembly);
        }

        private void SetInitialProperties()
        {
            // The flag is cleared in finally, so a provider failure cannot leave the wrapper
            // ignoring later selections.
            _initializing = true;
            try
            {
                if (_spcdataproviderinterface != null)
                {
                    int? methodnr;
                    int? formnr;
                    string methodname;
                    string formname;
                    _spcdataproviderinterface.GetMethodNrAndFormNrForSensorAssembly(_sensorAssembly, out methodnr, out formnr, out methodname, out formname);
                    _storedMethodNr = methodnr;
                    // A missing form number is stored as 0, and FormNr is set to the same value,
                    // so the first comparison in StoreSensorMethodFormSelection sees no change.
                    _storedFormNr = formnr ?? 0;
                    MethodNr = _storedMethodNr;
                    FormNr = _storedFormNr;
                    SetPropertiesForFormAndMethod(methodname, formname);
                }
            }
            catch (Exception e)
            {
                // Errors while loading are reported without being rethrown, so the wrapper is
                // still built, with its method and form left unset.
                Utils.HandleException(e, false);
            }
            finally { _initializing = false; }
        }

        /// <summary>
        /// Gets the sensorassembly that this class is decorating.
        /// </summary>
        /// <returns></returns>
        public ISensorAssembly GetSensorAssembly()
        {
            return _sensorAssembly;
        }

        /// <summary>
        /// Refreshes only the displayed names from the provider; the method and form numbers and
        /// their stored copies stay as they are.
        /// </summary>
        public void UpdateMethodNameOrFormName()
        {
            if (_spcdataproviderinterface != null)
            {
                int? methodnr;
                int? formnr;
                string methodname;
                string formname;
                _spcdataproviderinterface.GetMethodNrAndFormNrForSensorAssembly(_sensorAssembly, out methodnr, out formnr, out methodname, out formname);
                MethodName = methodname;
                FormName = formname;
            }
        }

        /// <summary>
        /// This method stores data to the current method for this sensorassembly.
        /// </summary>
        /// <param name="allSamples"></param>
        /// <param name="nrRepeats"></param>
        public void StoreSensorAllSamplesAndNrRepeats(bool allSamples, int nrRepeats)
        {
            // Nothing is written when both values equal the last stored pair, which avoids
            // repeated provider calls from bindings.
            if (_storedAllSamples != allSamples || _storedNrRepeats != nrRepeats)
            {
                // With no method selected the settings have nowhere to go, so the stored pair is
                // left unchanged and a later call with the same values will try again.
                if (MethodNr != null)
                {
                    // The stored pair is updated only after this call returns, so if it throws the
                    // next call retries the write.
                    _spcdataproviderinterface.SetSPCMethodFormSettings(MethodNr.Value, FormNr, allSamples, nrRepeats);
                    _storedAllSamples = allSamples;
                    _storedNrRepeats = nrRepeats;
                }
            }
        }

        /// <summary>
        /// This method stores data about the method/form combination for the sensorassembly.
        /// It also stores the data to the SPCDataProvider if we are not initializing.
        /// </summary>
        public void StoreSensorMethodFormSelection(bool skipStoringMethod)
        {
            // The skipStoringMethod argument lets a caller change the selection without saving it
            // to the provider.
            if (_spcdataproviderinterface != null && !_initializing && !skipStoringMethod)
            {
                if (_storedMethodNr != MethodNr || _storedFormNr != FormNr)
                {
                    string methodname;
                    string formname;
                    // The provider returns the resolved method and form names, which replace the
                    // displayed ones.
                    _spcdataproviderinterface.SetMethodNrAndFormNrForSensorAssembly(_sensorAssembly, MethodNr, FormNr, out methodname, out formname);
                    _storedMethodNr = MethodNr;
                    _storedFormNr = FormNr;
                    SetPropertiesForFormAndMethod(methodname, formname);
                }
            }
        }

        /// <summary>
        /// Checks if the given method is compatible with this sensorassembly.
        /// </summary>
        /// <param name="spcmethod"></param>
        /// <returns>True if the sensor assembly is compatible with the given method. False otherwise.</returns>
        public bool VerifyMethodForSensor(ISPCMethods spcmethod)
        {
            if (spcmethod != null)
            {
                //Check method type
                if (MethodTypes?.Contains(spcmethod.MethodType) ?? false)
                {
                    //Check force range max
                    if (spcmethod.MaxForceRange == null)
                        return true;
                    else if (spcmethod.MaxForceRange == ForceRange)
                        return true;
                }
            }
            return false;
        }

        private void SetPropertiesForFormAndMethod(string methodname, string formname)
        {
            MethodName = methodname;
            FormName = formname;
        }
    }
}
