using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;


using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Settings of a TMU: one sensor and no overridden edit panel, so the base class decides what
    /// edit panel it gets.
    /// </summary>
    [Serializable()]
    public sealed class MUInfoTMU : BaseMUInfo
    {

        public MUInfoTMU()
        {
            this.Name = "TMU (uncalibrated)";

            this.sensorInfo = new SensorInfo( PredefinedSensor.ApexLMU80mm );

            this.Configuration = "1S";
        }

        public SensorInfo sensorInfo { get; set; }

        public override BaseMUInfo XmlReadMuInfo(string file)
        {
            return WELRORA.UtilsManaged.XmlUtils.XmlRead<MUInfoTMU>(file, null);
        }

        /// <summary>
        /// One-sensor table like the LMU's, with the summary generated after the count is set.
        /// </summary>
        public override object V3xHeadTableFromMUInfo()
        {
            V3xHeadTable v3xHeadTable = V3xHeadTable.FromMUInfo( this );

            v3xHeadTable.v3xMUType = V3xMUType.TMU;

            v3xHeadTable.sensorsInfo = new System.Collections.Generic.List<SensorInfo>();
            v3xHeadTable.sensorsInfo.Add( sensorInfo );
            v3xHeadTable.NrOfSensors = v3xHeadTable.sensorsInfo.Count;
            v3xHeadTable.generateSummary();

            return v3xHeadTable;
        }

    }
        
}
