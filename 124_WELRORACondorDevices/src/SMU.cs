/*
 * Couples an SMU settings object with the head and ADC handed to the base class. It exposes those
 * settings as the unit's info, reports the unit type as SMU, lists the one sensor the settings
 * describe, and builds a manual-control panel bound to this instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// This class implements a source measurement unit, that is a voltage source and a voltage measurment unit
    /// on the same device.
    /// </summary>
    [Serializable]
    public class SMU : BaseMU, IMeasurementUnit
    {
        public MUInfoSMU MuInfoSMU { get; set; }
        /// <summary>
        /// XmlSerializer needs a parameterless constructor. This one leaves info, head and ADC
        /// null, so Sensors returns null until MuInfoSMU is set.
        /// </summary>
        public SMU() : this(null, null, null) { }
        public SMU(MUInfoSMU info, IHead iHead, IAdc iAdc)
            : base(iHead, iAdc)
        {
            MuInfoSMU = info;
        }

        /// <summary>
        /// Ignored for XML because it only returns MuInfoSMU, which is serialized on its own; the
        /// same settings would otherwise be written twice.
        /// </summary>
        [XmlIgnore]
        public override BaseMUInfo MuInfo
        {
            get { return MuInfoSMU; }
        }

        public override MeasurementUnitType MuType
        {
            get { return MeasurementUnitType.SMU; }
        }

        [XmlIgnore]
        public override List<SensorInfo> Sensors
        {
            get
            {
                // With no settings this returns null, not an empty list, so callers must check for
                // null.
                if (MuInfoSMU != null)
                {
                    return new List<SensorInfo>{MuInfoSMU.sensorInfo};
                }
                return null;
            }
        }

        public override UserControl GetUserControlManualControl(MachineParameters machineParameters)
        {
            return new UserControlSMU(this, machineParameters);
        }
    }
}
