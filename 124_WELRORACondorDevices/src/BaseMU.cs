using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
using System.Linq;

using System.Text;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// This is the base class for the different measurement units from
    /// WELRORA (CMU700, MMU100).
    /// </summary>
    [Serializable()]
    public abstract class BaseMU : IBaseMeasurementUnit, INotifyPropertyChanged
    {
        double _lightPercentage;
        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler<NewErrorMsgEventArgs> NewErrorMsg;
        public event EventHandler<ToolChangedEventArgs> ToolChanged;

        public abstract MeasurementUnitType MuType { get; }
        [XmlIgnore()]
        public abstract BaseMUInfo MuInfo { get; }
        
        /// <summary>
        /// Hardware handles, runtime state and derived values carry XmlIgnore, so XmlWrite stores
        /// only the remaining configuration.
        /// </summary>
        [XmlIgnore()]
        public IHead iHead { get; private set; }
        [XmlIgnore()]
        public IAdc iAdc { get; private set; }
        [XmlIgnore()]
        public double LightPercentage
        {
            get { return _lightPercentage; }
            set
            {
                // The head is only written on a real change, so setting the same value twice sends
                // one SetLight. With a null head the value is still stored and the change is still
                // notified.
                if (_lightPercentage != value)
                {
                    _lightPercentage = value;
                    if (iHead != null)
                    {
                        iHead.SetLight(_lightPercentage);
                    }
                    OnPropertyChanged("LightPercentage");
                }
            }
        }

        public List<Type> SupportedMethods { get; set; }

        /// <summary>
        /// This leaves head and ADC null, so light changes are only stored and notified and never
        /// reach hardware.
        /// </summary>
        public BaseMU() : this(null, null)
        {
        }

        public BaseMU(IHead iHead, IAdc iAdc)
        {
            this.iHead = iHead;
            this.iAdc = iAdc;
        }

        public override string ToString()
        {
            StringBuilder info = new StringBuilder();
            info.AppendLine(string.Format("Name  : {0}", Name));
            info.AppendLine(string.Format("MuType: {0}", MuType));
            return info.ToString();
        }

        protected void OnProgressChanged(ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, e);
            }
        }

        protected void OnNewErrorMsg(ErrorMsgExtended errorMsg)
        {
            // Type name and source are stamped before tracing, so both the trace line and
            // subscribers see them. Any values the caller set there are overwritten.
            errorMsg.TypeName = GetType().Name;
            errorMsg.Source = Name;
            Trace.WriteLine("ErrorMsg: " + errorMsg);
            OnNewErrorMsg(new NewErrorMsgEventArgs(errorMsg));
        }
        protected void OnNewErrorMsg(NewErrorMsgEventArgs e)
        {
            if (NewErrorMsg != null)
            {
                NewErrorMsg(this, e);
            }
        }
       
        public virtual string Name
        {
            get 
            {
                // Name and SerialNumber are null whenever MuInfo is null. Callers such as ToString
                // and XmlWrite have to cope with that.
                if (MuInfo != null)
                {
                    return MuInfo.Name;
                }
                else
                {
                    return null;
                }
            }
        }
        public virtual string SerialNumber
        {
            get 
            {
                if (MuInfo != null)
                {
                    return MuInfo.SerialNumber;
                }
                else
                {
                    return null;
                }
            }
        }
       
        /// <summary>
        /// Attribut, um festzustellen, ob diese MU grundsätzlich einsatzbereit ist
        /// </summary>
        [XmlIgnore()]
        public virtual bool Ok
        {
            get
            {
                // The base unit always counts as ready. Derived units narrow this.
                return true;
            }
        }
       
        public virtual UserControl GetUserControlManualControl(MachineParameters machineParameters)
        {
            // Null means this unit offers no manual-control panel.
            return null;
        }
        
        public virtual Window GetWindowForEditingMU(IMuInfoSaver muInfoSaver, Window ownerWindow, MachineParameters machineParameters)
        {
            if (MuInfo != null)
            {
                // The unit is passed as IToolHolder, which is null when the concrete type does not
                // implement it.
                return new WELRORA.CondorDevices.WindowEditMuInfo(MuInfo, GetType(), muInfoSaver, this as IToolHolder, ownerWindow, machineParameters);
            }
            else
            {
                // Without MuInfo there is nothing to edit, so no window is created.
                return null;
            }
        }
        
        public virtual void Initialize()
        {
        }
        /// <summary>
        /// Check, if the requirements for this MU are met by the current sensors
        /// </summary>
        /// <param name="muRequirements">Required MU and sensor for performing a job</param>
        /// <returns>True, if this MU meets the requirements</returns>
        public virtual bool MeetsRequirements(MeasurementUnitRequirements muRequirements)
        {
            // A requirement field that is null or empty imposes no constraint. Only the ones that
            // are set are checked, and the first mismatch returns false.
            if (muRequirements.MuType.HasValue)
            {
                if (muRequirements.MuType != MuType)
                {
                    return false;
                }
            }
            if (!String.IsNullOrEmpty(muRequirements.SerialNumber))
            {
                if (MuInfo == null)
                {
                    return false;
                }
                // Serial numbers match case-insensitively under the invariant culture, so a
                // required "ab12" accepts a unit whose serial is "AB12".
                if (String.Compare(muRequirements.SerialNumber, MuInfo.SerialNumber, true, CultureInfo.InvariantCulture) != 0)
                {
                    return false;
                }
            }
            SensorRequirements preferredSensor = muRequirements.PreferredSensor;
            if (preferredSensor != null)
            {
                // The base Sensors getter throws NotImplementedException, so any requirement with
                // a preferred sensor needs a derived class that overrides Sensors.
                if (Sensors == null)
                {
                    return false;
                }
                List<SensorInfo> validSensors = new List<SensorInfo>();
                // With no SensorType in the preferred sensor, any non-null sensor list passes,
                // even an empty one. Otherwise at least one sensor must meet the requirement.
                if (preferredSensor.SensorType.HasValue)
                {
                    foreach (SensorInfo sensorInfo in Sensors)
                    {
                        if (sensorInfo.MeetsRequirements(preferredSensor))
                        {
                            validSensors.Add(sensorInfo);
                        }
                    }
                    if (validSensors.Count == 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Find a sensor - Exception for Laser-Optic which has different sensors which have to be selected by index (0, 1, 2 ...)
        /// </summary>
        /// <param name="index">the index of the requested sensor</param>
        /// <param name="positionId">the position (index of Sensors List) of the sensor</param>
        /// <param name="mustBeChanged">true, if this is a change-sensor unit</param>
        /// <param name="mustBeInUnloadPositionToChangeSensor">true if the sensor changing unit only can been changed while being in the unload position</param>
        /// <returns></returns>
        public virtual bool FindSensorByIndex(int index, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor)
        {
            // Base behaviour treats every index as found at position 0 with no sensor change
            // needed. Units with changeable sensors override this.
            positionId = 0;
            mustBeChanged = false;
            mustBeInUnloadPositionToChangeSensor = false;
            return true;
        }
        
        /// <summary>
        /// Check, if this MU is best suited for the MU requirements
        /// 
        /// In principle, this method should return the same value like MeetsRequirements.
        /// 
        /// Exceptions:
        /// For units with changeable sensors (like Laser) these functions takes into
        /// account that a different sensor may be installed in the sensor changing unit.
        /// 
        /// With the return values positionId, mustBeChanged, mustBeInUnloadPositionToChangeSensor
        /// the customer defined actions for changing the sensor can be executed.
        /// </summary>
        /// <param name="muRequirements">Required MU and sensor for performing a job</param>
        /// <param name="positionId">position id of recommended sensor in the changing unit</param>
        /// <param name="mustBeChanged">true, if the recommended sensor is not actually mounted</param>
        /// <param name="mustBeInUnloadPositionToChangeSensor">true if the sensor changing unit only can been changed while being in the unload position</param>
        /// <param name="bestSensor">the recommended sensor</param>
        /// <returns></returns>
        public virtual bool FindBestSensorAndTools(ICollection<MeasurementUnitRequirements> muRequirements, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor, out SensorInfo bestSensor)
        {
            // The base reports success but leaves bestSensor null, so callers must allow for a
            // true result without a sensor.
            bestSensor = null;
            positionId = 0;
            mustBeChanged = false;
            mustBeInUnloadPositionToChangeSensor = false;
            return true;
        }

        /// <summary>
        /// Changes the sensor by sensor info. Will be overriden by Laser-Optic
        /// </summary>
        /// <param name="positionId"></param>
        public virtual void SelectSensorBySensorInfo(int positionId)
        {}
        
        /// <summary>
        /// Write the configuration data of the MU into a specified directory
        /// </summary>
        /// <param name="directory">the directory, where the configuration file of the MU is located</param>
        public void XmlWrite(string directory)
        {
            // A null SerialNumber concatenates as empty. Serial "1234" gives "MU1234.xml", and no
            // MuInfo gives "MU.xml".
            string fileName = Path.Combine(directory,"MU"+SerialNumber+".xml");
            Utils.XmlWrite(fileName, this, null, "Configuration Data for WELRORA Measurement Unit '"+SerialNumber+"'");
        }
        
        /// <summary>
        /// Checks, if homing is necessary
        /// </summary>
        /// <param name="homingAllowedAtAnyPosition">Homing is allowed at any position</param>
        /// <param name="disableToolProtectionWhileHoming">Disable Tool Protection while homing </param>
        /// <param name="nullAdAfterHoming">Don't ignore the AD values if already homed. Use this for reloading tactiles to ensure correct Ad scaling</param>
        /// <returns></returns>
        public virtual bool MustBeHomed(out bool homingAllowedAtAnyPosition, out bool disableToolProtectionWhileHoming, out bool nullAdAfterHoming)
        {
            // By default no homing is requested and all homing options are off.
            homingAllowedAtAnyPosition = false;
            disableToolProtectionWhileHoming = false;
            nullAdAfterHoming = false;
            return false;
        }

        /// <summary>
        /// Homes the machine
        /// </summary>
        /// <returns>false, if error occurs</returns>
        public virtual bool Home()
        {
            // The base has nothing to home, so it always reports success.
            return true;
        }
        
        /// <summary>
        /// Called before condor performs a shutdown
        /// </summary>
        public virtual void PowerDown()
        {
            // This goes through LightPercentage. If the light is already at 0, the head gets no
            // call.
            SetLight(0);
        }
        [XmlIgnore()]
        public virtual List<SensorInfo> Sensors
        {
            get { throw new NotImplementedException(); }
        }
        
        bool _itemIsConnected;
        [XmlIgnore()]
        public bool ItemIsConnected
        {
            get { return _itemIsConnected; }
            set
            {
                // The event fires only on a real change, so repeated equal assignments stay
                // silent.
                if (_itemIsConnected != value)
                {
                    _itemIsConnected = value;
                    OnPropertyChanged("ItemIsConnected");
                }
            }
        }

        public void SetLight(double percentage)
        {
            LightPercentage = percentage;
        }
        public SensorInfo GetSensorByIndex(int index)
        {
            if (Sensors != null && Sensors.Count > 0)
            {
                // An index past the end falls back to the first sensor. With three sensors, index
                // 5 returns Sensors[0].
                if (index < Sensors.Count)
                {
                    return Sensors[index];
                }
                else
                {
                    return Sensors[0]; 
                }
            }
            else
            {
                return null;
            }
        }
        public virtual void PrepareTouchdown()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        protected virtual void OnToolChanged(ToolChangedEventArgs e)
        {
            if (ToolChanged != null)
            {
                ToolChanged(this, e);
            }
        }
    }
}
