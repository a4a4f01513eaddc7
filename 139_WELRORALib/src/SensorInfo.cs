using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;
using System.Globalization;

namespace WELRORA.Lib
{
    /// <summary>
    /// Sensor record as stored in a head's memory. BytesToSensorInfo and GetBytes read and write it
    /// in a versioned binary layout with one XOR checksum byte.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SensorInfo
    {
        /// <summary>
        /// GetSize returns this for any unknown version, so CheckChecksum then requires 512 bytes
        /// from startAddress.
        /// </summary>
        public const int SENSORINFOMAX_SIZE = 512;

        /// <summary>
        /// Value for Change of the optocoupler of the sensor to set the right protocol
        /// Not used for VII - Protocol is always the same
        /// </summary>
        public byte OptocouplerValue { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// v3xSensorType is the unique type ID of the sensor as stored in the sensor head
        /// </summary>
        public UInt16 V3xSensorType { get; set; }

        /// <summary>
        /// human readable sensor type (with this name the sensortype is to be identified)
        /// </summary>
        public string HumanReadableTypeName { get; set; }
        
        /// <summary>
        /// the serial number of the sensor
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// the sensor type is required to find the right calibration algorithm
        /// </summary>
        public SensorType SensorType { get; set; }

        /// <summary>
        /// flag for pull axis support - currently not used
        /// </summary>
        public bool HasPAxis { get; set; }

        /// <summary>
        /// light level for D-axis set during measurement from 0 to 255
        /// </summary>
        public byte MaxLight { get; set; }

        /// <summary>
        /// obsoleted
        /// </summary>
        public byte MeasType { get; set; }

        /// <summary>
        /// value of nominal force of sensor during calibration in N
        /// </summary>
        public double Fnom { get; set; }
        public AdcSettings adcSettings { get; set; }

        public CalibrationInfo calibrationInfo { get; set; }        
           
        public int ToolType { get; set; }

        // Methods
        public SensorInfo()
        {
            OptocouplerValue = (byte) 1;
            Name = "";
            SerialNumber = "--------";
            MaxLight = 255;
            Fnom = 1.0;
            adcSettings = new AdcSettings();
            calibrationInfo = new CalibrationInfo();
        }

        /// <summary>
        /// AddMissingData runs after the defaults so that type, name and force limits come from the
        /// type table for this id.
        /// </summary>
        private SensorInfo(int v3xSensorType)
            : this()
        {
            this.V3xSensorType = (ushort)v3xSensorType;
            AddMissingData();
        }

        /// <summary>
        /// The enum value is taken as the V3x type id and cut to 16 bits.
        /// </summary>
        public SensorInfo(PredefinedSensor v3xSensorType)
            : this((int)v3xSensorType)
        { }

        private void SetDefaultBeforeCalibration()
        {
            this.calibrationInfo.SetDefaultBeforeCalibration();
        }

        public WindowSensorInfo GetWindowEdit(System.Windows.Window ownerWindow, MachineParameters machineParameters)       
        {
            return new WindowSensorInfo(this, ownerWindow, machineParameters);
        }

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }

        /// <summary>
        /// There are different table created
        /// but for most settings, there is no separate reading from eeprom like SerialNumber, nominalValue
        /// so the data have to be evaluated from other information (summary: this functions corresponds to eepromWriteV3xRead in legacy code)
        /// not used in legacy code for velocity jigs
        /// </summary>
        public void AddMissingData()
        {
            // If the id is not in the type table, nothing is changed. HasPAxis is only ever set
            // here, never cleared.
            double nominalValue;
            double maximalValue;
            string humanReadableTypeName;
            SensorType sensorType;
            bool isOk = SensorTypeInfo.GetSensorValuesInNewton(V3xSensorType, out nominalValue, out maximalValue, out humanReadableTypeName, out sensorType);
            if (isOk)
            {
                if (calibrationInfo != null)
                {
                    calibrationInfo.nominalValue = nominalValue;
                    calibrationInfo.maximalValue = maximalValue;
                }
                SensorType = sensorType;
                HumanReadableTypeName = humanReadableTypeName;
                if (sensorType == SensorType.Pull)
                {
                    HasPAxis = true;
                }
            }
        }
        #region boolean conversions
        /// <summary>
        /// Byte length of the record per version100, the version times 100 (127 means 1.27). Sizes
        /// are running field totals, for example 70 bytes up to Name for 1.11 and 98 for 1.12.
        /// </summary>
        public static int GetSize(int version100)
        {
            // Each size must equal the bytes BytesToSensorInfo reads and GetBytes writes for that
            // version. Trace.Assert checks this for 1.22 and above.
            switch(version100) {
                case 110:
                    return 34;
                case 111:
                    return 70;
                case 112:
                    return 98;
                case 113:
                    return 99;
                case 114:
                    return 120;
                case 115:
                    return 122;
                case 116:
                    return 146;
                case 117:
                    return 147;
                case 118:
                    return 147;
                case 119:
                    return 155;             // was 163
                case 120:
                    return 156;             // was 151
                case 121:
                    return 156;             // same version as 120 but diff
                case 122:
                    return 164;
                case 123:
                    return 164;
                case 124:
                    return 164;             // used for determination of 
                                            // "old smart head" LinearZForce
                case 125:
                    return 164;
                case 126:
                    return 164;
                case 127:
                    return 166;
                default:
                    return SENSORINFOMAX_SIZE;
            }
        }

        /// <summary>
        /// Read sensorinfo structure from a byte array. 
        /// SensorInfo is assumed to begin at startAddress.
        /// </summary>
        /// <param name="blob">byte array containing SensorInfo</param>
        /// <param name="startAddress">index of first byte of block</param>
        /// <param name="version100">version number of that structure</param>
        /// <returns>index of next byte following structure, i.e. startAddress + length </returns>
        public int BytesToSensorInfo(byte[] blob, int startAddress, int version100)
        {
            /* This report structure was copied from the eeprom program. Please keep the 
             * legacy source code to see the differences of V2 and V3 apostrops.
            */
            int i = startAddress;   // shorter name for startAddress
            // The checksum is verified before any field is parsed. It is outside the try, so its
            // exceptions reach the caller.
            int headLength = GetSize(version100);
            V3xChecksumCalculations.CheckChecksum(blob, startAddress, headLength, this.GetType());
            try
            {
                // The 8-byte serial is space-padded on write, and Trim removes the padding.
                SerialNumber = Utils.bytes2string(blob, i, 8).Trim();
                i += 8;
                OptocouplerValue = blob[i];     // rs232[1]
                i += 1;     // rs232[1]
                // Multi-byte fields use BitConverter's host byte order, the same order GetBytes
                // uses.
                V3xSensorType = BitConverter.ToUInt16(blob, i);            
                i += 2;
                adcSettings.AdcChannel = blob[i];    // Channel
                i += 1;
                byte hasAa = blob[i];
                i += 1;
                HasPAxis = hasAa != 0;
                MaxLight = blob[i];             // rs232[2]
                i += 1;
                // Polynomial factors are stored divided by NewtonPerGramForce. Multiplying here
                // undoes the division GetBytes applies.
                calibrationInfo.PolynomeFactor0 = SiUnitsBase.NewtonPerGramForce * BitConverter.ToDouble(blob, i);
                i += 8;
                UInt16 calibratedByOldField = BitConverter.ToUInt16(blob, i);
                i += 2;               
                calibrationInfo.CalibratedByIndex = BitConverter.ToUInt16(blob, i);
                i += 2;               
            
                uint dateField;
                uint timeField;
                dateField = BitConverter.ToUInt32(blob, i);
                i += 4;		
                timeField = BitConverter.ToUInt32(blob, i);
                i += 4;
                // Calibration date and time are two 32-bit Clarion fields. The expiry below stores
                // only a date.
                calibrationInfo.CalibrationDate = ClarionDateTime.FromClarionDateAndTimeFields(dateField, timeField);

                dateField = BitConverter.ToUInt32(blob, i);
                i += 4;		
                calibrationInfo.CalibrationExpiredDate = ClarionDateTime.FromClarionDateField(dateField);

                Name = Utils.bytes2string(blob, i, 32).Trim();
                i += 32;

                // Each nested level reads only the fields added in that version, so offsets stay
                // equal to GetSize for it.
                if (version100 >= 112)
                {
                    adcSettings.GainFactorMultiplier = blob[i];
                    i += 1;
                    adcSettings.GainFactorDivider = blob[i];
                    i += 1;
                    adcSettings.OffsetDif = BitConverter.ToInt32(blob, i);
                    i += 4;
                    calibrationInfo.jigInfo.StartVelocity = BitConverter.ToDouble(blob, i);
                    i += 8;
                    calibrationInfo.jigInfo.Distance = BitConverter.ToDouble(blob, i);
                    i += 8;
                    calibrationInfo.jigInfo.BuffSize = BitConverter.ToUInt16(blob, i);
                    i += 2;
                    long value = BitConverter.ToInt32(blob, i);
                    i += 4;
                    // The wait is stored as whole milliseconds in 32 bits.
                    calibrationInfo.CalibrationWait = TimeSpan.FromMilliseconds(value);

                    if (version100 >= 113)
                    {
                        this.MeasType = blob[i];
                        i += 1;

                        if (version100 >= 114)
                        {
                            calibrationInfo.jigInfo.JigNumber = BitConverter.ToUInt16(blob, i);
                            i += 2;
                            calibrationInfo.jigInfo.CalibrationMethod = blob[i];
                            i += 1;
                            calibrationInfo.jigInfo.AxisNumber = BitConverter.ToUInt16(blob, i);
                            i += 2;
                            calibrationInfo.jigInfo.EndVelocity = BitConverter.ToDouble(blob, i);
                            i += 8;
                            calibrationInfo.jigInfo.DFDT = BitConverter.ToDouble(blob, i);
                            i += 8;

                            if (version100 >= 115)
                            {
                                calibrationInfo.ForceRangeIndex = blob[i];
                                i += 1;
                                this.calibrationInfo.CalibrationFGain = blob[i];
                                i += 1;

                                if (version100 >= 116)
                                {
                                    calibrationInfo.PolynomeFactor1 = SiUnitsBase.NewtonPerGramForce * BitConverter.ToDouble(blob, i);
                                    i += 8;
                                    calibrationInfo.PolynomeFactor2 = SiUnitsBase.NewtonPerGramForce * BitConverter.ToDouble(blob, i);
                                    i += 8;
                                    calibrationInfo.PolynomeFactor3 = SiUnitsBase.NewtonPerGramForce * BitConverter.ToDouble(blob, i);
                                    i += 8;

                                    if (version100 >= 117)
                                    {
                                        this.calibrationInfo.PolynomeOrder = blob[i];
                                        i += 1;

                                        if (version100 >= 119)
                                        {
                                            this.Fnom = BitConverter.ToDouble(blob, i);
                                            i += 8;

                                            if (version100 >= 120)
                                            {								
                                                // This byte is where GetBytes puts the checksum
                                                // (offset 155), so it carries no field.
                                                i += 1;

                                                if (version100 >= 122)
                                                {
                                                    this.calibrationInfo.Dddf = BitConverter.ToDouble(blob, i);
                                                    i += 8;

                                                    if (version100 >= 127)
                                                    {
                                                        // determined by finding sensors with different ids
                                                        this.ToolType = BitConverter.ToUInt16(blob, i);
                                                        i += 2;
                                                    }
                                                    // The final offset must equal startAddress plus
                                                    // GetSize. This is only checked for 1.22 and above.
                                                    Trace.Assert(i == startAddress + headLength);
                                                } // version >= 122
                                            } // version >= 120
                                        } // version >= 119
                                    } //version >= 117
                                }// version >= 116
                            } // version >= 115    
                        } // version >= 114
                    } // version >= 113                                                                      
                } // version >= 112
                else
                {
                    // Version 111 gives "from version 1.11 to version 1.12". This exception is
                    // caught by the handler below.
                    throw new SensorInfoDataStructTooOldException(String.Format(CultureInfo.InvariantCulture,
                        "The information of the sensor as stored in this head should be upgraded from version {0} to version {1} or newer",
                        version100 / 100.0, 1.12)
                        );
                }
                // This overwrites SensorType, HumanReadableTypeName and the force limits from the
                // V3xSensorType just read.
                AddMissingData();
            }
            catch (Exception ex)
            {
                // Errors inside the try, including the version exception, go to
                // Utils.HandleException. The returned offset then marks how far reading got.
                Utils.HandleException(ex);
            }

            // After a full read, this is startAddress plus GetSize(version100).
            return i;
        }       

        /// <summary>
        /// Field order must mirror BytesToSensorInfo exactly. The 1.22 layout is built and cut to the
        /// size of version100, and ToolType is added only for 1.27.
        /// </summary>
        public byte[] GetBytes(int version100)
        {
            // initialize returned value with an empty list            
            List<byte> returnValue = new List<byte>();
            
            byte[] serial = new byte[8];
            // Serial and Name are padded with spaces (32) to their fixed widths.
            Utils.string2bytes(serial, 0, serial.Length, SerialNumber, (byte)32);
            returnValue.AddRange(serial);
            returnValue.Add(OptocouplerValue);
            returnValue.AddRange(BitConverter.GetBytes(V3xSensorType));
            returnValue.Add(adcSettings.AdcChannel);
            // Stored as 1 or 0. Any nonzero byte reads back as true.
            returnValue.Add(byte.Parse((HasPAxis ? 1 : 0).ToString()));
            returnValue.Add(MaxLight);
            returnValue.AddRange(BitConverter.GetBytes(calibrationInfo.PolynomeFactor0 / SiUnitsBase.NewtonPerGramForce));

            // this was a calibration of the head, intented for flex sensors, but not implemented
            returnValue.AddRange(BitConverter.GetBytes((ushort)0));

            returnValue.AddRange(BitConverter.GetBytes(calibrationInfo.CalibratedByIndex));

            UInt32 dateField, timeField;
            ClarionDateTime.ToClarionDateAndTimeField(calibrationInfo.CalibrationDate, out dateField, out timeField);
            // Casting to Int32 keeps the same 4 bytes that ToUInt32 reads back.
            returnValue.AddRange(BitConverter.GetBytes((Int32)dateField));
            returnValue.AddRange(BitConverter.GetBytes((Int32)timeField));

            long date = ClarionDateTime.ToClarionDateField(calibrationInfo.CalibrationExpiredDate);
            returnValue.AddRange(BitConverter.GetBytes((Int32)date));

            byte[] name = new byte[32];
            Utils.string2bytes(name, 0, name.Length, this.Name, (byte)32);
            returnValue.AddRange(name);
            returnValue.Add(adcSettings.GainFactorMultiplier);
            returnValue.Add(adcSettings.GainFactorDivider);
            // The cast keeps only 32 bits, so OffsetDif must fit in Int32. The default 1150976
            // does.
            returnValue.AddRange(BitConverter.GetBytes((Int32)adcSettings.OffsetDif));

            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.jigInfo.StartVelocity));
            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.jigInfo.Distance));
            returnValue.AddRange(BitConverter.GetBytes((ushort)calibrationInfo.jigInfo.BuffSize));

            // The cast drops fractional milliseconds. The value must fit in Int32 milliseconds,
            // about 24.8 days.
            returnValue.AddRange(BitConverter.GetBytes((Int32)calibrationInfo.CalibrationWait.TotalMilliseconds));
            returnValue.Add(MeasType);

            returnValue.AddRange(BitConverter.GetBytes((ushort)calibrationInfo.jigInfo.JigNumber));
            returnValue.Add(calibrationInfo.jigInfo.CalibrationMethod);
            returnValue.AddRange(BitConverter.GetBytes((ushort)calibrationInfo.jigInfo.AxisNumber));

            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.jigInfo.EndVelocity));
            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.jigInfo.DFDT));
            returnValue.Add(calibrationInfo.ForceRangeIndex);
            returnValue.Add(calibrationInfo.CalibrationFGain);

            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.PolynomeFactor1 / SiUnitsBase.NewtonPerGramForce));
            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.PolynomeFactor2 / SiUnitsBase.NewtonPerGramForce));
            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.PolynomeFactor3 / SiUnitsBase.NewtonPerGramForce));

            returnValue.Add(calibrationInfo.PolynomeOrder);
            returnValue.AddRange(BitConverter.GetBytes((double)Fnom));

            // this was a screen calibration, intended for flex sensors but not implemented
            returnValue.Add((byte)0);

            // The zero byte just added is the checksum slot, at offset 155. Its index is taken
            // before Dddf is appended.
            int checksumIndex = returnValue.Count - 1;

            returnValue.AddRange(BitConverter.GetBytes((double)calibrationInfo.Dddf));

            if (version100 >= 127) {
                returnValue.AddRange(BitConverter.GetBytes((UInt16)ToolType));
            }

            // Guards the layout. Every field added here must be matched in GetSize and in
            // BytesToSensorInfo. Each version only appends bytes, so an older record is a prefix.
            int sizeRecord = GetSize(version100);
            if (returnValue.Count > sizeRecord) returnValue.RemoveRange(sizeRecord, returnValue.Count - sizeRecord);
            Trace.Assert(returnValue.Count == sizeRecord);

            // The checksum is computed over the whole array while the slot is still 0, so
            // afterwards all bytes XOR to 170, as CheckChecksum requires.
            byte[] ret = returnValue.ToArray();
            // calculate checksum after everything is writtenn, set appropriate element
            if (checksumIndex < ret.Length)
                ret[checksumIndex] = V3xChecksumCalculations.CalculateChecksum( ret, ret.Length);
            return ret;
        }

        /// <summary>
        /// Any tool requirement is accepted. The argument is not inspected.
        /// </summary>
        public bool MeetsRequirements(ToolRequirements sensorRequirements)
        {
            // currently no tool types are supported yet
            return true;
        }

        /// <summary>
        /// A null or empty requirement field matches anything. sensorRequirements itself must not
        /// be null.
        /// </summary>
        public bool MeetsRequirements(SensorRequirements sensorRequirements)
        {
            // new Lib.SensorType?() is null, so this tests only a type that is actually set.
            if (sensorRequirements.SensorType != new Lib.SensorType?() &&
                sensorRequirements.SensorType != this.SensorType)
            {
                return false;
            }
            if (!(String.IsNullOrEmpty(sensorRequirements.SerialNumber)))
            {
                if (this.SerialNumber != sensorRequirements.SerialNumber)
                {
                    return false;
                }
            }
            // The required force is compared with maximalValue, not nominalValue. Asking for 60 N
            // from a sensor with a 50 N maximum fails.
            if (sensorRequirements.NominalForce!= new double?())
            {
                if (calibrationInfo == null)
                {
                    return false;
                } else if (sensorRequirements.NominalForce>calibrationInfo.maximalValue)
                {
                return false;
                }
            }

            // A preferred tool must pass the tool overload too.
            if (sensorRequirements.PreferredTool != null && !MeetsRequirements(sensorRequirements.PreferredTool)) 
            {
                return false;
            }

            return true;
        }
#endregion
    }
}
