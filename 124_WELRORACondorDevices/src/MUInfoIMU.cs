/*
 * Serializable info record for an IMU unit, holding the base name, serial number and configuration
 * plus the nested IMU info and one touchdown sensor. It can read a new instance from an XML file,
 * supplies its own edit control, and converts itself into a V3xHeadTable by copying calibration
 * factors, mount length, reference angle, PID gains, encoder limits and maximum spring force into
 * the table's fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.Lib;
using System.Windows;
using WELRORA.HeadlessIMU;
using System.Windows.Controls;
using WELRORA.Interfaces;

namespace WELRORA.CondorDevices
{
    [Serializable]
    public class MUInfoIMU : BaseMUInfo
    {        
        public IMUInfo ImuInfo { get; set; }

        public SensorInfo touchdownSensorInfo { get; set; }

        /// <summary>
        /// Defaults describe an uncalibrated unit with a bimetal touchdown sensor; values read from
        /// XML replace these.
        /// </summary>
        public MUInfoIMU() : base()
        {
            Name = "IMU (uncalibrated)";
            ImuInfo = new IMUInfo();
            touchdownSensorInfo = new SensorInfo(PredefinedSensor.Bimetal);
            Configuration = "1I1T";
        }

        /// <summary>
        /// Returns a new instance read from the file; this instance is not modified.
        /// </summary>
        public override BaseMUInfo XmlReadMuInfo(string file)
        {
            return XmlUtils.XmlRead<MUInfoIMU>(file);
        }
        
        public override object V3xHeadTableFromMUInfo()
        {
            // Starts from the table FromMUInfo builds for this info, then sets the IMU unit type
            // and replaces the sensor list with just the touchdown sensor.
            V3xHeadTable v3xHeadTable = V3xHeadTable.FromMUInfo(this);

            v3xHeadTable.v3xMUType = V3xMUType.IMU;

            v3xHeadTable.sensorsInfo = new List<SensorInfo>();
            v3xHeadTable.sensorsInfo.Add(touchdownSensorInfo);

            // With no IMU info, the calibration, PID and limit fields keep whatever FromMUInfo
            // gave them.
            if (ImuInfo != null)
            {
                v3xHeadTable.calibrationFactorSpringForce    = ImuInfo.calibrationFactorSpringForce;
                v3xHeadTable.calibrationfactorAngle          = ImuInfo.calibrationfactorAngle;
                v3xHeadTable.calibrationfactorPosition       = ImuInfo.calibrationfactorPosition;
                v3xHeadTable.mountlen                        = ImuInfo.mountlen;
                v3xHeadTable.refAngle                        = ImuInfo.refAngle;
                PidParameters pendlePid                      = ImuInfo.pendlePidValues;
                // A missing PID set leaves that group's three gains untouched while the other
                // group is still copied.
                if (pendlePid != null)
                {
                    v3xHeadTable.pendle_pGain  = pendlePid.pGain;
                    v3xHeadTable.pendle_iGain  = pendlePid.iGain;
                    v3xHeadTable.pendle_dGain  = pendlePid.dGain;
                }
                PidParameters springPid                       = ImuInfo.springPidValues;
                if (springPid != null)
                {
                    v3xHeadTable.spring_pGain  = springPid.pGain;
                    v3xHeadTable.spring_iGain  = springPid.iGain;
                    v3xHeadTable.spring_dGain  = springPid.dGain;
                }
                v3xHeadTable.adjustmentLimitPositionEncoderLow     = ImuInfo.adjustmentLimitPositionEncoderLow;
                v3xHeadTable.adjustmentLimitPositionEncoderHigh    = ImuInfo.adjustmentLimitPositionEncoderHigh;
                v3xHeadTable.maxSpringForce                        = ImuInfo.MaxSpringForce;
            }

            // The sensor list built above holds exactly one entry, so NrOfSensors is 1;
            // generateSummary runs only after every field has been set.
            v3xHeadTable.NrOfSensors = v3xHeadTable.sensorsInfo.Count;
            v3xHeadTable.generateSummary();

            return v3xHeadTable;
        }

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }

        public override UserControl GetUserControlEditMUInfo(IToolHolder toolHolder, MachineParameters machineParameters)
        {
            return new UserControlEditMUInfoIMU(this, toolHolder, machineParameters);
        }
    }
}
