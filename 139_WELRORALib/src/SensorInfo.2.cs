/*
 * Describes a force sensor, covering its identity, ADC settings and calibration data, and converts
 * it to and from a versioned binary record. Each record version appends fields to the one before.
 * GetSize gives the record length per version, BytesToSensorInfo reads only the fields a version
 * has, and GetBytes builds the full layout and cuts it to that length. After a read, and when an
 * object is built for a predefined sensor, AddMissingData looks the type up in SensorTypeInfo to
 * fill the nominal and maximal values, the sensor type and its display name. MeetsRequirements
 * matches the sensor against a set of requirements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    /// <summary>
    /// information from sensor used by application
    ///
    /// If application becomes more complicated, this structure can
    /// be extended with apropriate information
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SensorInfo
    {
        /// <summary>
        /// Length that GetSize returns for any version it does not list.
        /// </summary>
        public const int SENSORINFOMAX_SIZE = 512;

        public byte OptocouplerValue { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// based on V3xSensorType, perhaps called "PreferredToolType" from now
        /// </summary>
        public ushort V3xSensorType { get; set; }

        public string HumanReadableTypeName { get; set; }
        public string SerialNumber { get; set; }
        public SensorType SensorType { get; set; }
        public bool HasPAxis { get; set; }
        public byte MaxLight { get; set; }
        public byte MeasType { get; set; }
        public Double Fnom { get; set; }
        public AdcSettings adcSettings { get; set; }
        public CalibrationInfo calibrationInfo { get; set; }

        public int ToolType { get; set; }

        public SensorInfo()
        {
            // Defaults for a sensor not yet read from a record; V3xSensorType stays 0 until it is
            // set.
            OptocouplerValue = 1;// GUI default;   "empty sensor"-else
            Name = "";
            SerialNumber = "--------";

            MaxLight = (byte)255; // SensorMb;
            Fnom = (byte)1d;

            // Both sub-objects are created here because the reader and writer use them without
            // null checks.
            adcSettings = new AdcSettings();
            calibrationInfo = new CalibrationInfo();
        }

        /// <summary>
        /// make an object that represents a predefined sensor in the system
        /// IN:  key defining the type of sensor concerning
        /// </summary>
        /// <param name="v3xSensorType"></param>
        private SensorInfo(int v3xSensorType)
            : this()
        {
            V3xSensorType = (UInt16)v3xSensorType;

            // The type must be set first, because the lookup in AddMissingData is keyed on it.
            AddMissingData();
        }

        /// <summary>
        /// Public entry for a predefined sensor: the enum value is passed as the type key to the
        /// private constructor.
        /// </summary>
        public SensorInfo(PredefinedSensor v3xSensorType)
            : this((int)v3xSensorType)
        {
        }

        private void SetDefaultBeforeCalibration()
        {
            calibrationInfo.SetDefaultBeforeCalibration();
        }

        public WindowSensorInfo GetWindowEdit(Window ownerWindow, MachineParameters machineParameters)
        {
            return new WindowSensorInfo(this, ownerWindow, machineParameters);
        }


        #region overrides of Object

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
        #endregion

        public void AddMissingData()
        {
            Double valueNominal;
            Double valueMaximal;
            string humanReadableTypeName;
            SensorType sensorType;

            // When the type is not known to SensorTypeInfo, nothing changes. HasPAxis is only ever
            // set to true here, so a sensor already marked with a P axis keeps that mark whatever
            // its type.
            if (SensorTypeInfo.GetSensorValuesInNewton(V3xSensorType, out valueNominal, out valueMaximal, out humanReadableTypeName, out sensorType))
            {
                if (calibrationInfo != null)
                {
                    calibrationInfo.nominalValue = valueNominal;
                    calibrationInfo.maximalValue = valueMaximal;
                }

                SensorType = sensorType;
                HumanReadableTypeName = humanReadableTypeName;
                if (sensorType == WELRORA.Lib.SensorType.Pull) HasPAxis = true;
            }
        }


        public static int GetSize(int version100)
        {
            // Record length in bytes per version, where version100 is the version times 100 (1.12
            // is 112). The lengths follow the fields added in BytesToSensorInfo: 111 ends after
            // the 32-byte name at byte 70, and 112 adds 1+1+4+8+8+2+4 = 28 bytes, giving 98.
            // Versions with no new fields, such as 118 after 117, repeat the previous length.
            switch (version100)
            {
                case 110: return 34;
                case 111: return 70;
                case 112: return 98;
                case 113: return 99;
                case 114: return 120;
                case 115: return 122;
                case 116: return 146;
                case 117: return 147;
                case 118: return 147;
                case 119: return 155;
                case 120: return 156;
                case 121: return 156;
                case 122: return 164;
                case 123: return 164;
                case 124: return 164;
                case 125: return 164;
                case 126: return 164;
                case 127: return 166;

                default: return SENSORINFOMAX_SIZE;
            }

        }

        // ordering of variables corresponds largely with PELVILIA side V3xSensorInfo
        public Int32 BytesToSensorInfo(byte[] blob, int startAddress, int version100)
        {
            // offset is an absolute position in blob, and every read below advances it by the
            // field's width.
            int offset = startAddress;

            int sizeStoute = GetSize(version100);
            // The checksum check runs before the try block, so anything it throws reaches the
            // caller instead of Utils.HandleException.
            V3xChecksumCalculations.CheckChecksum(blob, startAddress, sizeStoute, GetType());

            // Any exception in this block, including the too-old-version exception and reads past
            // the end of blob, goes to Utils.HandleException and is not rethrown. The caller then
            // gets an offset showing how far parsing got, and the object may be only partly filled.
            try
            {
                // Fields must be read in exactly the order GetBytes writes them; a changed width
                // or order shifts every later field.
                this.SerialNumber = Utils.bytes2string(blob, offset, 8).Trim(); offset += 8;
                this.OptocouplerValue = blob[offset++];
                V3xSensorType = BitConverter.ToUInt16(blob, offset); offset += 2;
                adcSettings.AdcChannel = blob[offset]; offset += 1;
                // Any non-zero byte counts as true; GetBytes writes 1 or 0.
                Byte hasPAxis = blob[offset]; offset += 1; this.HasPAxis = (hasPAxis != 0);
                this.MaxLight = blob[offset]; offset += 1;

                // The expected accuracy of the force measurement should be depending
                // on the TYPE of sensor.
                calibrationInfo.PolynomeFactor0 = 0.00980665 * BitConverter.ToDouble(blob, offset); offset += 8; // Calibration factor
                // Two spare bytes are skipped; GetBytes writes zero there.
                offset += 2; //SpareWord;  
                calibrationInfo.CalibratedByIndex = BitConverter.ToUInt16(blob, offset); offset += 2;

                UInt32 date, time;

                // The calibration date is stored as a date field plus a time field, while the
                // expiry date has only a date field; both are converted through ClarionDateTime.
                date = BitConverter.ToUInt32(blob, offset); offset += 4;
                time = BitConverter.ToUInt32(blob, offset); offset += 4;
                calibrationInfo.CalibrationDate = ClarionDateTime.FromClarionDateAndTimeFields(date, time);
                date = BitConverter.ToUInt32(blob, offset); offset += 4;
                calibrationInfo.CalibrationExpiredDate = ClarionDateTime.FromClarionDateField(date);

                this.Name = Utils.bytes2string(blob, offset, 32).Trim(); offset += 32;

                // Versions below 112 still pass through the fixed part above and then throw the
                // too-old exception at the else, so only 112 and later reach AddMissingData.
                if (version100 >= 112)
                {
                    adcSettings.GainFactorMultiplier = blob[offset]; offset += 1; 
                    adcSettings.GainFactorDivider    = blob[offset]; offset += 1;
                    adcSettings.OffsetDif            = BitConverter.ToInt32(blob, offset); offset += 4;

                    calibrationInfo.jigInfo.StartVelocity = BitConverter.ToDouble(blob, offset); offset += 8;
                    calibrationInfo.jigInfo.Distance = BitConverter.ToDouble(blob, offset); offset += 8;
                    calibrationInfo.jigInfo.BuffSize = BitConverter.ToUInt16(blob, offset); offset += 2;

                    // Stored as a 32-bit millisecond count; GetBytes writes TotalMilliseconds
                    // truncated to Int32.
                    TimeSpan timeSpan = TimeSpan.FromMilliseconds(BitConverter.ToInt32(blob, offset)); offset += 4;

                    calibrationInfo.CalibrationWait = timeSpan;

                    if (version100 >= 113)
                    {
                        MeasType = blob[offset] ; offset += 1;
                    }

                    if (version100 >= 114)
                    {
                        calibrationInfo.jigInfo.JigNumber = BitConverter.ToUInt16(blob, offset); offset += 2;
                        calibrationInfo.jigInfo.CalibrationMethod = blob[offset]; offset += 1;
                        calibrationInfo.jigInfo.AxisNumber = BitConverter.ToUInt16(blob, offset); offset += 2;
                        calibrationInfo.jigInfo.EndVelocity = BitConverter.ToDouble(blob, offset); offset += 8;
                        calibrationInfo.jigInfo.DFDT = BitConverter.ToDouble(blob, offset); offset += 8;
                    }
                    if (version100 >= 115)
                    {
                        calibrationInfo.ForceRangeIndex = blob[offset]; offset += 1;
                        calibrationInfo.CalibrationFGain = blob[offset]; offset += 1;
                    }

                    if (version100 >= 116)
                    {
                        // Stored factors are multiplied by 0.00980665 on reading and divided by it
                        // in GetBytes, so a stored 1000 reads as 9.80665 and is written back as
                        // 1000.
                        calibrationInfo.PolynomeFactor1 = 0.00980665 * BitConverter.ToDouble(blob, offset); offset += 8; // Calibration factor
                        calibrationInfo.PolynomeFactor2 = 0.00980665 * BitConverter.ToDouble(blob, offset); offset += 8; // Calibration factor
                        calibrationInfo.PolynomeFactor3 = 0.00980665 * BitConverter.ToDouble(blob, offset); offset += 8; // Calibration factor
                    }
                    if (version100 >= 117)
                    {
                        calibrationInfo.PolynomeOrder = blob[offset]; offset += 1;
                    }

                    if (version100 >= 119)
                    {
                        this.Fnom = BitConverter.ToDouble(blob, offset);
                        offset += 8;
                    }

                    if (version100 >= 120)
                    {
                        // This byte is read only to advance the offset, and its value is not kept.
                        // It sits at record byte 155, the same slot GetBytes uses for the
                        // checksum.
                        byte monotonic = blob[offset];
                        offset += 1;
                    }

                    if (version100 >= 122)
                    {
                        calibrationInfo.Dddf = BitConverter.ToDouble(blob, offset);
                        offset += 8;

                        // ToolType is the one field nested inside the 122 block; versions 123 to
                        // 126 end at 164 bytes without it.
                        if (version100 >= 127)
                        {
                            this.ToolType = BitConverter.ToUInt16(blob, offset);
                            offset += 2;
                        }

                        // The final offset is compared with GetSize only for version 122 and
                        // later. For example, 127 ends at 164 + 2 = 166, which is GetSize(127).
                        Trace.Assert(offset == startAddress + sizeStoute);
                    }
                }
                else
                    throw new SensorInfoDataStructTooOldException(string.Format(CultureInfo.InvariantCulture,
                                        "The information of the sensor as stored in this head should be upgraded from version {0} to version {1} or newer",
                                        version100 / 100.0, 1.12));

                    // Reached only on the 112-and-later path, after V3xSensorType is known, to
                    // fill the fields the record does not carry.
                    AddMissingData();



            }
            catch (Exception xx)
            {
                Utils.HandleException(xx);
            }

            // Returns the position where parsing stopped; on success this is startAddress plus the
            // record length.
            return offset;
        }

        /// <summary>
        /// This function should result in a compatible byte pattern to PELVILIA-side V3xSensorInfo
        /// </summary>
        public byte[] GetBytes(int version100)
        {
            // Every field of the newest layout is appended whatever version100 is, in the order
            // BytesToSensorInfo reads them. The truncation below then keeps only the prefix that
            // the version defines.
            List<byte> buffer = new List<byte>();

            byte[] convert = new byte[8];
            // string2bytes fills a fixed 8-byte array, so the serial number always takes 8 bytes;
            // the name below likewise always takes 32.
            Utils.string2bytes(convert, 0, convert.Length, SerialNumber);

            buffer.AddRange(convert);  // SensorSn;

            buffer.Add(OptocouplerValue); //  	byte    //Value needed by TDACC for PTB sensor behavior

            buffer.AddRange(BitConverter.GetBytes(V3xSensorType)); //UInt16

            buffer.Add(adcSettings.AdcChannel); //  	byte   // expansion charge amplifier??

            buffer.Add((HasPAxis == true) ? (byte)1 : (byte)0);
            buffer.Add(MaxLight);

            // The expected accuracy of the force measurement should be depending 
            // on the TYPE of sensor.
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.PolynomeFactor0 / 0.00980665));
            // Spare word, written as zero.
            buffer.AddRange(BitConverter.GetBytes((UInt16)0));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.CalibratedByIndex));

            UInt32 date, time;
            ClarionDateTime.ToClarionDateAndTimeField(calibrationInfo.CalibrationDate, out date, out time);

            // Date and time take 4 bytes each, matching the UInt32 reads.
            buffer.AddRange(BitConverter.GetBytes((Int32)date));
            buffer.AddRange(BitConverter.GetBytes((Int32)time));

            long clarionDate = ClarionDateTime.ToClarionDateField(calibrationInfo.CalibrationExpiredDate);

            buffer.AddRange(BitConverter.GetBytes((int)clarionDate));

            byte[] nameToSend = new byte[32];
            Utils.string2bytes(nameToSend, 0, nameToSend.Length, Name);
            buffer.AddRange(nameToSend);  // datnameitem.v$FullDef;

            // Extended
            buffer.Add(adcSettings.GainFactorMultiplier);
            buffer.Add(adcSettings.GainFactorDivider);
            buffer.AddRange(BitConverter.GetBytes(adcSettings.OffsetDif));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.StartVelocity));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.Distance));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.BuffSize));

            buffer.AddRange(BitConverter.GetBytes((Int32)(calibrationInfo.CalibrationWait.TotalMilliseconds)));

            buffer.Add(MeasType);
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.JigNumber));
            buffer.Add(calibrationInfo.jigInfo.CalibrationMethod);
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.AxisNumber));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.EndVelocity));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.jigInfo.DFDT));
            buffer.Add(calibrationInfo.ForceRangeIndex);
            buffer.Add(calibrationInfo.CalibrationFGain);

            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.PolynomeFactor1 / 0.00980665));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.PolynomeFactor2 / 0.00980665));
            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.PolynomeFactor3 / 0.00980665));
            buffer.Add(calibrationInfo.PolynomeOrder);

            // Fnom fills bytes 147 to 154, and the added zero byte lands at index 155, the byte
            // the reader skips in version 120. placeChecksum records that index.
            buffer.AddRange(BitConverter.GetBytes(Fnom)); buffer.Add((byte)0);
            int placeChecksum = buffer.Count - 1;

            buffer.AddRange(BitConverter.GetBytes(calibrationInfo.Dddf));

            if (version100 >= 127)
            {
                // Appended only for version 127 and later.
                buffer.AddRange(BitConverter.GetBytes((UInt16)ToolType));
            }

            // Each version only appends bytes, so an older record is a prefix of the full layout.
            int sizeRecord = SensorInfo.GetSize(version100);
            // For example, version 115 keeps the first 122 bytes, ending after CalibrationFGain.
            if (buffer.Count > sizeRecord) buffer.RemoveRange(sizeRecord, buffer.Count - sizeRecord);
            Trace.Assert(buffer.Count == sizeRecord);
            byte[] record = buffer.ToArray();
            // The checksum is calculated over the whole record while its own slot still holds
            // zero, and the result is then written into that slot when the version has one.
            if (placeChecksum < record.Length)
                record[placeChecksum] = V3xChecksumCalculations.CalculateChecksum(record, record.Length);

            return record;
        }

        public bool MeetsRequirements(ToolRequirements sensorRequirements)
        {
            // Accepts every ToolRequirements, so the preferred-tool step in the overload below
            // never rejects a sensor.
            return true;
        }

        #region Public Methods

        /// <summary>
        /// Returns true IFF the current tool meets the specified requirements.
        /// </summary>
        /// <param name="sensorRequirements"></param>
        /// <returns></returns>
        public bool MeetsRequirements(SensorRequirements sensorRequirements)
        {
            // Each requirement that is set must match, while an unset one (null type, null or
            // empty serial, null force) imposes nothing; with nothing set, the sensor passes.
            if (sensorRequirements.SensorType.HasValue &&
                (sensorRequirements.SensorType != SensorType)) return false;
            if (!string.IsNullOrEmpty(sensorRequirements.SerialNumber) &&
                (sensorRequirements.SerialNumber != SerialNumber)) return false;
            if (sensorRequirements.NominalForce.HasValue)
            {
                if (calibrationInfo == null) return false;
                // The requested force is checked against the maximal value, not the nominal one,
                // and a sensor without calibration info fails. For example, a request of 50
                // against a maximal value of 40 returns false, while 40 against 40 passes.
                if (sensorRequirements.NominalForce > calibrationInfo.maximalValue) return false;
            }

            ToolRequirements preferredTool = sensorRequirements.PreferredTool;
            return preferredTool == null || MeetsRequirements(preferredTool);
        }

        #endregion
    }
}
