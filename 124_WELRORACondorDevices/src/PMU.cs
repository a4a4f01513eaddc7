/*
 * A PMU measurement unit built on BaseMU: it holds a MUInfoPMU record, exposes that record's
 * single sensor, and tracks homing through a rotational axis. MustBeHomed reports a need to home
 * until Home has succeeded once on the axis. Home catches and traces any axis exception and
 * returns false without setting the flag. The parameterless constructor passes nulls, so on such
 * an instance Home always returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WELRORA.Lib;
using System.Xml.Serialization;
using System.Windows.Controls;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorDevices {
    [Serializable]
    public class PMU : BaseMU {
        public MUInfoPMU MuInfoPMU { get; set; }
        /// <summary>
        /// Set only by a successful Home, and nothing shown clears it.
        /// </summary>
        bool homed = false;
        IAxisRotational iAxisP;

        public PMU() : this(null, null, null, null) { }

        public PMU(MUInfoPMU info, IHead iHead, IAdc iAdc, IAxisRotational iAxisP) : base(iHead, iAdc) {
            this.MuInfoPMU = info;
            this.iAxisP = iAxisP;
        }

        [XmlIgnore]
        public override BaseMUInfo MuInfo {
            get {
                return this.MuInfoPMU;
            }
        }

        public override MeasurementUnitType MuType {
            get {
                return MeasurementUnitType.PMU;
            }
        }

        [XmlIgnore]
        public override List<SensorInfo> Sensors {
            get {
                // Each call builds a new one-element list; with no info set the result is null.
                if (this.MuInfoPMU != null) {
                    return new List<SensorInfo>(new SensorInfo[] { this.MuInfoPMU.sensorInfo });
                }
                return null;
            }
        }

        public override bool MustBeHomed(out bool homingAllowedAtAnyPosition, out bool disableToolProtectionWhileHoming, out bool nullAdAfterHoming) {
            // Homing may start at any position, keeps tool protection on and asks for no AD
            // nulling afterwards.
            homingAllowedAtAnyPosition = true;
            disableToolProtectionWhileHoming = false;
            nullAdAfterHoming = false;
            return !this.homed;
        }

        public override bool Home() {
            if (this.iAxisP != null) {
                try {
                    this.iAxisP.Home();
                    this.homed = true;
                    return true;
                } catch (Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
            }
            return false;
        }

        public override UserControl GetUserControlManualControl(MachineParameters machineParameters) {
            return new UserControlPMU(this, machineParameters);
        }
    }

}
