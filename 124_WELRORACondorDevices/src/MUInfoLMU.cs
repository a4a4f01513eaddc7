/*
 * Holds LMU settings: the constructor presets an uncalibrated name, one predefined sensor and
 * configuration "1S"; XmlReadMuInfo reads them from a file, and V3xHeadTableFromMUInfo turns them
 * into a V3xHeadTable.
 */
using WELRORA.Lib;

using System.Xml.Serialization;

namespace WELRORA.CondorDevices
{
    [System.Serializable()]
    public sealed class MUInfoLMU : BaseMUInfo
    {
        public MUInfoLMU()
        {
            this.Name = "LMU (uncalibrated)";

            this.sensorInfo = new SensorInfo( PredefinedSensor.ApexLMU80mm );

            this.Configuration = "1S";
        }

        public SensorInfo sensorInfo { get; set; }

        public override BaseMUInfo XmlReadMuInfo( string file)
        {
            return WELRORA.UtilsManaged.XmlUtils.XmlRead<MUInfoLMU>(file, null);
        }

        public override object V3xHeadTableFromMUInfo()
        {
            V3xHeadTable v3xHeadTable = V3xHeadTable.FromMUInfo( this );

            v3xHeadTable.v3xMUType = V3xMUType.LMU;

            // Replaces any sensor list set by FromMUInfo with exactly one entry, so NrOfSensors
            // becomes 1; generateSummary runs only after the list and count are set.
            v3xHeadTable.sensorsInfo = new System.Collections.Generic.List<SensorInfo>();
            v3xHeadTable.sensorsInfo.Add( sensorInfo );
            v3xHeadTable.NrOfSensors = v3xHeadTable.sensorsInfo.Count;
            v3xHeadTable.generateSummary();

            return v3xHeadTable;
        }

    }
}
