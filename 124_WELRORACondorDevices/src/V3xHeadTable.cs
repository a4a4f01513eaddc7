/*
 * Converts a V3x measurement unit head table between a binary byte image, dump files, XML and the
 * BaseMUInfo records used elsewhere. BytesToHeadTable walks a fixed layout of padded text fields,
 * binary fields and a 32-slot sensor summary, plus calibration, PID and size blocks that depend on
 * the version, and has a checksum checked. BytesToHeadTableAndSensorInfo then reads the SensorInfo
 * records that follow. GetV3xImage writes the same layout, always at LatestVersion100, and patches
 * the size field and the checksum byte once the rest is built. GetMUInfo and its helpers turn a
 * parsed table into the record for its unit type, while FromMUInfo and InitialiseMUInfo copy the
 * seven shared fields in either direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Globalization;

using WELRORA.Lib;
using WELRORA.UtilsManaged;
using WELRORA.CommunicationsManaged;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorCommunication;
using System.IO;
using System.Diagnostics;

namespace WELRORA.CondorDevices {
    [Serializable]
    public class V3xHeadTable {
        #region constants
        /// <summary>
        /// Fixed-slot dump files hold the sensor record for slot n at HEAD_SEN_OFFS + n *
        /// HEAD_SEN_STEP; for slot 3 that is 16384 + 1536 = 17920.
        /// </summary>
        public const int HEAD_SEN_STEP = 512;
        public const int HEAD_SEN_OFFS = 16384;
        public const int HEAD_SEN_SIZE = 32;
        /// <summary>
        /// A dump of exactly this length is read with the fixed-slot layout, and any other length
        /// with the continuous one.
        /// </summary>
        public const int MaxSizeDumpFile = 32768;
        /// <summary>
        /// PID gains are stored as Int16 thousandths: 1.5 is written as 1500, so a gain must stay
        /// within about ±32.767 to fit.
        /// </summary>
        public const double PidFactor = 1000;

        /// <summary>
        /// GetV3xImage always writes this version, as the text "v1.27", whatever Version100 the
        /// table was read with.
        /// </summary>
        public const int LatestVersion100 = 127;
        /// <summary>
        /// Widths of the fixed text fields at the start of the image; with the 8-byte version text
        /// they fill the first 72 bytes.
        /// </summary>
        const int sizeOfSerialString = 8;
        const int sizeOfName = 16;
        const int sizeOfOwner = 32;
        const int sizeOfConfiguration = 8;
        const int sizeOfRevision = 8;
        #endregion

        public string SerialNumber { get; set; }
        public string Name { get; set; } // Position of mounting at the AC200
        public string Owner { get; set; }
        public string Configuration { get; set; }
        /// <summary>
        /// Version times 100, parsed from the image text, so "v1.25" gives 125; it decides which
        /// optional blocks are read.
        /// </summary>
        public int Version100 { get; set; }
        public DateTime Date { get; set; }
        public V3xMUType v3xMUType { get; set; }
        public InterfaceType Interface { get; set; }
        public RevisionAdConverterPrint RevisionAdConverterPrint { get; set; }
        public AxisType TypeOfAxis { get; set; }
        /// <summary>
        /// Kept out of XML directly; XmlMaxTimeBetweenCalibrations carries it as text.
        /// </summary>
        [XmlIgnore]
        public TimeSpan MaxTimeBetweenCalibrations;
        [XmlElement("MaxTimeBetweenCalibrations")]
        public string XmlMaxTimeBetweenCalibrations {
            get { return MaxTimeBetweenCalibrations.ToString(); }
            set { if (value == null) {
                    MaxTimeBetweenCalibrations = TimeSpan.Zero;
                } else {
                    MaxTimeBetweenCalibrations = TimeSpan.Parse(value);
                }
            }
        }
        public int NrOfSensors { get; set; }
        /// <summary>
        /// One entry per slot, 32 in all, filled by parsing or generateSummary; GetV3xImage and
        /// ToString need it set.
        /// </summary>
        [XmlIgnore]
        public SensorInfoSummaryForHeadTable[] sensorInfoSummary { get; set; }
        public EnParkPosition ParkPosition { get; set; }
        public double calibrationFactorSpringForce { get; set;}
        public double calibrationfactorAngle { get; set; }
        public double calibrationfactorPosition { get; set; }
        public double mountlen { get; set; }
        public double refAngle { get; set; }

        public double pendle_pGain { get; set; }
        public double pendle_iGain { get; set; }
        public double pendle_dGain { get; set; }
        public double spring_pGain { get; set; }
        public double spring_iGain { get; set; }
        public double spring_dGain { get; set; }

        public short adjustmentLimitPositionEncoderLow { get; set; }
        public short adjustmentLimitPositionEncoderHigh { get; set; }
        public double maxSpringForce { get; set; }
        public List<SensorInfo> sensorsInfo { get; set; } // variable length, the sensor infos follow the head table

        /// <summary>
        /// Used only for parsing and FromMUInfo; these defaults remain when the interface or axis
        /// field cannot be read.
        /// </summary>
        private V3xHeadTable() {
            this.Interface = InterfaceType.CondorBusDigitalCentronics;
            this.TypeOfAxis = AxisType.PK243M;
        }

        /// <summary>
        /// Parses one head table starting at startAddress. It sets read to the size the version
        /// table or the image declares, not to the bytes walked. On any parse failure it returns
        /// null with read left at 0, except for ExceptionForUI, which is rethrown.
        /// </summary>
        public static V3xHeadTable BytesToHeadTable(byte[] blob, int startAddress, out int read) {
            read = 0;
            V3xHeadTable res = new V3xHeadTable();
            int headTableSize = 0;
            int i = startAddress;
            try {
                res.SerialNumber = Utils.bytes2string(blob, i, sizeOfSerialString).Trim();
                i += sizeOfSerialString;
                res.Name = Utils.bytes2string(blob, i, sizeOfName).Trim();
                i += sizeOfName;
                res.Owner = Utils.bytes2string(blob, i, sizeOfOwner).Trim();
                i += sizeOfOwner;
                res.Configuration = Utils.bytes2string(blob, i, sizeOfConfiguration).Trim();
                i += sizeOfConfiguration;
                string version = Utils.bytes2string(blob, i, 8).Trim();
                i += sizeOfRevision;
                // convert the version string to the Version100 integer
                string version2 = version.TrimStart(new char[] { 'v' });
                double versionDbl;
                // "v1.27" becomes "1.27" and then 127 after rounding; text that does not parse
                // gives 0, which falls back to the 187-byte size.
                if (Double.TryParse(version2, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out versionDbl)) {
                    res.Version100 = (int)Math.Round(versionDbl * 100.0);
                } else {
                    res.Version100 = 0;
                }

                // Older images have no size field, so the size comes from the version table before
                // the checksum check; 1.26 and later are checked after the stored size is read
                // below.
                if (res.Version100 < 126) {
                    headTableSize = GetHeadTableSize(res.Version100);
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "V3xHeadTable, Version = {0:F2}. Expected headTableSize = {1}", (double)res.Version100 / 100.0, headTableSize));
                    V3xChecksumCalculations.CheckChecksum(blob, 0, headTableSize, res.GetType());
                }

                // Binary fields start at offset 72 from startAddress: date, type, interface, A/D
                // print revision, axis type and calibration interval occupy 72 to 87.
                uint eMUDate = BitConverter.ToUInt32(blob, i);
                i += 4;
                res.Date = ClarionDateTime.FromClarionDateField(eMUDate);

                // Only the low byte selects V3xMUType; the byte cast drops the high byte.
                ushort eMUUTypeWithMask = BitConverter.ToUInt16(blob, i);
                i += 2;
                try {
                    res.v3xMUType = (V3xMUType)(byte)eMUUTypeWithMask;
                } catch (Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
                // A read past the end keeps the constructor default for Interface and does not
                // advance i.
                try {
                    res.Interface = (InterfaceType)BitConverter.ToUInt16(blob, i);
                    i += 2;
                } catch (Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
                try {
                    res.RevisionAdConverterPrint = (RevisionAdConverterPrint)BitConverter.ToUInt16(blob, i);
                    i += 2;
                } catch(Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
                try {
                    res.TypeOfAxis = (AxisType)BitConverter.ToUInt16(blob, i);
                    i += 2;
                } catch (Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }

                // The interval is stored as whole days; if it cannot be read, 365 days is used.
                try {
                    int maxDaysBetweenCalibrations = BitConverter.ToInt32(blob, i);
                    i += 4;
                    res.MaxTimeBetweenCalibrations = TimeSpan.FromDays(maxDaysBetweenCalibrations);
                } catch (Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                    res.MaxTimeBetweenCalibrations = TimeSpan.FromDays(365);
                }


                // Offset 88 holds the sensor count. The 32 summaries of 3 bytes each (a position
                // byte, then a UInt16 id) follow at 89 to 184, whatever the count is.
                res.NrOfSensors = blob[i];
                i += 1;

                res.sensorInfoSummary = new SensorInfoSummaryForHeadTable[32];
                for (int j = 0; j < res.sensorInfoSummary.Length; j++) {
                    SensorInfoSummaryForHeadTable item = new SensorInfoSummaryForHeadTable {
                        Position = blob[i],
                        Id = BitConverter.ToUInt16(blob, i + 1)
                    };
                    i += 3;
                    res.sensorInfoSummary[j] = item;
                }
                // Skips the checksum byte at offset 185, which GetV3xImage fills last;
                // ParkPosition sits at 186, which ends the 187-byte base layout.
                i += 1;
                try {
                    res.ParkPosition = (EnParkPosition)blob[i];
                } catch (Exception ex) {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
                i++;

                // From 1.24 on: the spring force factor is multiplied by NewtonPerGramForce,
                // angles are divided by 180/π from degrees to radians, and position and length are
                // divided by 1e6; the block is 32 bytes and ends at offset 219.
                if (res.Version100 >= 124) {      // calibration parameters
                    res.calibrationFactorSpringForce = SiUnitsBase.NewtonPerGramForce * BitConverter.ToDouble(blob, i);
                    i += 8;
                    res.calibrationfactorAngle = BitConverter.ToDouble(blob, i) / 57.29577951308232;
                    i += 8;
                    res.calibrationfactorPosition = BitConverter.ToDouble(blob, i) / 1e6;
                    i += 8;
                    res.mountlen = BitConverter.ToSingle(blob, i) / 1e6;
                    i += 4;
                    res.refAngle = BitConverter.ToSingle(blob, i) / 57.29577951308232;
                    i += 4;

                    // From 1.25 on: six PID gains in thousandths and two encoder limits, 16 bytes
                    // ending at 235.
                    if (res.Version100 >= 125) {
                        res.pendle_pGain = BitConverter.ToInt16(blob, i) / PidFactor; i += 2;
                        res.pendle_iGain = BitConverter.ToInt16(blob, i) / PidFactor; i += 2;
                        res.pendle_dGain = BitConverter.ToInt16(blob, i) / PidFactor; i += 2;
                        res.spring_pGain = BitConverter.ToInt16(blob, i) / PidFactor; i += 2;
                        res.spring_iGain = BitConverter.ToInt16(blob, i) / PidFactor; i += 2;
                        res.spring_dGain = BitConverter.ToInt16(blob, i) / PidFactor; i += 2;

                        res.adjustmentLimitPositionEncoderLow = BitConverter.ToInt16(blob, i); i += 2;
                        res.adjustmentLimitPositionEncoderHigh = BitConverter.ToInt16(blob, i); i += 2;

                        // From 1.26 on, the image carries its own size at offset 235; the writer
                        // stores 241, which is the 235 bytes plus this field and the 4-byte
                        // maximum spring force.
                        if (res.Version100 >= 126) {
                            headTableSize = BitConverter.ToInt16(blob, i);
                            i += 2;
                            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "V3xHeadTable, Version = {0:F2}. Expected headTableSize = {1}", (double)res.Version100 / 100.0, headTableSize));
                            V3xChecksumCalculations.CheckChecksum(blob, 0, headTableSize, res.GetType());
                            res.maxSpringForce = BitConverter.ToSingle(blob, i);
                            i += 4;
                        }

                    }
                }

                // A mismatch between the walked and declared sizes is only traced; read still
                // reports the declared size, which the continuous sensor reader uses as its start.
                if (i - startAddress != headTableSize) {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "i (={0}) - startAddress={1}) = {2} != headTableSize (={3})", i, startAddress, i - startAddress, headTableSize));
                }
                read = headTableSize;
                return res;
            } catch (ExceptionForUI) {
                throw;
            } catch (Exception ex) {
                Trace.WriteLine(Utils.DescribeException(ex));
                return null;
            }
        }

        /// <summary>
        /// Copies the seven fields shared by every unit record; Owner, unit, interface and axis
        /// types, and sensors are left to the callers.
        /// </summary>
        public void InitialiseMUInfo(BaseMUInfo muInfo) {
            muInfo.SerialNumber = this.SerialNumber;
            muInfo.Name = this.Name;
            muInfo.Configuration = this.Configuration;
            muInfo.Version100 = this.Version100;
            muInfo.Date = this.Date;
            muInfo.RevisionAdConverterPrint = this.RevisionAdConverterPrint;
            muInfo.MaxTimeBetweenCalibrations = this.MaxTimeBetweenCalibrations;
        }

        /// <summary>
        /// The reverse of InitialiseMUInfo. Other fields keep their defaults, and sensorInfoSummary
        /// stays null until generateSummary runs, which GetV3xImage needs.
        /// </summary>
        public static V3xHeadTable FromMUInfo(BaseMUInfo muInfo) {
            V3xHeadTable res = new V3xHeadTable {
                SerialNumber = muInfo.SerialNumber,
                Name = muInfo.Name,
                Configuration = muInfo.Configuration,
                Version100 = muInfo.Version100,
                Date = muInfo.Date,
                RevisionAdConverterPrint = muInfo.RevisionAdConverterPrint,
                MaxTimeBetweenCalibrations = muInfo.MaxTimeBetweenCalibrations
            };
            return res;
        }

        /// <summary>
        /// Builds the record matching v3xMUType. SMU and PMU take the first sensor when there is
        /// one, and PMU also takes the axis type. Unknown types get a plain BaseMUInfo with only
        /// the shared fields.
        /// </summary>
        public BaseMUInfo GetMUInfo() {
            switch (this.v3xMUType) {
                case V3xMUType.SMU:
                    MUInfoSMU resSMU = new MUInfoSMU();
                    if (this.sensorsInfo != null && this.sensorsInfo.Count > 0) {
                        resSMU.sensorInfo = this.sensorsInfo[0];
                    }
                    InitialiseMUInfo(resSMU);
                    return resSMU;
                case V3xMUType.PMU:
                    MUInfoPMU resPMU = new MUInfoPMU();
                    if (this.sensorsInfo != null && this.sensorsInfo.Count > 0) {
                        resPMU.sensorInfo = this.sensorsInfo[0];
                    }
                    resPMU.TypeOfAxis = this.TypeOfAxis;
                    InitialiseMUInfo(resPMU);
                    return resPMU;
                case V3xMUType.RMU:
                    return GetMUInfoRMU();
                case V3xMUType.IMU:
                    return GetMUInfoIMU();
                default:
                    BaseMUInfo res = new BaseMUInfo();
                    InitialiseMUInfo(res);
                    return res;
            }
        }

        /// <summary>
        /// Builds an IMU record whose nested IMUInfo carries the calibration and PID data, with the
        /// first sensor, if any, as touchdown sensor.
        /// </summary>
        public MUInfoIMU GetMUInfoIMU() {
            MUInfoIMU res = new MUInfoIMU();
            InitialiseMUInfo(res);
            WELRORA.HeadlessIMU.IMUInfo imuInfo = new WELRORA.HeadlessIMU.IMUInfo();
            // The calibration block is copied only if one of these six values is nonzero, so a
            // table from below 1.24, where all stay 0, leaves imuInfo at its own defaults;
            // mountlen and refAngle are copied along but do not count in the test.
            if (this.calibrationFactorSpringForce != 0 || this.calibrationfactorPosition != 0 || this.calibrationfactorAngle != 0 ||
                this.adjustmentLimitPositionEncoderLow != 0 || this.adjustmentLimitPositionEncoderHigh != 0 || this.maxSpringForce != 0) {
                imuInfo.calibrationFactorSpringForce = this.calibrationFactorSpringForce;
                imuInfo.calibrationfactorAngle = this.calibrationfactorAngle;
                imuInfo.calibrationfactorPosition = this.calibrationfactorPosition;
                imuInfo.mountlen = this.mountlen;
                imuInfo.refAngle = this.refAngle;
                imuInfo.adjustmentLimitPositionEncoderLow = this.adjustmentLimitPositionEncoderLow;
                imuInfo.adjustmentLimitPositionEncoderHigh = this.adjustmentLimitPositionEncoderHigh;
                imuInfo.MaxSpringForce = this.maxSpringForce;
            }
            if (this.sensorsInfo != null && this.sensorsInfo.Count > 0) {
                res.touchdownSensorInfo = this.sensorsInfo[0];
            }
            // A PID set is copied only when all three gains are nonzero: p 1.5, i 0, d 0.2 leaves
            // pendlePidValues unset.
            if (this.pendle_pGain != 0 && this.pendle_iGain != 0 && this.pendle_dGain != 0) {
                PidParameters pendlePidValues = new PidParameters();
                pendlePidValues.pGain = this.pendle_pGain;
                pendlePidValues.iGain = this.pendle_iGain;
                pendlePidValues.dGain = this.pendle_dGain;
                imuInfo.pendlePidValues = pendlePidValues;
            }
            if (this.spring_pGain != 0 && this.spring_iGain != 0 && this.spring_dGain != 0) {
                PidParameters springPidValues = new PidParameters();
                springPidValues.pGain = this.spring_pGain;
                springPidValues.iGain = this.spring_iGain;
                springPidValues.dGain = this.spring_dGain;
                imuInfo.springPidValues = springPidValues;
            }

            res.ImuInfo = imuInfo;
            return res;
        }

        /// <summary>
        /// Maps the four park positions, in declaration order, to indexes 0 to 3 and DontCare to
        /// null; any other value is traced and ParkPosition is left unassigned. sensorsInfo must be
        /// non-null here.
        /// </summary>
        public MUInfoRMU GetMUInfoRMU() {
            MUInfoRMU res = new MUInfoRMU();
            InitialiseMUInfo(res);
            res.TypeOfAxis = this.TypeOfAxis;
            switch (this.ParkPosition) {
                case EnParkPosition.DontCare:
                    res.ParkPosition = null;
                    break;
                case EnParkPosition.Position1_of_1_2_4_8:
                    res.ParkPosition = 0;
                    break;
                case EnParkPosition.Position2_of_1_2_4_8:
                    res.ParkPosition = 1;
                    break;
                case EnParkPosition.Position4_of_1_2_4_8:
                    res.ParkPosition = 2;
                    break;
                case EnParkPosition.Position8_of_1_2_4_8:
                    res.ParkPosition = 3;
                    break;
                default:
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture, "Panic: weird ParkPosition, scalar value = {0}", (int)(byte)this.ParkPosition));
                    break;
            }
            // A new list holding the same entries, so later changes to either list leave the other
            // alone.
            res.sensorsInfo = new List<SensorInfo>();
            foreach (SensorInfo sensorInfo in this.sensorsInfo) {
                res.sensorsInfo.Add(sensorInfo);
            }
            return res;
        }

        /// <summary>
        /// Rebuilds the 32 slots from sensorsInfo in list order, using each OptocouplerValue as
        /// position and V3xSensorType as id. At most 32 sensors fit, unused slots stay null, and
        /// NrOfSensors is not changed.
        /// </summary>
        public void generateSummary() {
            this.sensorInfoSummary = new SensorInfoSummaryForHeadTable[32];
            if (this.sensorsInfo != null) {
                int index = 0;
                foreach (SensorInfo sensorInfo in this.sensorsInfo) {
                    this.sensorInfoSummary[index++] = new SensorInfoSummaryForHeadTable {
                        Position = sensorInfo.OptocouplerValue,
                        Id = sensorInfo.V3xSensorType
                    };
                }
            }
        }

        /// <summary>
        /// Serialises the table in the LatestVersion100 layout. sensorInfoSummary must be set by
        /// parsing or generateSummary, and the result holds no SensorInfo records.
        /// </summary>
        public byte[] GetV3xImage() {
            int version100 = LatestVersion100;
            List<byte> blob = new List<byte>();
            // Text fields are written at fixed widths with a space as fill byte, which matches the
            // Trim done on reading.
            blob.AddRange(MyBitConverter.GetBytes(this.SerialNumber, sizeOfSerialString, (byte)' '));
            blob.AddRange(MyBitConverter.GetBytes(this.Name, sizeOfName, (byte)' '));
            blob.AddRange(MyBitConverter.GetBytes(this.Owner, sizeOfOwner, (byte)' '));
            blob.AddRange(MyBitConverter.GetBytes(this.Configuration, sizeOfConfiguration, (byte)' '));
            string version = String.Format(CultureInfo.InvariantCulture, "v{0}.{1}", version100 / 100, version100 % 100);
            blob.AddRange(MyBitConverter.GetBytes(version, 8, (byte)' '));	// !--------- min version ---------->

            long eMUDate = ClarionDateTime.ToClarionDateField(this.Date);
            blob.AddRange(BitConverter.GetBytes((uint)eMUDate));
            blob.AddRange(BitConverter.GetBytes((ushort)this.v3xMUType));
            blob.AddRange(BitConverter.GetBytes((ushort)this.Interface));
            blob.AddRange(BitConverter.GetBytes((ushort)this.RevisionAdConverterPrint));
            blob.AddRange(BitConverter.GetBytes((ushort)this.TypeOfAxis));
            // TotalDays is truncated to whole days, so 1.5 days is stored as 1.
            blob.AddRange(BitConverter.GetBytes((int)MaxTimeBetweenCalibrations.TotalDays));

            blob.Add((byte)this.NrOfSensors);

            // Empty slots become three zero bytes, so the summary block stays 96 bytes long.
            for (int i = 0; i < this.sensorInfoSummary.Length; i++) {
                SensorInfoSummaryForHeadTable sensor = this.sensorInfoSummary[i];
                if (sensor != null) {
                    blob.Add(sensor.Position);
                    blob.AddRange(BitConverter.GetBytes(sensor.Id));
                } else {
                    blob.AddRange(new byte[3]);
                }
            }
            // Placeholder for the checksum at offset 185, written only after the whole image,
            // including the size field, is known.
            blob.Add(0);
            int posOfChecksum = blob.Count - 1;
            int posOfHeadTableSize = 0;
            blob.Add((byte)this.ParkPosition);

            if (version100 >= 124) { // calibration parameters
                blob.AddRange(BitConverter.GetBytes(this.calibrationFactorSpringForce / SiUnitsBase.NewtonPerGramForce));
                blob.AddRange(BitConverter.GetBytes(57.29577951308232 * this.calibrationfactorAngle));
                blob.AddRange(BitConverter.GetBytes(1e6 * this.calibrationfactorPosition));
                blob.AddRange(BitConverter.GetBytes((float)(1e6 * this.mountlen)));
                blob.AddRange(BitConverter.GetBytes((float)(57.29577951308232 * this.refAngle)));
                if (version100 >= 125) {
                    blob.AddRange(BitConverter.GetBytes((Int16)Math.Round(PidFactor * this.pendle_pGain)));
                    blob.AddRange(BitConverter.GetBytes((Int16)Math.Round(PidFactor * this.pendle_iGain)));
                    blob.AddRange(BitConverter.GetBytes((Int16)Math.Round(PidFactor * this.pendle_dGain)));
                    blob.AddRange(BitConverter.GetBytes((Int16)Math.Round(PidFactor * this.spring_pGain)));
                    blob.AddRange(BitConverter.GetBytes((Int16)Math.Round(PidFactor * this.spring_iGain)));
                    blob.AddRange(BitConverter.GetBytes((Int16)Math.Round(PidFactor * this.spring_dGain)));

                    blob.AddRange(BitConverter.GetBytes(this.adjustmentLimitPositionEncoderLow));
                    blob.AddRange(BitConverter.GetBytes(this.adjustmentLimitPositionEncoderHigh));

                    // The size field at 235 is written as 0 and patched once the total length is
                    // known.
                    if (version100 >= 126) {
                        posOfHeadTableSize = blob.Count;
                        blob.AddRange(BitConverter.GetBytes((Int16)0));
                        blob.AddRange(BitConverter.GetBytes((Single)this.maxSpringForce));
                    }

                }
            }
            byte[] res = blob.ToArray();
            // Pre-1.26 layouts must match the fixed size table; for 127 the else branch stores the
            // length, 241, in the two bytes at 235.
            if (version100 < 126) {
                int headTableSize = GetHeadTableSize(version100);
                Trace.Assert(headTableSize == res.Length);
            } else {
                byte[] blobLength = BitConverter.GetBytes((Int16)res.Length);
                res[posOfHeadTableSize] = blobLength[0];
                res[posOfHeadTableSize + 1] = blobLength[1];
            }
            // The checksum is computed over the full image while its own byte is still 0, then
            // stored in that byte.
            res[posOfChecksum] = V3xChecksumCalculations.CalculateChecksum(res, res.Length);

            return res;
        }

        /// <summary>
        /// Reads the file with MaxSizeDumpFile passed as the limit, then parses the head table and
        /// sensors; returns null if no bytes come back or parsing fails.
        /// </summary>
        public static V3xHeadTable LoadFromDumpFile(string file) {
            byte[] bytes = Utils.ReadAllBytes(file, MaxSizeDumpFile);
            if (bytes != null) {
                V3xHeadTable res = BytesToHeadTableAndSensorInfo(bytes);
                return res;
            }
            return null;
        }

        /// <summary>
        /// Parses the head table at offset 0, then the sensor records, and sets NrOfSensors to the
        /// number actually loaded.
        /// </summary>
        private static V3xHeadTable BytesToHeadTableAndSensorInfo(byte[] bytes) {
            int read;
            V3xHeadTable res = BytesToHeadTable(bytes, 0, out read);
            if (res != null) {
                res.sensorsInfo = new List<SensorInfo>();
                if (bytes.Length == MaxSizeDumpFile) {
                    // new files with SensorInfo boxes at given positions
                    res.sensorsInfo = new List<SensorInfo>();
                    // Only the first NrOfSensors summaries are used, and a slot position above 32
                    // is skipped; position 2 reads its record at 16384 + 2 * 512 = 17408.
                    for (int i = 0; i < res.NrOfSensors; i++) {
                        SensorInfoSummaryForHeadTable sensorSummary = res.sensorInfoSummary[i];
                        if (sensorSummary.Position <= 32) {
                            SensorInfo si = new SensorInfo();
                            si.BytesToSensorInfo(bytes, HEAD_SEN_OFFS + sensorSummary.Position * HEAD_SEN_STEP, res.Version100);
                            res.sensorsInfo.Add(si);
                        }
                    }
                } else {
                    // old files are read continuously, as they contain only defined sensors...
                    int i = read;
                    while (i < bytes.Length) {
                        SensorInfo si = new SensorInfo();
                        // BytesToSensorInfo returns how many bytes the record used, which moves i
                        // to the next record until the data ends.
                        i += si.BytesToSensorInfo(bytes, i, res.Version100);
                        res.sensorsInfo.Add(si);
                    }
                }
                res.NrOfSensors = res.sensorsInfo.Count;
                return res;
            }
            return null;
        }

        /// <summary>
        /// Writes the public members as XML with a description naming the table; sensorInfoSummary
        /// and the raw TimeSpan are left out by their XmlIgnore.
        /// </summary>
        public void XmlWrite(string fileName) {
            Utils.XmlWrite(fileName, this, null, "Configuration Data for WELRORA V3xHeadTable '" + this.Name + "'");
        }

        /// <summary>
        /// Requires sensorsInfo to be non-null; the head table is always written in the latest
        /// layout, whatever Version100 holds.
        /// </summary>
        public void DumpToFile(string fileName) {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(GetV3xImage());
            // Sensors are written after the image in the latest layout, the same layout as the
            // image itself. Shorter files written this way are reread by
            // the continuous path.
            foreach (SensorInfo sensorInfo in this.sensorsInfo) {
                bytes.AddRange(sensorInfo.GetBytes(LatestVersion100));
            }
            File.WriteAllBytes(fileName, bytes.ToArray());
        }

        /// <summary>
        /// Lists the summaries for the first NrOfSensors slots, then every non-null sensor record
        /// with its optocoupler position.
        /// </summary>
        override public string ToString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Utils.AnyClassToString(this));
            for (int i = 0; i < this.NrOfSensors; i++) {
                sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "sensorInfoSummary[{0}]", i));
                sb.Append(this.sensorInfoSummary[i]);
            }
            if(this.sensorsInfo != null) {
                for (int i = 0; i < this.sensorsInfo.Count; i++) {
                    SensorInfo sensorInfo = this.sensorsInfo[i];
                    if(sensorInfo != null) {
                        sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "sensorInfo[{0}, Position = {1}]", i, sensorInfo.OptocouplerValue));
                        sb.AppendLine(sensorInfo.ToString());
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Image sizes for layouts without a size field. 187 bytes reach ParkPosition, 219 add the
        /// 1.24 calibration block, and 235 add the 1.25 PID and limit block. 121 to 123 and any
        /// unknown version use 187.
        /// </summary>
        private static int GetHeadTableSize(int version100) {
            switch (version100) {
                case 120:
                    return 186;
                case 121:
                case 122:
                case 123:
                    return 187; // === 124 without calibration parameters
                case 124:
                    return 219;
                case 125:
                    return 235;
                default:
                    return 187;
            }

        }
    }
}
