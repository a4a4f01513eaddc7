/*
 * Drives a unit that holds several sensors and a rotational axis. Sensors reads the list from
 * MuInfoRMU, and the Find methods pick a sensor and report its optocoupler position and whether
 * the head must change to it. A caller then passes that position to SelectSensorBySensorInfo,
 * which forwards it to the head. Home homes the axis, and the manual-control UI is a
 * UserControlRMU bound to this object.
 */
using System;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;

using System.Xml.Serialization;

using WELRORA.Lib;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorDevices
{
    [Serializable()]
    public class RMU : BaseMU, IMeasurementUnit
    {
        private bool homed;
        private IAxisRotational iAxisP;

        public MUInfoRMU MuInfoRMU { get; set; }

        public RMU() : this(null, null, null, null)
        {
        }

        public RMU(MUInfoRMU info, IHead iHead, IAdc iAdc, IAxisRotational iAxisP)
            : base(iHead, iAdc)
        {
            this.iAxisP = iAxisP;
            this.MuInfoRMU = info;
        }

        public override MeasurementUnitType MuType
        {
            get { return MeasurementUnitType.RMU; }
        }

        [XmlIgnore]
        public override BaseMUInfo MuInfo
        {
            get { return MuInfoRMU; }
        }

        /// <summary>
        /// Returns MuInfoRMU's own list, not a copy, or null when no settings are set; XmlIgnore
        /// keeps it out of serialization.
        /// </summary>
        [XmlIgnore]
        public override List<SensorInfo> Sensors
        {
            get
            {
                if( MuInfoRMU != null )
                {
                    return MuInfoRMU.sensorsInfo;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns false without an axis or when the axis Home throws; the exception is only
        /// traced, so callers see just the false result.
        /// </summary>
        public override bool Home()
        {
            if( iAxisP != null )
            {
                try
                {
                    iAxisP.Home();
                    homed = true;
                    return true;
                }
                catch( Exception ex )
                {
                    Trace.WriteLine( Utils.DescribeException( ex ) );
                }
            }
            return false;
        }

        public override UserControl GetUserControlManualControl(MachineParameters machineParameters)
        {
            return new UserControlRMU( this, machineParameters );
        }

        /// <summary>
        /// A sensor whose serial equals a preferred serial ends the search at once. Otherwise each
        /// requirement without a serial scores the sensor by the distance between its calibrated
        /// nominal value and the preferred nominal force; the lowest wins, and on ties the first
        /// found stays because the compare is strict. Example: force 50 against nominal values 20
        /// and 100 gives 30 and 50, so the 20 sensor is chosen. Returns null when nothing qualifies
        /// or requirements are null.
        /// </summary>
        private SensorInfo GetBestSensorAndTool(ICollection<MeasurementUnitRequirements> muRequirements)
        {
            double smallestDifference = double.MaxValue;
            SensorInfo bestSensor = null;

            foreach( SensorInfo sensor in Sensors )
            {
                if( muRequirements == null ) continue;

                foreach( MeasurementUnitRequirements requirements in muRequirements )
                {
                    SensorRequirements preferred = requirements.PreferredSensor;
                    if( preferred == null || !sensor.MeetsRequirements( preferred ) ) continue;

                    // With a serial given, only an exact serial match counts; a mismatch skips the
                    // force comparison for this requirement.
                    if( preferred.SerialNumber != null )
                    {
                        if( preferred.SerialNumber == sensor.SerialNumber )
                        {
                            return sensor;
                        }
                        continue;
                    }

                    if( preferred.NominalForce.HasValue && sensor.calibrationInfo != null )
                    {
                        double difference = Math.Abs( (double)preferred.NominalForce.Value - sensor.calibrationInfo.nominalValue );
                        if( smallestDifference > difference )
                        {
                            smallestDifference = difference;
                            bestSensor = sensor;
                        }
                    }
                }
            }
            return bestSensor;
        }

        /// <summary>
        /// True when the head has no active sensor or a different serial number is active; false
        /// when the sensor or head is null.
        /// </summary>
        private bool MustRmuRevolveToLoadSensor(SensorInfo si)
        {
            if( si != null && iHead != null )
            {
                SensorInfo activeSensor = iHead.CurrentlyActiveSensor;
                if( activeSensor == null )
                {
                    return true;
                }
                if( si.SerialNumber != activeSensor.SerialNumber )
                {
                    return true;
                }
            }
            return false;
        }

        public override bool FindSensorByIndex(int index, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor)
        {
            SensorInfo sensor = GetSensorByIndex( index );
            return GetInfoRequestedSensor( sensor, out positionId, out mustBeChanged, out mustBeInUnloadPositionToChangeSensor );
        }

        /// <summary>
        /// With no requirements the head's currently active sensor is reported, so no change is
        /// flagged; without a head, empty requirements fall through to the requirement search
        /// instead.
        /// </summary>
        public override bool FindBestSensorAndTools(ICollection<MeasurementUnitRequirements> muRequirements, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor, out SensorInfo bestSensor)
        {
            if( ( muRequirements == null || muRequirements.Count == 0 ) && iHead != null )
            {
                bestSensor = iHead.CurrentlyActiveSensor;
                return GetInfoRequestedSensor( bestSensor, out positionId, out mustBeChanged, out mustBeInUnloadPositionToChangeSensor );
            }

            bestSensor = GetBestSensorAndTool( muRequirements );
            return GetInfoRequestedSensor( bestSensor, out positionId, out mustBeChanged, out mustBeInUnloadPositionToChangeSensor );
        }

        /// <summary>
        /// positionId is the sensor's OptocouplerValue, and both flags carry the same value, so
        /// changing sensor always implies the unload position. A null sensor yields false, position
        /// 0 and both flags false.
        /// </summary>
        private bool GetInfoRequestedSensor(SensorInfo requestedSensor, out int positionId, out bool mustBeChanged, out bool mustBeInUnloadPositionToChangeSensor)
        {
            if( requestedSensor != null )
            {
                Trace.WriteLine( String.Format( "requested sensor: type '{0}' serialNumber '{1}' named '{2}'", requestedSensor.HumanReadableTypeName, requestedSensor.SerialNumber, requestedSensor.Name ) );

                positionId = requestedSensor.OptocouplerValue;
                mustBeChanged = MustRmuRevolveToLoadSensor( requestedSensor );
                mustBeInUnloadPositionToChangeSensor = mustBeChanged;
                return true;
            }

            positionId = 0;
            mustBeChanged = false;
            mustBeInUnloadPositionToChangeSensor = mustBeChanged;
            return false;
        }

        /// <summary>
        /// Ignored when no head is attached.
        /// </summary>
        public override void SelectSensorBySensorInfo(int positionId)
        {
            if( iHead != null )
            {
                iHead.SelectSensorBySensorInfo( positionId );
            }
        }
    }
}
