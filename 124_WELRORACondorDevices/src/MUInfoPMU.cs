/*
 * Holds PMU settings and their editor: the constructor presets name, one uncalibrated position
 * sensor, configuration "1P" and axis type. GetUserControlEditMUInfo returns an editor bound to
 * this object, and V3xHeadTableFromMUInfo exports the PMU type, the single sensor and the axis
 * type to a V3xHeadTable.
 */
using WELRORA.Lib;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;


namespace WELRORA.CondorDevices
{
    [System.Serializable()]
    public sealed class MUInfoPMU : BaseMUInfo
    {

        public MUInfoPMU()
        {
            this.Name = "PMU (uncalibrated)";

            this.sensorInfo = new SensorInfo(PredefinedSensor.PositionZuncalibrated);

            this.Configuration = "1P";

            this.TypeOfAxis = AxisType.PK243M;
        }

        /// <summary>
        /// Set by the constructor to the only defined axis type; loading or editing may change it.
        /// </summary>
        public AxisType TypeOfAxis { get; set; }

        public SensorInfo sensorInfo { get; set; }

        public override UserControl GetUserControlEditMUInfo(IToolHolder toolHolder, MachineParameters machineParameters)
        {
            return new UserControlEditMUInfoPMU(this, machineParameters);
        }

        public override BaseMUInfo XmlReadMuInfo(string file)
        {
            // Reads a MUInfoPMU from the file and returns it; this instance is not passed to the
            // call and its fields stay as they were.
            return WELRORA.UtilsManaged.XmlUtils.XmlRead<MUInfoPMU>(file, null);
        }

        public override object V3xHeadTableFromMUInfo()
        {
            V3xHeadTable v3xHeadTable = V3xHeadTable.FromMUInfo( this );

            v3xHeadTable.v3xMUType = V3xMUType.PMU;
            
            // A fresh one-entry list, so NrOfSensors is always 1 for a PMU.
            v3xHeadTable.sensorsInfo = new System.Collections.Generic.List<SensorInfo>();
            v3xHeadTable.sensorsInfo.Add( this.sensorInfo );
            v3xHeadTable.NrOfSensors = v3xHeadTable.sensorsInfo.Count;

            v3xHeadTable.TypeOfAxis = this.TypeOfAxis;

            return v3xHeadTable;
        }

    }
}
