using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;


using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Settings of an SMU: one sensor, no axis type, with its own edit panel.
    /// </summary>
    [Serializable()]
    public sealed class MUInfoSMU : BaseMUInfo
    {
        public MUInfoSMU()
        {
            this.Name = "SMU (uncalibrated)";

            this.sensorInfo = new SensorInfo( PredefinedSensor.ApexLMU80mm );

            this.Configuration = "1S";
        }

        public SensorInfo sensorInfo { get; set; }

        public override UserControl GetUserControlEditMUInfo(IToolHolder toolHolder, MachineParameters machineParameters)
        {
            return new UserControlEditMUInfoSMU( this, machineParameters);
        }

        public override BaseMUInfo XmlReadMuInfo(string file)
        {
            return WELRORA.UtilsManaged.XmlUtils.XmlRead<MUInfoSMU>(file, null);
        }

        /// <summary>
        /// The table holds only this one sensor; no summary is generated here, unlike LMU, RMU and
        /// TMU.
        /// </summary>
        public override object V3xHeadTableFromMUInfo()
        {
            V3xHeadTable v3xHeadTable = V3xHeadTable.FromMUInfo( this );

            v3xHeadTable.v3xMUType = V3xMUType.SMU;

            v3xHeadTable.sensorsInfo = new System.Collections.Generic.List<SensorInfo>();
            v3xHeadTable.sensorsInfo.Add( sensorInfo );
            v3xHeadTable.NrOfSensors = v3xHeadTable.sensorsInfo.Count;

            return v3xHeadTable;
        }
    }
}
