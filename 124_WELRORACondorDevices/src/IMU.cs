/*
 * Adapts the headless IMU driver into a measurement unit backed by a serializable MUInfoIMU, which
 * holds the name, serial number, nested IMU info and a single touchdown sensor. The head and ADC
 * interfaces given to the constructor are kept out of XML, and the head is used to drive the
 * light. Name, SerialNumber and Sensors read from the info object and return null while it is
 * absent. Initialize and GetUserControlManualControl pass the info's serial number to base-class
 * setup, and MeetsRequirements filters this unit by requested type, serial number and sensor type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WELRORA.HeadlessIMU;
using WELRORA.Lib;
using System.Windows;
using WELRORA.UtilsManaged;
using System.Windows.Controls;
using WELRORA.CommunicationsManaged;


namespace WELRORA.CondorDevices
{
    [Serializable]
    public class IMU : HeadlessIMU.HeadlessIMU
    {
        #region P R O P E R T I E S

        /// <summary>
        /// This is the persisted info; MuInfo below is only a read-only view of the same object
        /// typed as the base info.
        /// </summary>
        public MUInfoIMU MuInfoIMU { get; set; }

        [XmlIgnoreAttribute]
        public BaseMUInfo MuInfo
        {
            get { return MuInfoIMU; }
        }
        [XmlIgnoreAttribute]
        public IHead iHead { get; private set; }
        [XmlIgnoreAttribute]
        public IAdc iAdc { get; private set; }

        #region MU BASE PROPERTIES

        double _lightPercentage;
        [XmlIgnoreAttribute]
        public double LightPercentage
        {
            get { return _lightPercentage; }
            set
            {
                // Only a real change reaches the head and raises PropertyChanged, so setting the
                // same percentage again sends nothing to the hardware.
                if (_lightPercentage != value)
                {
                    _lightPercentage = value;
                    // Without a head the value is still stored and PropertyChanged is still
                    // raised.
                    if (iHead != null)
                        iHead.SetLight(_lightPercentage);
                    OnPropertyChanged("LightPercentage");
                }
            }
        }

        public override string Name
        {
            get
            {
                if (MuInfo != null)
                    return MuInfo.Name;
                return null;
            }
        }

        public override string SerialNumber
        {
            get
            {
                if (MuInfo != null)
                    return MuInfo.SerialNumber;
                return null;
            }
        }

        [XmlIgnoreAttribute]
        public override List<SensorInfo> Sensors
        {
            get
            {
                if (MuInfoIMU != null)
                {
                    // A new one-item list is built on each read, so adding to the returned list
                    // does not add a sensor to the unit.
                    return new List<SensorInfo>() { MuInfoIMU.touchdownSensorInfo };
                }
                return null;
            }
        }
        #endregion MU BASE PROPERTIES

        #endregion P R O P E R T I E S

        #region C O N S T R U C T O R . I N I T I A L I Z A T I O N

        /// <summary>
        /// Parameterless constructor as XML serialization requires; the base gets null IMU info and
        /// MuInfoIMU stays null until it is set.
        /// </summary>
        public IMU() : this(null, null, null) { }

        /// <summary>
        /// The base receives the nested ImuInfo, or null when no info object is given.
        /// </summary>
        public IMU(MUInfoIMU muInfoIMU, IHead iHead, IAdc iAdc) : base(muInfoIMU != null ? muInfoIMU.ImuInfo : null)
        {
            this.iAdc = iAdc;
            this.iHead = iHead;
            MuInfoIMU = muInfoIMU;
        }

        public override void Initialize()
        {
            // Requires MuInfoIMU to be set; with it null, reading SerialNumber here throws
            // NullReferenceException.
            Initialize(MuInfo.SerialNumber);
        }
        #endregion C O N S T R U C T O R . I N I T I A L I Z A T I O N


        public override System.Windows.Controls.UserControl GetUserControlManualControl(MachineParameters machineParameters)
        {
            // Failures of the three caught kinds are only traced, so the manual-control panel is
            // still returned for an unconnected device; other exceptions propagate to the caller.
            try
            {
                InitializeCommunication(MuInfo.SerialNumber);
            }
            catch (UsbCommunicationException ex)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(ex));
            }
            catch (ImuNotConnectedViaUsbException ex)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(ex));
            }
            catch (CannotFindRequestedDeviceException ex)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeExpectedException(ex));
            }
            return new UserControlIMU(this, machineParameters);
        }

        public override Window GetWindowForEditingMU(IMuInfoSaver muInfoSaver, Window ownerWindow, MachineParameters machineParameters)
        {
            if (MuInfo != null)
            {
                // The window edits this info object directly and receives this unit as its tool
                // holder.
                return new WindowEditMuInfo(MuInfo, GetType(), muInfoSaver, this, ownerWindow, machineParameters);
            }
            return null;
        }

        public override bool MeetsRequirements(MeasurementUnitRequirements muRequirements)
        {
            // Each requirement is checked only when it is set, so empty requirements match any
            // IMU; e.g. a required serial "ab1" matches a unit with serial "AB1" because the
            // comparison ignores case.
            if (muRequirements.MuType.HasValue)
            {
                if (muRequirements.MuType != MuType)
                    return false;
            }

            if (!string.IsNullOrEmpty(muRequirements.SerialNumber))
            {
                if (MuInfo == null)
                    return false;
                if (string.Compare(muRequirements.SerialNumber, MuInfo.SerialNumber, true, System.Globalization.CultureInfo.InvariantCulture) != 0)
                    return false;
            }

            if (muRequirements.PreferredSensor != null)
            {
                // The unit's only sensor is treated as binary, so a preferred sensor of any other
                // type rules this unit out.
                if (muRequirements.PreferredSensor.SensorType != SensorType.BinarySensor)
                    return false;
            }

            return true;
        }

        public override void PowerDown()
        {
            // The light is switched off through the head directly, so _lightPercentage keeps its
            // old value and no PropertyChanged is raised.
            if (iHead != null)
            {
                iHead.SetLight(0);
            }
            base.PowerDown();
        }

        public override void SetLight(double lightPercentage)
        {
            // Goes through the property so the change check, head update and notification all
            // apply.
            LightPercentage = lightPercentage;
        }
    }
}
