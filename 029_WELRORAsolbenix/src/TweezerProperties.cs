/*
 * Describes one tool's identity, calibration, limits, PID gains and usage counters in engineering
 * units, and converts them to and from the fixed-layout TweezerProperties_1 structure that is
 * exchanged as a raw byte image. Outbound, GetTweezerProperties_1 and ToBytes turn forces into AD
 * counts via NewtonPerAdCount and light via LightPercentagePerAdCount, scale gains by Pidfactor
 * into shorts, and store a CRC-16 in Checksum. Inbound, FromBytes deserializes, recomputes the CRC
 * with Checksum zeroed, rejects a bad Size or a mismatch with InvalidDataStructureException, and
 * builds an instance through the structure constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using WELRORA.CommunicationsManaged;
using WELRORA.UtilsManaged;
using WELRORA.Lib;

namespace WELRORA.solbenix
{
    public class TweezerProperties : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Gains are stored as integers scaled by this factor, keeping three decimal places: 1.234
        /// is stored as 1234 and read back as 1.234. Only gains whose scaled value fits a short
        /// (-32768 to 32767) survive the round trip.
        /// </summary>
        [XmlIgnore]
        public const double Pidfactor = 1000;  // PID gain values need to be multiplied with this factor

        // Max values in AD counts. These should be derived from the DAC and ADC resolutions and interal voltage
        // references, but for now they are simply documented here.
        [XmlIgnore]
        public const int maxForceOffsetValueInAdCounts = 255;
        [XmlIgnore]
        public const int maxForceValueInAdCounts = 1023;
        [XmlIgnore]
        public const int maxLightValueInAdCounts = 1023;
        /// <summary>
        /// Percent of full light per AD count, 100 / 1023, so 1023 counts correspond to 100
        /// percent.
        /// </summary>
        [XmlIgnore]
        public const double LightPercentagePerAdCount = 100.0 / maxLightValueInAdCounts;

        public string SerialNr
        { get; set; }

        public string Name
        { get; set; }

        public ToolType ToolType
        { get; set; }

        public DateTime ProductionDate
        { get; set; }

        public int GearboxReductionFactor
        { get; set; }

        /// <summary>
        /// Conversion factor between MaxForce in newtons and the force count stored in the byte
        /// image.
        /// </summary>
        public double NewtonPerAdCount
        { get; set; }

        public DateTime CalibrationDate
        { get; set; }        
        
        public double MaxForce
        { get; set; }

        public double MaxLight
        { get; set; }

        public int VelocityThresholdForRamping
        { get; set; }

        private int _forceOffset;
        /// <summary>
        /// in AD counts
        /// </summary>
        public int ForceOffset
        {
            get { return _forceOffset; }
            set
            {
                // Notifies only on an actual change; MaxNutDisplacementInPulses below follows the
                // same rule.
                if (_forceOffset != value)
                {
                    _forceOffset = value;
                    this.OnPropertyChanged("ForceOffset");
                }
            }
        }

        private int _maxNutDisplacementInPulses;
        public int MaxNutDisplacementInPulses
        {
            get { return _maxNutDisplacementInPulses; }
            set
            {
                if (_maxNutDisplacementInPulses != value)
                {
                    _maxNutDisplacementInPulses = value;
                    this.OnPropertyChanged("MaxNutDisplacementInPulses");
                }
            }
        }

        public double ForcePGain
        { get; set; }
        public double ForceIGain
        { get; set; }
        public double ForceDGain
        { get; set; }

        public string OrderCodeCurrentTip
        { get; set; }

        /// <summary>
        /// Stored in the byte image as a float, so a round trip keeps only single precision.
        /// </summary>
        public double MaxOpenDistanceCurrentTip
        { get; set; } // in meters

        public int OpenCloseCounts
        { get; set; }

        public int OpenCloseTimeoutCounts
        { get; set; }

        public int OffsetErrorCounts
        { get; set; }
        #endregion Properties

        /// <summary>
        /// Fills the structure with Checksum at zero, serializes it and computes the CRC-16 over
        /// the first Size bytes. The checksum is written only afterwards, so it covers an image
        /// whose Checksum field is zero, which is the same state FromBytes recreates before
        /// checking.
        /// </summary>
        public TweezerProperties_1 GetTweezerProperties_1()
        {
            TweezerProperties_1 t = new TweezerProperties_1();


            // Size holds the marshalled length of the structure; FromBytes uses it as the CRC
            // length and to reject images whose size field is too large.
            t.Size = (ushort)Marshal.SizeOf(typeof(TweezerProperties_1));

            t.Checksum = 0;
            t.Version = 2;
            t.Reserved = 0;

            t.SerialNr = this.SerialNr;
            t.Name = this.Name;
            t.ToolType = (ushort)this.ToolType;
            t.ClarionProductionTime = ClarionDateTime.ToClarionDateField(this.ProductionDate);
            t.GearboxReductionFactor = (ushort)this.GearboxReductionFactor;
            // Newtons to counts, rounded: with NewtonPerAdCount 0.5, a MaxForce of 100 becomes 100
            // / 0.5 = 200 counts.
            t.MaxForce = (ushort)Math.Round(this.MaxForce / this.NewtonPerAdCount);
            // Percent to counts: a MaxLight of 100 becomes 100 / (100 / 1023) = 1023 counts.
            t.MaxLight = (ushort)Math.Round(this.MaxLight / TweezerProperties.LightPercentagePerAdCount);
            t.VelocityThresholdForRamping = (ushort)this.VelocityThresholdForRamping;
            t.ForceOffset = (ushort)this.ForceOffset;
            t.MaxNutDisplacementInPulses = (uint)this.MaxNutDisplacementInPulses;
            // A gain of 1.25 becomes 1250.
            t.ForcePGain1000 = (short)Math.Round(TweezerProperties.Pidfactor * this.ForcePGain);
            t.ForceIGain1000 = (short)Math.Round(TweezerProperties.Pidfactor * this.ForceIGain);
            t.ForceDGain1000 = (short)Math.Round(TweezerProperties.Pidfactor * this.ForceDGain);
            t.OrderCodeCurrentTip = this.OrderCodeCurrentTip;
            t.MaxOpenDistanceCurrentTip = (float)this.MaxOpenDistanceCurrentTip;
            // Copied unscaled so the reverse conversion can use the same factor.
            t.NewtonPerAdCount = this.NewtonPerAdCount;
            t.ClarionCalibrationTime = ClarionDateTime.ToClarionDateField(this.CalibrationDate);
            t.OpenCloseCounts = (ushort)this.OpenCloseCounts;
            t.OpenCloseTimeoutCounts = (ushort)this.OpenCloseTimeoutCounts;
            t.OffsetErrorCounts = (ushort)this.OffsetErrorCounts;

            byte[] bytes = Utils.RawSerialize(t);

            t.Checksum = CRCUtils.GetCRC_16(bytes, t.Size);

            return t;
        }

        #region Constructors
        /// <summary>
        /// Defaults for a tool without stored data. MaxForce is the full 1023-count force range
        /// times NewtonPerAdCount, and ProductionDate is the construction time. CalibrationDate and
        /// ForceOffset keep their type defaults.
        /// </summary>
        public TweezerProperties()
        {
            this.SerialNr = "00000000";//serial number xx.xxx
            this.Name = "unnamed";//e.g. 104
            this.GearboxReductionFactor = 25;
            this.NewtonPerAdCount = 0.11494252873563218;
            this.MaxForce = this.NewtonPerAdCount * TweezerProperties.maxForceValueInAdCounts;
            this.MaxLight = 48.87585532746823;
            this.VelocityThresholdForRamping = 1482; // velocity set to 31250 results in a a velocity of 19.7 counts per pulse = 1482 counts per second based on (1/9.375E-3) pulses per second
            this.MaxNutDisplacementInPulses = 57000;

            this.ForcePGain = 1.0;
            this.ForceIGain = 1.0;
            this.ForceDGain = 1.0;

            this.OrderCodeCurrentTip = "TOT000";
            this.MaxOpenDistanceCurrentTip = 1.6e-3;
            this.ToolType = ToolType.Tweezer;
            this.ProductionDate = DateTime.Now;
            this.OpenCloseCounts = 0;
            this.OpenCloseTimeoutCounts = 0;
            this.OffsetErrorCounts = 0;
        }

        /// <summary>
        /// Reverses GetTweezerProperties_1. Counts are multiplied back by the conversion factors,
        /// and scaled gains are divided by Pidfactor, so 1250 becomes 1.25. MaxForce uses the
        /// structure's own NewtonPerAdCount, so it does not depend on the order of assignments.
        /// </summary>
        public TweezerProperties(TweezerProperties_1 props)
        {
            this.SerialNr = props.SerialNr;
            this.Name = props.Name;
            this.ToolType = (ToolType)props.ToolType;
            this.ProductionDate = ClarionDateTime.FromClarionDateField(props.ClarionProductionTime);
            this.GearboxReductionFactor = (int)props.GearboxReductionFactor;
            this.MaxForce = props.NewtonPerAdCount * props.MaxForce;
            this.MaxLight = LightPercentagePerAdCount * props.MaxLight;
            this.VelocityThresholdForRamping = props.VelocityThresholdForRamping;
            this.ForceOffset = (int)props.ForceOffset;
            this.MaxNutDisplacementInPulses = (int)props.MaxNutDisplacementInPulses;
            // The short is divided by a double constant, so the fractional part is kept.
            this.ForcePGain = props.ForcePGain1000 / TweezerProperties.Pidfactor;
            this.ForceIGain = props.ForceIGain1000 / TweezerProperties.Pidfactor;
            this.ForceDGain = props.ForceDGain1000 / TweezerProperties.Pidfactor;
            this.OrderCodeCurrentTip = props.OrderCodeCurrentTip;
            this.MaxOpenDistanceCurrentTip = props.MaxOpenDistanceCurrentTip;
            this.NewtonPerAdCount = props.NewtonPerAdCount;
            this.CalibrationDate = ClarionDateTime.FromClarionDateField(props.ClarionCalibrationTime);
            this.OpenCloseCounts = (int)props.OpenCloseCounts;
            this.OpenCloseTimeoutCounts = (int)props.OpenCloseTimeoutCounts;
            this.OffsetErrorCounts = (int)props.OffsetErrorCounts;
        }
        #endregion Constructors

        /// <summary>
        /// Raw deserialization, a size check and a CRC check all run before any property object is
        /// built, so a corrupt image raises InvalidDataStructureException rather than yielding an
        /// instance.
        /// </summary>
        public static TweezerProperties FromBytes(byte[] bytes)
        {
            TweezerProperties_1 tp = (TweezerProperties_1)Utils.RawDeserialize(bytes, typeof(TweezerProperties_1));
            ushort crcOriginal = tp.Checksum;
            // The stored CRC was computed over an image with Checksum zero, so the field is
            // cleared and the structure reserialized before the CRC is recomputed.
            tp.Checksum = 0;
            byte[] bytes2 = Utils.RawSerialize(tp);

            // A size field larger than the structure cannot describe a valid image; the message
            // names unwritten EEPROM as the usual case.
            if (tp.Size > bytes2.Length)
            {
                throw new InvalidDataStructureException("size field not valid. Not a valid image (happens when applied to eeprom that has not been written)");
            }
            
            ushort crcNew = CRCUtils.GetCRC_16(bytes2, tp.Size);
            if (crcOriginal != crcNew)
            {
                throw new InvalidDataStructureException(
                    String.Format("Checksum mismatch ({0:X4} (read) != {1:X4} (calculated))", crcOriginal, crcNew));
            }
            return new TweezerProperties(tp);
        }

        /// <summary>
        /// Unlike GetTweezerProperties_1 alone, this returns the serialized image with its computed
        /// checksum, in the form FromBytes accepts.
        /// </summary>
        public byte[] ToBytes()  // this method can be used for IScan serialization, while XML serilization is used when storing in a file
        {
            TweezerProperties_1 tp = this.GetTweezerProperties_1();
            return Utils.RawSerialize(tp);
        }

        #region Other methods
        public override string ToString()
        {
            return string.Format("MaxNutDisplacementInPulses = {0}", MaxNutDisplacementInPulses);
        }
        #endregion Other methods

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
