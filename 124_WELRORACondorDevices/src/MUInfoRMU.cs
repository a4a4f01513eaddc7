/*
 * Holds settings for a multi-sensor unit: the constructor presets name, axis type, configuration
 * "2S2P" and four default sensors. V3xHeadTableFromMUInfo exports these to a V3xHeadTable, mapping
 * the nullable park index to an EnParkPosition and copying the sensor list. ToString dumps the
 * object plus each sensor, and GetUserControlEditMUInfo returns an editor bound to this instance.
 */
using WELRORA.Lib;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;


namespace WELRORA.CondorDevices
{
    [System.Serializable()]
    public sealed class MUInfoRMU : BaseMUInfo
    {

        public MUInfoRMU()
        {
            this.Name = "RMU (uncalibrated)";

            this.sensorsInfo = GetDefaultSensors();

            this.TypeOfAxis = AxisType.PK243M;
            this.Configuration = "2S2P";
        }

        public AxisType TypeOfAxis { get; set; }

        /// <summary>
        /// Index of the park position, 0 to 3; null means no preference and is exported as
        /// DontCare.
        /// </summary>
        public Nullable<int> ParkPosition { get; set; }

        public List<SensorInfo> sensorsInfo { get; set; }

        /// <summary>
        /// Builds the four default sensors in list order; the first keeps its predefined ADC
        /// channel and the other three are moved to channels 2, 3 and 4. A predefined sensor
        /// without adcSettings is added with no channel change.
        /// </summary>
        private static List<SensorInfo> GetDefaultSensors()
        {
            List<SensorInfo> defaultSensorsInfo = new List<SensorInfo>();

            defaultSensorsInfo.Add( new SensorInfo( PredefinedSensor.Position0 ) );

            SensorInfo s2800 = new SensorInfo( PredefinedSensor.ApexLMU80mm );
            {
                if( s2800.adcSettings != null ) s2800.adcSettings.AdcChannel = 2;
            }
            defaultSensorsInfo.Add( s2800 );

            SensorInfo s800 = new SensorInfo( PredefinedSensor.PositionZuncalibrated );
            {
                if( s800.adcSettings != null ) s800.adcSettings.AdcChannel = 3;
            }
            defaultSensorsInfo.Add( s800 );

            SensorInfo s3000 = new SensorInfo( PredefinedSensor.ApexLMU200mmX );
            {
                if( s3000.adcSettings != null ) s3000.adcSettings.AdcChannel = 4;
            }
            defaultSensorsInfo.Add( s3000 );

            return defaultSensorsInfo;
        }


        public override BaseMUInfo XmlReadMuInfo(string file)
        {
            return WELRORA.UtilsManaged.XmlUtils.XmlRead<MUInfoRMU>(file, null);
        }

        public override object V3xHeadTableFromMUInfo()
        {
            V3xHeadTable v3xHeadTable = V3xHeadTable.FromMUInfo( this );

            v3xHeadTable.v3xMUType = V3xMUType.RMU;
            v3xHeadTable.TypeOfAxis = TypeOfAxis;

            // Maps the index to a power-of-two slot: for example ParkPosition = 2 gives
            // Position4_of_1_2_4_8.
            if( !ParkPosition.HasValue )
            {
                v3xHeadTable.ParkPosition = EnParkPosition.DontCare;
            }
            else
            {
                switch( ParkPosition.Value )
                {
                case 0:
                    v3xHeadTable.ParkPosition = EnParkPosition.Position1_of_1_2_4_8;
                    break;
                case 1:
                    v3xHeadTable.ParkPosition = EnParkPosition.Position2_of_1_2_4_8;
                    break;
                case 2:
                    v3xHeadTable.ParkPosition = EnParkPosition.Position4_of_1_2_4_8;
                    break;
                case 3:
                    v3xHeadTable.ParkPosition = EnParkPosition.Position8_of_1_2_4_8;
                    break;
                default:
                    // Values outside 0 to 3 are only traced; ParkPosition is not assigned here, so
                    // the table keeps whatever FromMUInfo gave it.
                    Trace.WriteLine(String.Format( CultureInfo.InvariantCulture, "Panic: weird ParkPosition, scalar value = {0}", ParkPosition.Value ) );
                    break;
                }
            }


            // New list holding the same SensorInfo objects, so edits to a sensor show in both, but
            // adding or removing sensors here later does not change the table.
            v3xHeadTable.sensorsInfo = new System.Collections.Generic.List<SensorInfo>();

            foreach( SensorInfo sensorInfo in this.sensorsInfo )
            {
                v3xHeadTable.sensorsInfo.Add( sensorInfo );
            }
            v3xHeadTable.NrOfSensors = v3xHeadTable.sensorsInfo.Count;
            v3xHeadTable.generateSummary();

            return v3xHeadTable;
        }


        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append( WELRORA.UtilsManaged.Utils.AnyClassToString( this ) );

            // A null list or null entries are skipped; the index still counts skipped entries, so
            // numbers match list positions, e.g. "sensorInfo[2, Position = ...]" is the third
            // element.
            if( this.sensorsInfo != null )
            {
                for( int i = 0; i < this.sensorsInfo.Count; i++ )
                {
                    SensorInfo sensorInfo = this.sensorsInfo[ i ];
                    if( sensorInfo != null )
                    {
                        sb.AppendLine( String.Format( CultureInfo.InvariantCulture, "sensorInfo[{0}, Position = {1}]", i, sensorInfo.OptocouplerValue ) );
                        sb.AppendLine( sensorInfo.ToString() );
                    }
                }
            }
            return sb.ToString();
        }

        public override UserControl GetUserControlEditMUInfo( IToolHolder toolHolder, MachineParameters machineParameters)
        {
            UserControlEditMUInfoRMU userControlEditMUInfo = new UserControlEditMUInfoRMU(this, machineParameters);
            return userControlEditMUInfo;
        }


    }
}
