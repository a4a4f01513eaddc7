/*
 * Drives an AD converter controller board over a command bus. Each operation is a one-byte
 * CommandsAdc code plus a big-endian payload, sent through the base class while holding one
 * process-wide lock. InitializeADCForMeasurement calibrates the selected chip and channel, then
 * sets up the filter, gain, offset check, tool protection limit and RAM triggers.
 * StartStoringSamples logs samples to board RAM, and GetForceData reads that RAM back in 8-byte
 * blocks, turning each word into a force or an event marker through a calibration polynomial.
 * Polling copies board answers into change-notifying properties, and force limits become AD counts
 * through a binary search over the same polynomial.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using WELRORA.CondorCommunicationShared;
using WELRORA.CondorCommunication;
using WELRORA.Lib;
using WELRORA.UtilsManaged;
using System.ComponentModel;

namespace WELRORA.CondorDevices
{
    /// <summary>
    /// Keeps the last values sent to the board in private fields so GetLastValuesUsed can report
    /// them. The board's own readings live in the XmlIgnore properties, which raise PropertyChanged
    /// only when a value actually changes.
    /// </summary>
    public sealed class CondorControllerBoardAdc
        : CondorControllerBoard, IAdc, INotifyPropertyChanged
    {
        /// <summary>
        /// Trace level for this class. Verbose and info levels add per-command logging in the
        /// polling and RAM read paths.
        /// </summary>
        private static TraceSwitch ts = new TraceSwitch("logControllerBoardADC", "");
        /// <summary>
        /// Static, so every instance in the process shares it and all commands to any such board
        /// are serialized. C# lock is re-entrant on the same thread, which lets
        /// InitializeADCForMeasurement hold it while the SendCommand wrappers take it again.
        /// </summary>
        private static readonly LockClass syncObject = new LockClass();

        /// <summary>
        /// Empty type used only as the lock object.
        /// </summary>
        internal class LockClass
        {
        }

        #region CommandsAdc enum
        /// <summary>
        /// One-byte command codes. The SendCommand wrappers pass each code together with its enum
        /// name string as a label.
        /// </summary>
        public enum CommandsAdc : byte
        {
            ADCT_GET = 0x05,
            ADCT_INIT = 0x06,
            ADCT_LMIT = 0x07,
            ADCT_RLOG = 0x08,
            ADCT_MEMM = 0x09,
            ADCT_STRT = 0x10,
            ADCT_STOP = 0x11,
            ADCT_CERR = 0x12,
            ADCT_STUP = 0x13,
            ADCT_FILO = 0x14,
            ADCT_ZERO = 0x15,
            ADCT_STAT = 0x20,
            ADCT_SAMP = 0x21,
            ADCT_GOFF = 0x30,
            ADCT_SOFF = 0x31,
            ADCT_GGIN = 0x32,
            ADCT_SGIN = 0x33,
            ADCT_SRAM = 0x40,
            ADCT_TRAM = 0x41,
            ADCT_RAML = 0x60,
            ADCT_RAMP = 0x61,
            ADCT_RAMS = 0x62,
            ADCT_DIFF = 0x63,
            ADCT_OVTR = 0x64,
            ADCT_AERR = 0x70,
            CTRL_TYPE = 0xE0,
            CTRL_VERS = 0xE1,
            CTRL_DATE = 0xE2,
            CTRL_ADDR = 0xE3,
        }

        #endregion

        #region EnAdError enum

        /// <summary>
        /// Bit flags read back with ADCT_AERR. The AdError setter splits them into
        /// ErrToolProtection and ErrDifferenceDetected.
        /// </summary>
        public enum EnAdError
        {
            ADCT_ERR_NONE = 0x00,    // { 0000 0000 }
            ADCT_ERR_PROT = 0x01,    // { 0000 0001 } --------> PROTECTION ERROR
            ADCT_ERR_DIFF = 0x02,    // { 0000 0010 } --------> DIFFERENCE ERROR
        }
        #endregion


        private const byte ADCT_CLK_CLKDIS = 0x10;
        private const byte ADCT_CLK_CLKDIV = 0x08;



        /// <summary>
        /// High byte shared by every marker code in TrigValue except BT_TRIG_OFF. Load8Bytes treats
        /// any stored word at or above 0xFF00 as a marker rather than a sample.
        /// </summary>
        private const ushort ADCT_TRG_MASK = 0xFF00;
        /// <summary>
        /// 16-bit marker codes stored in board RAM among the samples. Checkmark2TrigValue and
        /// TrigValue2Checkmark map them to and from the public Checkmark enum.
        /// </summary>
        private enum TrigValue
        {
            BT_TRIG_OFF = 0x0000,
            BT_TRIG_EXT_INC = 0xFF00,
            BT_TRIG_EXT_DEC = 0xFF01,
            BT_TRIG_MOV_T_S = 0xFF10,
            BT_TRIG_MOV_T_E = 0xFF11,
            BT_TRIG_MOV_S_S = 0xFF20,
            BT_TRIG_MOV_S_E = 0xFF21,
        }


        public const ushort ADCT_NULL = 0x7FFF; // trig off
        /// <summary>
        /// Equals ADCT_TRG_MASK (0xFF00), which lies above ADCT_LMAX. DisableToolProtection sends
        /// it directly and so bypasses the clamp in SetToolProtectionLimitInADCounts.
        /// </summary>
        public const ushort ADCT_LOFF = (ADCT_TRG_MASK); // tool protection off
        /// <summary>
        /// Upper bound for every value passed through SetToolProtectionLimitInADCounts and
        /// SetDifference. It is also the search ceiling in ForceToRawAdcValue and the threshold in
        /// SetToolProtectionLimitToNextHigherLevel.
        /// </summary>
        public const ushort ADCT_LMAX = 0x7F00; // max: trigger off, tool protection max, difference control off
        /// <summary>
        /// 0x0400 - 1 = 1023 counts. GetToolProtectionLimit reports this exact value as DEF.
        /// </summary>
        public const ushort ADCT_LMIN = 0x0400 - 1; // default limit

        //see AD Chip datasheet section 7.1, "calibration Check" topic
        private const Int32 ADCT_OFFS_020 = 0x1C7E80;
        /// <summary>
        /// Expected zero-scale offset register readings, one per clock setting.
        /// FrequencyValueToFrequencyAndOffset pairs them with the rates below, and
        /// CheckOffsetIsInRange accepts a reading within OffsetDif of the value for the current
        /// setting.
        /// </summary>
        private const Int32 ADCT_OFFS_025 = 0x39E8DE;
        private const Int32 ADCT_OFFS_100 = 0x39E8B0;
        private const Int32 ADCT_OFFS_200 = 0x39E300;
        private const Int32 ADCT_OFFS_050 = 0x1AFDD9;
        private const Int32 ADCT_OFFS_060 = 0x1F3D5B;
        private const Int32 ADCT_OFFS_250 = 0x37B5D0;
        private const Int32 ADCT_OFFS_500 = 0x358F00;

        /// <summary>
        /// Sample rates in Hz actually realized by each clock setting. The selected one becomes
        /// realizedSampleFrequency and scales sample times, overtravel periods and filter flush
        /// waits.
        /// </summary>
        private const double ADCT_FREQ_020 = 20.0321;
        private const double ADCT_FREQ_025 = 25.0401;
        private const double ADCT_FREQ_050 = 50.0;
        private const double ADCT_FREQ_060 = 60.0;
        private const double ADCT_FREQ_100 = 100.1603;
        private const double ADCT_FREQ_200 = 200.3205;
        private const double ADCT_FREQ_250 = 249.3506;
        private const double ADCT_FREQ_500 = 505.2632;

        public const Int32 ADCT_OFFS_DIF = 0x119000;
        /// <summary>
        /// A full-scale gain register reading outside [ADCT_GAIN_MIN, ADCT_GAIN_MAX] is reported as
        /// out of range after each self calibration.
        /// </summary>
        public const Int32 ADCT_GAIN_MIN = 0x1F0000;
        public const Int32 ADCT_GAIN_MAX = 0x745D00;
        /// <summary>
        /// Largest spread allowed between the accepted readings of repeated self calibrations in
        /// RecalibrateAndCheckGainIsInRange.
        /// </summary>
        private const Int32 ADCT_GAIN_RNG = 0x2800;

        /// <summary>
        /// Default multiplier and divider. Verify substitutes the same numbers, 11 and 5, when the
        /// settings fall outside 1..30.
        /// </summary>
        public const Byte ADCT_GAIN_FAC = 11;
        public const Byte ADCT_GAIN_DIV = 5;
        /// <summary>
        /// Allowed range for multiplier/divider in Verify. The defaults give 11 / 5 = 2.2, which is
        /// exactly the upper bound and still passes.
        /// </summary>
        private const Double ADCT_GAIN_CMI = 0.8;
        private const Double ADCT_GAIN_CMA = 2.2;

        /// <summary>
        /// Bit fields of the setup byte sent with ADCT_STUP. SetAD7705SetupRegister asserts that
        /// each enum value fits its mask and then ORs them together; ADCT_STUP_parameter_ToString
        /// splits a byte back apart with the same masks.
        /// </summary>
        private const byte ADCT_SET_MODE_MASK = 0xC0; //SpecialOperatingMode.[2 bits]           Normal operation
        private const byte ADCT_SET_GAIN_MASK = 0x38; //Gain=                                  2^x
        private const byte ADCT_SET_BUFFER_MASK = 0x06; //SpecialOperatingMode.[1 bits]         Buffered Input Mode
        private const byte ADCT_SET_FSYNC_MASK = 0x01; //SpecialOperatingMode.[1 bits]         FSYNC after setup

        private const int bytesPerLoadRequest = 8;

        /// <summary>
        /// Set by InitializeADCForMeasurement. While it is null, every force conversion in this
        /// class either returns 0 or is skipped.
        /// </summary>
        ExtendedCalibrationInfo calibrationInfo;


        /// <summary>
        /// Last values sent to the board. They are kept only so GetLastValuesUsed can report them.
        /// </summary>
        private int _filterSize;
        private int _compressionfactor;
        private int _gain;
        private int _offset;
        private byte _logmem;
        private UInt16 _difference;
        private UInt16 _overtravel;
        private EnChipSpecificClockFrequencyValue _frequencyValue;
        private int _chipnr;
        private int _channelIndex;
        private enSetupRegisterChipMode _modeValue;
        private enSetupRegisterGainValue _gainValue;
        private enSetupRegisterBufferSetting _bufferValue;
        private enSetupRegisterFSyncSetting _fsyncValue;
        /// <summary>
        /// Last tool protection limit sent with ADCT_LMIT. GetToolProtectionLimit interprets it as
        /// OFF, MAX, DEF or a plain count.
        /// </summary>
        private UInt16 limitInADCounts;




        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local first. If a handler unsubscribes on another thread
        /// between the null check and the call, the call still uses a non-null copy.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Raises the two notifications in the given order. Used where a second, computed property
        /// depends on the first.
        /// </summary>
        private void OnPropertiesChanged(string name1, string name2)
        {
            PropertyChangedEventHandler h = PropertyChanged;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(name1));
                h(this, new PropertyChangedEventArgs(name2));
            }
        }

        /// <summary>
        /// Flag to handle data reading from RAM
        /// </summary>
        bool deviceIsSamplingToRAM;
        /// <summary>
        /// Set after the first ADCT_INIT, so only the first chip selection on this instance uses
        /// the extra no-wait send.
        /// </summary>
        bool initialized = false;

        /// <summary>
        /// Calibration data extended with the chip's programmable gain. adcGain is CalibrationFGain
        /// divided by the gain factor of the setup register last written.
        /// </summary>
        private class ExtendedCalibrationInfo : CalibrationInfoBase
        {
            int gainFactorDeterminedByAdcWindow;
            double adcGain;

            public ExtendedCalibrationInfo(CalibrationInfoBase calibrationInfoBase)
                : base(calibrationInfoBase)
            {
                // The window gain factor is still zero at this point, so adcGain starts out as
                // CalibrationFGain until UpdateGainFactor is called.
                if (gainFactorDeterminedByAdcWindow != 0)
                {
                    adcGain = (double)CalibrationFGain / gainFactorDeterminedByAdcWindow;
                }
                else
                {
                    adcGain = CalibrationFGain;
                }
            }


            /// <summary>
            /// Called from SetAD7705SetupRegister after every setup write. A factor of 0 leaves
            /// adcGain unchanged. Example: GAIN_004 gives factor 4, so adcGain becomes
            /// CalibrationFGain / 4.
            /// </summary>
            public void UpdateGainFactor(int gainFactor)
            {
                gainFactorDeterminedByAdcWindow = gainFactor;
                if (gainFactorDeterminedByAdcWindow != 0)
                {
                    adcGain = (double)CalibrationFGain / gainFactorDeterminedByAdcWindow;
                }

            }


            /* calculate force:
                *    pf0 + 
                * gg * pf1 +
                * gg * gg * pf2 +
                * gg * gg * gg * pf3
              where:
                gg = raw_value * _fGain / gainFactorDeterminedByAdcWindow;
                */
            public double RawAdcValueToForce(int rawAdcValue)
            {
                // Scales the counts by adcGain, then evaluates a cubic. With adcGain 0.5 and 1000
                // counts, gg = 500, and the result is PolynomeFactor3 * 1.25e8 + PolynomeFactor2 *
                // 250000 + PolynomeFactor1 * 500 + PolynomeFactor0.
                double gg = rawAdcValue * adcGain;

                double result =
                    PolynomeFactor3 * (gg * gg * gg) +
                    PolynomeFactor2 * (gg * gg) +
                    PolynomeFactor1 * gg +
                    PolynomeFactor0;
                return result;
            }

            /// <summary>
            /// Used in trace output when ForceToRawAdcValue produces a negative result.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("adcGain: " + adcGain);
                sb.AppendLine("PolynomeFactor0: " + PolynomeFactor0 + " [N]");
                sb.AppendLine("PolynomeFactor1: " + PolynomeFactor1 + " [N/ADCounts]");
                sb.AppendLine("PolynomeFactor2: " + PolynomeFactor2 + " [N/ADCounts^2]");
                sb.AppendLine("PolynomeFactor3: " + PolynomeFactor3 + " [N/ADCounts^3]");
                return sb.ToString();
            }
        }


        public override int MinimumVersion100
        {
            get { return 127; }
        }




        #region helper methods

        /// <summary>
        /// Returns true for every byte.
        /// </summary>
        public static Boolean CommandMayBeLogged(byte b)
        {
            CommandsAdc cmd = (CommandsAdc)b;

            return true;
        }

        #endregion

        #region Xml serializable properties

        /// <summary>
        /// When true, UpdateState also reads the filter parameters, statistics and error byte.
        /// UpdateStatistics and GetAdcFilterParameters then skip their routine trace unless verbose
        /// tracing is on.
        /// </summary>
        [XmlIgnore]
        public bool ExpandedView { get; set; }


        private EnAdError _adError;
        [XmlIgnore]
        public EnAdError AdError
        {
            get { return _adError; }
            // Private: only GetADError assigns it. On a change it raises AdError, then recomputes
            // both flags, and each flag raises its own notification only if it flips.
            private set
            {
                if (_adError != value)
                {
                    _adError = value;
                    OnPropertyChanged("AdError");
                    // Example: an error byte of 3 sets both flags, while 2 sets only
                    // ErrDifferenceDetected.
                    ErrToolProtection = (_adError & EnAdError.ADCT_ERR_PROT) == EnAdError.ADCT_ERR_PROT;
                    ErrDifferenceDetected = (_adError & EnAdError.ADCT_ERR_DIFF) == EnAdError.ADCT_ERR_DIFF;
                }
            }
        }


        bool _errDifferenceDetected;
        [XmlIgnore]
        public bool ErrDifferenceDetected
        {
            get { return _errDifferenceDetected; }
            private set
            {
                if (_errDifferenceDetected != value)
                {
                    _errDifferenceDetected = value;
                    OnPropertyChanged("ErrDifferenceDetected");
                }
            }
        }


        bool _errToolProtection;
        [XmlIgnore]
        public bool ErrToolProtection
        {
            get { return _errToolProtection; }
            private set
            {
                if (_errToolProtection != value)
                {
                    _errToolProtection = value;
                    OnPropertyChanged("ErrToolProtection");
                }
            }
        }

        /// <summary>
        /// This property and the ones after it mirror fields of the last ADCT_MEMM, ADCT_STAT or
        /// ADCT_GET answer. Each setter raises PropertyChanged only when the value differs.
        /// </summary>
        UInt16 _sizeofSampleBufferInBytes;
        [XmlIgnore]
        public UInt16 SizeofSampleBufferInBytes
        {
            get { return _sizeofSampleBufferInBytes; }
            private set
            {
                if (_sizeofSampleBufferInBytes != value)
                {
                    _sizeofSampleBufferInBytes = value;
                    OnPropertyChanged("SizeofSampleBufferInBytes");
                }
            }
        }


        UInt16 _movingAverageFilterSizeInWords;
        [XmlIgnore]
        public UInt16 MovingAverageFilterSizeInWords
        {
            get { return _movingAverageFilterSizeInWords; }
            private set
            {
                if (_movingAverageFilterSizeInWords != value)
                {
                    _movingAverageFilterSizeInWords = value;
                    OnPropertyChanged("MovingAverageFilterSizeInWords");
                }
            }
        }

        UInt16 _sampleCompressionFactor;
        [XmlIgnore]
        public UInt16 SampleCompressionFactor
        {
            get { return _sampleCompressionFactor; }
            private set
            {
                if (_sampleCompressionFactor != value)
                {
                    _sampleCompressionFactor = value;
                    OnPropertyChanged("SampleCompressionFactor");
                }
            }
        }


        UInt16 _maxValueInADCounts;
        [XmlIgnore]
        public UInt16 MaxValueInADCounts
        {
            get { return _maxValueInADCounts; }
            private set
            {
                if (_maxValueInADCounts != value)
                {
                    _maxValueInADCounts = value;
                    OnPropertyChanged("MaxValueInADCounts");
                }
            }
        }


        UInt16 _maxAddress;
        [XmlIgnore]
        public UInt16 MaxAddress
        {
            get { return _maxAddress; }
            private set
            {
                if (_maxAddress != value)
                {
                    _maxAddress = value;
                    OnPropertyChanged("MaxAddress");
                }
            }
        }

        UInt16 _endAddress;
        [XmlIgnore]
        public UInt16 EndAddress
        {
            get { return _endAddress; }
            private set
            {
                if (_endAddress != value)
                {
                    _endAddress = value;
                    OnPropertyChanged("EndAddress");
                }
            }
        }

        byte _adc_sts;
        [XmlIgnore]
        public byte Adc_sts
        {
            get
            {
                return _adc_sts;
            }
            private set
            {
                if (_adc_sts != value)
                {
                    _adc_sts = value;
                    OnPropertyChanged("Adc_sts");
                }
            }
        }


        byte _adc_sam;
        [XmlIgnore]
        public byte Adc_sam
        {
            get
            {
                return _adc_sam;
            }
            private set
            {
                if (_adc_sam != value)
                {
                    _adc_sam = value;
                    OnPropertyChanged("Adc_sam");
                }
            }
        }

        UInt16 _absValueMovingAverageFiltered;
        [XmlIgnore]
        public UInt16 AbsValueMovingAverageFiltered
        {
            get
            {
                return _absValueMovingAverageFiltered;
            }
            private set
            {
                if (_absValueMovingAverageFiltered != value)
                {
                    _absValueMovingAverageFiltered = value;
                    // ForceAbsMovingAverageFiltered is computed from this value, so its
                    // notification is raised here as well.
                    OnPropertiesChanged("AbsValueMovingAverageFiltered", "ForceAbsMovingAverageFiltered");
                }
            }
        }


        UInt16 _rawValue;
        [XmlIgnore]
        public UInt16 RawValue
        {
            get
            {
                return _rawValue;
            }
            private set
            {
                if (_rawValue != value)
                {
                    _rawValue = value;
                    OnPropertyChanged("RawValue");
                }
            }
        }

        UInt16 _rawValueMovingAverageFiltered;
        [XmlIgnore]
        public UInt16 RawValueMovingAverageFiltered
        {
            get
            {
                return _rawValueMovingAverageFiltered;
            }
            private set
            {
                if (_rawValueMovingAverageFiltered != value)
                {
                    _rawValueMovingAverageFiltered = value;
                    OnPropertyChanged("RawValueMovingAverageFiltered");
                }
            }
        }


        UInt16 _absValue;
        [XmlIgnore]
        public UInt16 AbsValue
        {
            get
            {
                return _absValue;
            }
            private set
            {
                if (_absValue != value)
                {
                    _absValue = value;
                    OnPropertyChanged("AbsValue");
                }
            }
        }


        /// <summary>
        /// Computed on every read from AbsValueMovingAverageFiltered through the calibration
        /// polynomial. Returns 0 before any calibration info exists.
        /// </summary>
        [XmlIgnore]
        public double ForceAbsMovingAverageFiltered
        {
            get
            {
                if (calibrationInfo != null)
                {
                    return calibrationInfo.RawAdcValueToForce(AbsValueMovingAverageFiltered);
                }
                return 0;
            }
        }


        bool _sampling;
        [XmlIgnore]
        public bool Sampling
        {
            get { return _sampling; }
            // Has a public setter, but IsStillSampling is what updates it from the board's
            // ADCT_SAMP answer.
            set
            {
                if (_sampling != value)
                {
                    _sampling = value;
                    OnPropertyChanged("Sampling");
                }
            }
        }



        bool _gainInRange;
        [XmlIgnore]
        public bool GainInRange
        {
            get { return _gainInRange; }
            set
            {
                if (_gainInRange != value)
                {
                    _gainInRange = value;
                    OnPropertyChanged("GainInRange");
                }
            }
        }

        bool _offsetInRange;
        [XmlIgnore]
        public bool OffsetInRange
        {
            get { return _offsetInRange; }
            // Set by InitializeADCForMeasurement from the result of CheckOffsetIsInRange.
            set
            {
                if (_offsetInRange != value)
                {
                    _offsetInRange = value;
                    OnPropertyChanged("OffsetInRange");
                }
            }
        }



        /// <summary>
        /// Every read sends ADCT_SAMP to the board and updates Sampling as a side effect.
        /// </summary>
        [XmlIgnore]
        public bool ToolProtectionActive
        {
            // returns true if device is still sampling, if device has sample until buffer is full, and has non-buffered-io, device may have automatically stopped
            get { return IsStillSampling(); }
        }


        #endregion

        /// <summary>
        /// Uses the standard bus address and node address for this board, with no channel and no
        /// type string.
        /// </summary>
        public CondorControllerBoardAdc()
            : this(BusAddress.CONTROLLER_BOARD_ADC, 0x50)
        {
        }

        public CondorControllerBoardAdc(BusAddress a, byte nodeAddress)
            : this(null, a, nodeAddress, null)
        {
        }

        /// <summary>
        /// These defaults are the 60 Hz pair. SetSampleFrequencySelectChipAndChannel replaces both
        /// through FrequencyValueToFrequencyAndOffset.
        /// </summary>
        private double realizedSampleFrequency = ADCT_FREQ_060;
        private int chipSpecificSampleFrequencyDependentOffsetValue = ADCT_OFFS_060;

        public CondorControllerBoardAdc(ICommunicateLikeCondorExtended channel, BusAddress busAddress, byte nodeAddress, String type)
            : base(channel, busAddress, nodeAddress, type)
        {
        }



        #region public/private methods

        /// <summary>
        /// Reports the values last sent through the setters in this class, not values read back
        /// from the board.
        /// </summary>
        public void GetLastValuesUsed(
            out int filterSize, out int compressionfactor, out int gain, out int offset,
            out UInt16 limitInAdCounts, out String limitInNewton, out byte logmem,
            out UInt16 difference, out UInt16 overtravel,
            out EnChipSpecificClockFrequencyValue frequencyValue, out int chipnr, out int channelIndex,
            out enSetupRegisterChipMode modeValue, out enSetupRegisterGainValue gainValue,
            out enSetupRegisterBufferSetting bufferValue, out enSetupRegisterFSyncSetting fsyncValue
        )
        {
            filterSize = _filterSize;
            compressionfactor = _compressionfactor;
            gain = _gain;
            // Overwrites _offset with the expected offset for the current clock setting. The
            // reported offset is therefore that constant, not the last SetOffset argument.
            _offset = chipSpecificSampleFrequencyDependentOffsetValue;
            offset = _offset;
            limitInAdCounts = limitInADCounts;
            logmem = _logmem;
            difference = _difference;
            overtravel = _overtravel;
            frequencyValue = _frequencyValue;
            chipnr = _chipnr;
            channelIndex = _channelIndex;
            modeValue = _modeValue;
            gainValue = _gainValue;
            bufferValue = _bufferValue;
            fsyncValue = _fsyncValue;
            Double dummy;
            // May send ADCT_GET to the board when the limit is a plain count that has to be
            // converted to newtons.
            limitInNewton = GetToolProtectionLimit(out dummy);
        }

        /// <summary>
        /// Brings the board to a passive state. It stops sampling and RAM logging, raises the limit
        /// to max, clears errors and turns off RAM triggers. It then disables difference detection,
        /// which stops sampling and clears errors a second time.
        /// </summary>
        public override void Initialize()
        {
            if (!Ok)
            {
                return;
            }

            Utils.DisplayHeader(GetType().Name + ".Initialize");

            // The performance counter is created only when the category is already registered on
            // the machine.
            if (PerformanceCounterCategory.Exists("WELRORA"))
            {
                CommunicationProblemCounter = new PerformanceCounter("WELRORA", "# communication problems AD controller board", "", false);
            }

            // disable adc sampling and disable tool protection
            StopSampling();

            // disable sample storing to RAM
            StopStoringSamples();

            // set tool protection limit to max
            SetToolProtectionLimitMax();

            // clear any error state
            ClearToolProtectionError();

            // disable RAM sample start/stop triggering
            RamTrigOff();

            // disable overload difference detection
            DisableDifferenceDetection();
        }


        /// <summary>
        /// The peak comes from ADCT_STAT and the end value from ADCT_GET, both in counts, and each
        /// is converted to newtons. All four outputs are zero when the board is not Ok or no
        /// calibration info is set.
        /// </summary>
        public void GetMeasurementValues(out int peakValue, out int endValue, out double peakForce, out double endForce)
        {
            if (Ok && calibrationInfo != null)
            {
                UpdateStatistics();       // get the maxValueInADCounts
                peakValue = MaxValueInADCounts;

                ReadAdcValues();          // get the endValueInADCounts
                endValue = AbsValueMovingAverageFiltered;

                peakForce = calibrationInfo.RawAdcValueToForce(peakValue);
                endForce = calibrationInfo.RawAdcValueToForce(endValue);

                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                                       "peakValue = {0,6} [ADCounts] = {1:F2} [N]", peakValue, peakForce));
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                                       "endValue  = {0,6} [ADCounts] = {1:F2} [N]", endValue, endForce));
            }
            else
            {
                endValue = 0;
                peakValue = 0;
                endForce = 0.0;
                peakForce = 0.0;
            }
        }


        /// <summary>
        /// call this after tool protection is exceeded
        /// </summary>
        public void GetForceData(
            out List<ForceResults> measurementData,
            out List<MeasurementEvent> measurementEvents)
        {
            #region precondition
            // Returns null lists when not Ok. Past this point both lists exist, though they may
            // stay empty.
            if (!Ok)
            {
                measurementData = null;
                measurementEvents = null;
                return;
            }
            #endregion

            Trace.WriteLine(String.Format("GetForceData(Adc_sam = {0})", Adc_sam));

            measurementData = new List<ForceResults>();
            measurementEvents = new List<MeasurementEvent>();

            // collect values of the filter
            GetAdcFilterParameters();

            // collect device statistics state
            UpdateStatistics();

            // An end address of 0 means nothing was logged. The method returns with empty lists
            // and leaves RAM logging as it was.
            if (EndAddress == 0)
            {
                OnNewErrorMsg(String.Format("Nothing stored? EndAddress = {0}", EndAddress));
                return;
            }

            // Adc_sam from ADCT_STAT selects the read order: 1 reads linearly from address 0, 0
            // reads nothing, and any other value reads a ring buffer oldest first.
            switch (Adc_sam)
            {
                case 1: // ADCT_SAM_LINEAR - Linear 
                    {
                        Int32 index = 0;
                        // Steps by 8 bytes, the size of one RAMLoad block, which holds four 16-bit
                        // words.
                        for (Int32 i = 0; i < EndAddress; i += 8)
                        {
                            Load8Bytes(i, ref index, ref measurementData, ref measurementEvents, SampleCompressionFactor);
                        }
                    }
                    break;
                case 0:
                    break;
                default:  // ring buffer: one sample value might be lost
                    {
                        Int32 index = 0;
                        // Reads the oldest part first: from EndAddress to the buffer end, then
                        // wraps to 0. Example: a 32768-byte buffer with EndAddress 1000 reads
                        // 1000, 1008 … 32760, then 0 … 992.
                        for (Int32 i = EndAddress; i < SizeofSampleBufferInBytes; i += 8)
                        {
                            Load8Bytes(i, ref index, ref measurementData, ref measurementEvents, SampleCompressionFactor);
                        }
                        for (Int32 i = 0; i < EndAddress; i += 8)
                        {
                            Load8Bytes(i, ref index, ref measurementData, ref measurementEvents, SampleCompressionFactor);
                        }
                    }
                    break;
            }

            //stop recording samples
            StopStoringSamples();
        }


        /// <summary>
        /// Periodic poll. It reads the ADC values and the sampling state, plus the filter
        /// parameters, statistics and error byte in expanded view.
        /// </summary>
        public void UpdateState()
        {
            if (Ok)
            {
                // skip while the device is sampling to RAM
                if (deviceIsSamplingToRAM)
                {
                    // Sends no commands at all while RAM logging is active, so polling adds no bus
                    // traffic during a logged measurement.
                    return;
                }

                if (ts.TraceVerbose)
                {
                    Utils.DisplayHeader(String.Format("{0}.UpdateState", GetType().Name));
                }
                ReadAdcValues();
                IsStillSampling();

                if (ExpandedView)
                {
                    GetAdcFilterParameters();
                    UpdateStatistics();
                    GetADError();
                }
            }
        }


        /// <summary>
        /// Goes through SetToolProtectionLimitInADCounts, so limitInADCounts becomes 0 and
        /// GetToolProtectionLimit later converts it as an ordinary count.
        /// </summary>
        [Obsolete]
        public void ForceToolProtectionError()
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine("ForceToolProtectionError");
            SetToolProtectionLimitInADCounts(0);
        }


        /// <summary>
        /// Sends ADCT_CERR, the same step Initialize and the measurement setup use to clear the
        /// error bits read through ADCT_AERR.
        /// </summary>
        public void ClearToolProtectionError()
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine("ClearToolProtectionError");
            SendCommand(CommandsAdc.ADCT_CERR);
        }


        /// <summary>
        /// Set tool protection to max
        /// </summary>
        public void SetToolProtectionLimitMax()
        {
            if (!Ok)
            {
                return;
            }

            // ADCT_LMAX passes the clamp unchanged, and GetToolProtectionLimit reports it as MAX.
            Trace.WriteLine("SetToolProtectionLimitMax()");
            SetToolProtectionLimitInADCounts(ADCT_LMAX);
        }


        public void SetToolProtectionLimit(double forceLimit)
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetToolProtectionLimit({0} [N])", forceLimit));

            // Clears any pending error before the new limit is sent.
            ClearToolProtectionError();
            // ForceToRawAdcValue returns a value from 0 to ADCT_LMAX, so this UInt16 cast keeps
            // the value. Without calibration info it returns 0, and 0 is then sent.
            UInt16 lim = (UInt16)ForceToRawAdcValue(forceLimit);

            SetToolProtectionLimitInADCounts(lim);
        }

        public void SetToolProtectionLimitRating(double sensitivity)
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                                "SetToolProtectionLimitRating({0:F3})",
                                sensitivity));

            // The helper maps a sensitivity rating straight to a count, without using the
            // calibration polynomial.
            int surfaceHitValue = TouchdownSensitivityToADCountHelperClass.
                GetCorrespondingSurfaceHitValue(sensitivity);

            Trace.WriteLine("surfaceHitValue = " + surfaceHitValue + " [ADCounts]");

            SetToolProtectionLimitInADCounts(surfaceHitValue);
        }

        /// <summary>
        /// Three sentinel counts map to OFF, MAX and DEF. Any other count is converted to newtons,
        /// but only if an ADCT_GET round trip succeeds and calibration info exists. Otherwise the
        /// text is a question mark and limitInNewton is 0.
        /// </summary>
        public String GetToolProtectionLimit(out double limitInNewton)
        {
            if (limitInADCounts == ADCT_LOFF)
            {
                limitInNewton = Double.MaxValue;
                return "OFF";
            }

            else if (limitInADCounts == ADCT_LMAX)
            {
                limitInNewton = Double.MaxValue;
                return "MAX";
            }

            else if (limitInADCounts == ADCT_LMIN)
            {
                limitInNewton = 0;
                return "DEF";
            }
            else
            {
                // ReadAdcValues serves here as a check that the board answers; the values it reads
                // are not used.
                if (ReadAdcValues() && calibrationInfo != null)
                {
                    limitInNewton = calibrationInfo.RawAdcValueToForce(limitInADCounts);
                    return limitInNewton.ToString("F2", CultureInfo.InvariantCulture);
                }
                limitInNewton = 0;
                return "?";
            }
        }

        /// <summary>
        /// Usefull when head rises too fast when big rotations are required
        /// </summary>
        public void SetToolProtectionLimitToNextHigherLevel()
        {
            if (!Ok)
            {
                return;
            }
            // Two steps: if the current reading is below ADCT_LMAX, the limit goes to max;
            // otherwise protection is disabled with ADCT_LOFF. Either way the error is cleared
            // afterwards.
            Trace.WriteLine("SetToolProtectionLimitToNextHigherLevel()");

            // get the current adc value
            ReadAdcValues();
            if (AbsValue < ADCT_LMAX)
            {
                SetToolProtectionLimitMax();
            }
            else
            {
                DisableToolProtection();
            }
            ClearToolProtectionError();
        }

        /// <summary>
        /// Sets the limit only when the present force is already below it, so the new limit does
        /// not trip at once. Otherwise it falls back to the max limit and returns false. It also
        /// returns false when the board is not Ok or no calibration info is set.
        /// </summary>
        public Boolean TrySetToolProtectionLimit(double forceLimit)
        {
            Trace.WriteLine(String.Format("TrySetToolProtectionLimitToLowerLevel({0:F3} [N])", forceLimit));

            if (Ok && calibrationInfo != null)
            {
                // get the current adc value
                ReadAdcValues();
                Double currentForce = calibrationInfo.RawAdcValueToForce(AbsValue);

                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "currentForce = {0:F3} [N], limit = {1:F3} [N]", currentForce, forceLimit));

                if (currentForce < forceLimit)
                {
                    SetToolProtectionLimit(forceLimit);
                    return true;
                }
                else
                {
                    SetToolProtectionLimitMax(); // doesn't clear any error state
                    return false;
                }
            }
            return false;
        }



        /// <summary>
        /// Stops sampling first, then sets difference and overtravel to 0 and clears errors.
        /// Sampling stays stopped afterwards.
        /// </summary>
        public void DisableDifferenceDetection()
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine("DisableDifferenceDetection");
            StopSampling();
            SetDifference(0); // 0: disable difference detection
            SetOverTravel(0); // surface released is disabled too, by doing this
            ClearToolProtectionError();
        }


        public void SetDifferenceDetection(double valueNewton, double overtravelTime)
        {
            if (!Ok)
            {
                return;
            }
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetDifferenceDetection({0} [N], {1:F3} [s])", valueNewton, overtravelTime));

            // A force of 0 means nothing is changed on the board.
            if (valueNewton != 0)
            {
                // Converts the time into sample periods at the realized rate: 0.5 s at 60 Hz gives
                // 30 periods.
                int overtravel = (Int32)Math.Round(overtravelTime * realizedSampleFrequency);
                int adcValue = ForceToRawAdcValue(valueNewton);
                SetDifferenceDetectionValue(adcValue, overtravel);
            }
            else
            {
                Trace.WriteLine("skipped");
            }
        }

        public void SetDifferenceDetectionRatingRelativeToCurrent(double sensitivity)
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                                "SetDifferenceDetectionRatingRelativeToCurrent({0:F4})", sensitivity));

            // The rating becomes an absolute count at which movement should stop. Difference
            // detection is then armed against the present reading with one sampling period.
            int _surfaceReleasedDiffValue = TouchdownSensitivityToADCountHelperClass.
                GetCorrespondingsurfaceReleasedDiffValue(sensitivity);

            Trace.WriteLine("surfaceReleasedDiffValue = " + _surfaceReleasedDiffValue + " [ADCounts]");


            SetDifferenceDetectionRawLessThenCurrent(
                _surfaceReleasedDiffValue, 1 // 1: immediate
            );
        }


        /// <summary>
        /// True only when the error byte is exactly ADCT_ERR_DIFF; a byte with both bits set
        /// compares unequal. Also updates AdError and both of its flags.
        /// </summary>
        public Boolean IsDifferenceDetected()
        {
            if (!Ok)
            {
                return false;
            }
            Trace.WriteLine("IsDifferenceDetected");
            ReadAdcValues();
            if (calibrationInfo != null)
            {
                Trace.WriteLine(String.Format(
                    CultureInfo.InvariantCulture,
                    "Raw adc value is now {0} ( = {1:F2} [N])",
                    AbsValue, calibrationInfo.RawAdcValueToForce(AbsValue)));
            }
            bool result = GetADError() == EnAdError.ADCT_ERR_DIFF;
            if (result)
            {
                Trace.WriteLine("yes");
            }
            else
            {
                Trace.WriteLine("no");
            }
            return result;
        }



        /// <summary>
        /// Calibrates only the selected chip. Both chips are routed to channel index 2, then the
        /// requested chip and channel are selected at the first clock setting whose rate is at
        /// least sampleFreq. A self calibration runs at gain 1, the full-scale gain register is
        /// checked, the chip returns to normal mode, and the gain is written back scaled by
        /// multiplier/divider.
        /// </summary>
        private void doLimitedCalibration(AdcSettings adcSettings, Double sampleFreq)
        {
            // initialize both adc chips to state in which adc channel is connected to 'ground'
            InitializeAllADConverterChips();

            // SelectChipAndChannel also updates realizedSampleFrequency, which
            // InitializeADCForMeasurement reads back afterwards.
            EnChipSpecificClockFrequencyValue chipSpecificClockFrequencyValue = FrequencyToChipSpecificClockFrequencyValue(sampleFreq);


            SelectChipAndChannel(chipSpecificClockFrequencyValue, adcSettings.AdcChannel);

            // set settings for automated "Calibration[Coeficients]", and store the resulting gain -->
            // we need it as reference to adjust the gain of the actual measurement

            enSetupRegisterGainValue fullScaleCalibrationGainValue = enSetupRegisterGainValue.ADCT_SET_GAIN_001;

            // A calibration mode, so SetAD7705SetupRegister sends it through the no-wait path with
            // a 400 ms lock time.
            SetAD7705SetupRegister(enSetupRegisterChipMode.ADCT_SET_MODE_SELF_CALIBRATION,
                fullScaleCalibrationGainValue, enSetupRegisterBufferSetting.ADCT_SET_BUFFER, enSetupRegisterFSyncSetting.ADCT_SET_NONE);


            // Example of the final scaling: a reading of 3000000 with 11 and 5 becomes 3000000 *
            // 11 / 5 = 6600000. Multiplying first stays within Int32 because Verify caps the
            // multiplier at 30. A failed answer reads as 0, which also fails the range check.
            Int32 fullScaleGainValue = GetGain();

            // An out-of-range reading is logged and reported, but the calibration continues with
            // it.
            if (fullScaleGainValue < ADCT_GAIN_MIN || fullScaleGainValue > ADCT_GAIN_MAX)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "Gain reading ({0}) is out of range ([{1}, {2}])",
                    fullScaleGainValue, ADCT_GAIN_MIN, ADCT_GAIN_MAX));
                OnNewErrorMsg("The AD Chip's gain is out of range. See logfile.");
            }

            // set settings for "Calibration[realValue]"
            SetAD7705SetupRegister(enSetupRegisterChipMode.ADCT_SET_MODE_NORMAL_MODE,
                fullScaleCalibrationGainValue, enSetupRegisterBufferSetting.ADCT_SET_BUFFER, enSetupRegisterFSyncSetting.ADCT_SET_FSYNC);

            //apply correction on the value
            SetGain(fullScaleGainValue * adcSettings.GainFactorMultiplier / adcSettings.GainFactorDivider);
        }



        /// <summary>
        /// called by CondorController board itself
        /// </summary>
        public void InitializeADCForMeasurement(
            SensorInfo si,
            CalibrationInfoBase calibrationInfoBase,
            AdcSettings adcSettings,
            Double sampleFreq, out double realizedSampleFrequency,
            Double expectedForceRange,
            Int32 sizeMovingAverageFilter,
            Boolean nullAdcBeforeTest)
        {
            // Stays 0 if the board is not Ok or the settings are missing or rejected. It is set
            // only after chip selection has fixed the rate.
            realizedSampleFrequency = 0.0;
            if (!Ok)
            {
                return;
            }

            ReportProgressChange(0, "Initializing sensor ...");

            Trace.WriteLine(
                String.Format(
                    CultureInfo.InvariantCulture, "{0}.InitializeADCForMeasurement(" +
                        "sampleFreq={1} [Hz], " +
                        "expectedForceRange={2} [N], " +
                        "sizeMovingAverageFilter={3}, " +
                        "nullAdcBeforeTest={4})",
                        GetType().Name, sampleFreq, expectedForceRange, sizeMovingAverageFilter, nullAdcBeforeTest));

            #region exclusive access

            // Held for the whole sequence so no other instance or thread sends commands between
            // calibration steps. Early returns inside still release it but skip the final progress
            // reset.
            lock (syncObject)
            {
                // Attention: make sure all methods called inside the scope 
                // of the following code finish quickly                    

                //
                // first: while not measuring, keep head on the same spot
                //

                SetToolProtectionLimitMax();    // not to mess up calibration


                //
                // initialize the Calibration info 
                calibrationInfo = new ExtendedCalibrationInfo(calibrationInfoBase);

                // calibrationInfo has already been replaced at this point, so a failure below
                // still leaves the new calibration data in place.
                if (adcSettings == null)
                {
                    OnNewErrorMsg("Adc Settings not found");
                    return;
                }


                // Verify may rewrite an out-of-range multiplier or divider in adcSettings before
                // it checks their ratio.
                if (!Verify(adcSettings))
                {
                    OnNewErrorMsg("Adc Settings do not pass verification");
                    return;
                }

                doLimitedCalibration(adcSettings, sampleFreq);
                // Copies the field updated during chip selection into the out parameter of the
                // same name.
                realizedSampleFrequency = this.realizedSampleFrequency;

                // A fixed compression factor of 4 is sent together with the requested filter size.
                Int32 compressionFactor = 4; // first guess

                // first initialize MovingAvarageFilter/compression
                SetAdcFilterParameters(sizeMovingAverageFilter, compressionFactor);

                // set offset & gain for zero/full scale calibration
                enSetupRegisterGainValue gainValue = forceRangeToGainValue(expectedForceRange, calibrationInfo);

                // Zero-scale system calibration at the gain chosen from the expected force range.
                // This write also updates calibrationInfo's gain factor, so force conversion from
                // here on divides by that gain.
                SetAD7705SetupRegister(enSetupRegisterChipMode.ADCT_SET_MODE_ZERO_SCALE_SYSTEM_CALIBRATION,
                    gainValue, enSetupRegisterBufferSetting.ADCT_SET_BUFFER, enSetupRegisterFSyncSetting.ADCT_SET_NONE);


                // The offset check below reads the board only while it samples, so a stopped board
                // aborts here with an error message.
                if (!IsStillSampling())
                {
                    OnNewErrorMsg("Unexpectedly stopped sampling!");
                    return;
                }

                // Compares the offset register with the expected value for the realized clock
                // setting, within adcSettings.OffsetDif.
                OffsetInRange = CheckOffsetIsInRange(si, adcSettings.OffsetDif);

                if (!OffsetInRange)
                {
                    Trace.WriteLine("Offset not in range!");
                    return;
                }

                // Optional zeroing, which waits one filter length before sending ADCT_ZERO.
                if (nullAdcBeforeTest)
                {
                    NullADConverter();
                }

                // set tool protection limit to default
                SetToolProtectionLimitDefault();
                // clear tool protection error and/or difference error
                ClearToolProtectionError();

                // stop sampling.
                StopSampling();
                // (re)initialize trigger recordings for this sample frequency run
                RamTrigOn();

            }// unlock access to adc chips

            #endregion

            ReportProgressChange(0, "");
        }


        /// <summary>
        /// Waits one filter length, the filter size in words divided by the realized rate, then
        /// sends ADCT_ZERO.
        /// </summary>
        public void NullADConverter()
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine("NullADConverter");
            WaitBufferFlushed();
            SendNullAdcCommand();
        }





        /// <summary>
        /// Reads the board once. ADCounts is AbsValue, not the filtered value. Both outputs are 0
        /// if the board is not Ok, the read fails or no calibration exists.
        /// </summary>
        public double GetCurrentForce(out int ADCounts)
        {
            if (Ok && ReadAdcValues() && calibrationInfo != null)
            {
                ADCounts = AbsValue;
                return calibrationInfo.RawAdcValueToForce(AbsValue);
            }
            else
            {
                ADCounts = 0;
                return 0;
            }
        }


        #region private methods

        /// <summary>
        /// Inverse of Checkmark2TrigValue. A RAM word cast to TrigValue may hold a code not listed
        /// here, such as 0xFF05, and that maps to NONE.
        /// </summary>
        private Checkmark TrigValue2Checkmark(TrigValue trigValue)
        {
            switch (trigValue)
            {
                case TrigValue.BT_TRIG_OFF:
                    return Checkmark.NONE;

                case TrigValue.BT_TRIG_EXT_INC:
                    return Checkmark.TRIGGER_SAMPLING_INC;

                case TrigValue.BT_TRIG_EXT_DEC:
                    return Checkmark.TRIGGER_SAMPLING_DEC;

                case TrigValue.BT_TRIG_MOV_T_S:
                    return Checkmark.CONTACT_SAMPLING_STARTED;

                case TrigValue.BT_TRIG_MOV_T_E:
                    return Checkmark.CONTACT_SAMPLING_ENDED;

                case TrigValue.BT_TRIG_MOV_S_S:
                    return Checkmark.SURFACE_RELEASED_SAMPLING_STARTED;

                case TrigValue.BT_TRIG_MOV_S_E:
                    return Checkmark.SURFACE_RELEASED_SAMPLING_ENDED;
            }
            return Checkmark.NONE;
        }

        /// <summary>
        /// Reads one 8-byte RAM block at address i and appends its four words, samples to
        /// measurementData and markers to measurementEvents. index counts samples across all calls;
        /// it is passed by ref and drives the time stamps.
        /// </summary>
        private void Load8Bytes(Int32 i, ref Int32 index, ref List<ForceResults> measurementData, ref List<MeasurementEvent> measurementEvents, UInt16 sampleCompressionFactor)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(String.Format("Load8Bytes()", i, index));
            }

            byte[] resultBuffer;

            RAMLoad((UInt16)i, out resultBuffer);


            // A missing answer, or one that is not exactly 8 bytes, adds nothing and leaves index
            // unchanged.
            if (resultBuffer != null && resultBuffer.Length == 8)
            {
                for (Int32 j = 0; j < 8; j += 2)
                {
                    ForceResults f = new ForceResults();
                    // Words are big-endian: bytes 0x12 and 0x34 give 0x1234.
                    f.RawData = ((int)resultBuffer[j] << 8) + (int)resultBuffer[j + 1];

                    double time;

                    if (realizedSampleFrequency != 0.0)
                    {

                        // Each stored sample stands for sampleCompressionFactor readings. Index 10
                        // with factor 4 at 60 Hz gives 10 * 4 / 60 = 0.667 s.
                        time = ((double)index * sampleCompressionFactor / realizedSampleFrequency);
                    }
                    else
                    {
                        // Without a known rate, the time is measured in sample periods instead of
                        // seconds.
                        time = ((double)index * sampleCompressionFactor);
                    }

                    // A word below 0xFF00 is a sample. A marker takes the time of the next sample,
                    // because index does not advance for it.
                    if (f.RawData < (int)TrigValue.BT_TRIG_EXT_INC)
                    {
                        if (calibrationInfo != null)
                        {
                            f.Force = calibrationInfo.RawAdcValueToForce(f.RawData);
                        }

                        f.Time = time;
                        measurementData.Add(f);

                        ++index;
                    }
                    else
                    {
                        MeasurementEvent ev = new MeasurementEvent();
                        ev.Time = time;
                        ev.Event = TrigValue2Checkmark((TrigValue)f.RawData);
                        Trace.WriteLine("Event: " + ev);

                        measurementEvents.Add(ev);
                    }
                }
            }
        }

        /// <summary>
        /// Filter length in seconds; for example, 32 words at 60 Hz gives 0.533 s. Returns 0 if
        /// ADCT_MEMM fails or no rate is known.
        /// </summary>
        private double CalcTimeoutWaitBufferFlushed()
        {
            if (
                GetAdcFilterParameters()
                && realizedSampleFrequency != 0.0)
            {
                return (double)MovingAverageFilterSizeInWords / realizedSampleFrequency;
            }
            return 0;
        }

        /// <summary>
        /// Blocks the calling thread for the computed time; 0.533 s becomes a 533 ms sleep.
        /// </summary>
        private void WaitBufferFlushed()
        {
            Double timeoutInSeconds = CalcTimeoutWaitBufferFlushed();

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "WaitBufferFlushed({0:F3} seconds)", timeoutInSeconds));

            // wait for buffered samples to have been flushed
            Thread.Sleep((Int32)(1000 * timeoutInSeconds));
        }

        /// <summary>
        /// Replaces a multiplier or divider outside 1..30 with 11 or 5 in the caller's settings
        /// object, then requires their ratio to lie in [0.8, 2.2]. Example: 3 / 5 = 0.6 fails,
        /// while 11 / 5 = 2.2 passes.
        /// </summary>
        private bool Verify(AdcSettings settings)
        {
            if (settings.GainFactorMultiplier < 1 || settings.GainFactorMultiplier > 30)
            {
                settings.GainFactorMultiplier = 11;
            }

            if (settings.GainFactorDivider < 1 || settings.GainFactorDivider > 30)
            {
                settings.GainFactorDivider = 5;
            }

            double factor = (double)settings.GainFactorMultiplier /
                            (double)settings.GainFactorDivider;
            if (factor < ADCT_GAIN_CMI || factor > ADCT_GAIN_CMA)
            {
                OnNewErrorMsg("Gain factor not in range");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the offset register only while the board samples. The window excludes both ends:
        /// an expected value of 1000 with offsetDif 50 accepts 951 to 1049.
        /// </summary>
        private bool CheckOffsetIsInRange(SensorInfo si, long offsetDif)
        {
            Trace.WriteLine("CheckOffsetIsInRange");
            if (IsStillSampling())
            {
                int offset = GetOffset();

                if (offset > chipSpecificSampleFrequencyDependentOffsetValue - offsetDif &&
                     offset < chipSpecificSampleFrequencyDependentOffsetValue + offsetDif)
                {
                    return true;
                }
                else
                {
                    Trace.WriteLine(String.Format("Sensor offset = {0}: out of range [{1} ± {2}] ( = [{3}, {4}])!",
                        offset,
                        chipSpecificSampleFrequencyDependentOffsetValue,
                        offsetDif,
                        chipSpecificSampleFrequencyDependentOffsetValue - offsetDif,
                        chipSpecificSampleFrequencyDependentOffsetValue + offsetDif));

                    OnNewErrorMsg(String.Format("Sensor ({0}, SN={1}): offset out of range", si.HumanReadableTypeName, si.SerialNumber));
                }
            }
            else
            {
                OnNewErrorMsg("Not Sampling");
            }
            return false;
        }


        /// <summary>
        /// Runs a gain-1 self calibration gainFactorMultiplier times and sums the readings that
        /// fall in range. It fails if accepted readings spread by more than ADCT_GAIN_RNG or
        /// communication is lost. Otherwise it returns to normal mode and writes sum / divider: 11
        /// runs of about G each with divider 5 give 11G / 5, the same scaling doLimitedCalibration
        /// applies to a single reading.
        /// </summary>
        private Boolean RecalibrateAndCheckGainIsInRange(
                Int32 gainFactorMultiplier,
                Int32 gainFactorDivider)
        {
            Trace.WriteLine(String.Format("RecalibrateAndCheckGainIsInRange({0}, {1})", gainFactorMultiplier, gainFactorDivider));

            int tmpGain = 0;
            int gainMin = Int32.MaxValue;
            int gainMax = Int32.MinValue;
            int gainCnt = 0;

            for (int i = 0; i < gainFactorMultiplier; ++i)
            {
                // Percent complete: with 11 runs, the first reports 9 and the last reports 100.
                ReportProgressChange(((1 + i) * 100) / gainFactorMultiplier, "calibrating AD chips ...");

                SetAD7705SetupRegister(enSetupRegisterChipMode.ADCT_SET_MODE_SELF_CALIBRATION,
                        enSetupRegisterGainValue.ADCT_SET_GAIN_001, enSetupRegisterBufferSetting.ADCT_SET_BUFFER, enSetupRegisterFSyncSetting.ADCT_SET_NONE);

                Int32 gainValue = GetGain(); // get full scale gain value

                if (gainValue >= ADCT_GAIN_MIN && gainValue <= ADCT_GAIN_MAX)
                {
                    ++gainCnt;
                    tmpGain += gainValue;
                    gainMin = Math.Min(gainValue, gainMin);
                    gainMax = Math.Max(gainValue, gainMax);

                }
                else
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                        "Gain reading ({0}) is out of range ([{1}, {2}])",
                        gainValue, ADCT_GAIN_MIN, ADCT_GAIN_MAX));
                    OnNewErrorMsg("The AD Chip's gain is out of range. See logfile.");
                }

                if ( !Ok )
                {
                    Trace.WriteLine("Lost communication with AD controller board during self calibration");
                    return false;
                }
            }

            // check the value of the gain difference
            if (gainCnt > 0 && (gainMax - gainMin) > ADCT_GAIN_RNG)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "Difference (max - min) = {0} > range ({1})", gainMax - gainMin, ADCT_GAIN_RNG));
                OnNewErrorMsg("Variance between AD chip's gain readings is too large. See logfile.");

                return false;
            }

            // complete the measurement set-up
            SetAD7705SetupRegister(enSetupRegisterChipMode.ADCT_SET_MODE_NORMAL_MODE,
                                enSetupRegisterGainValue.ADCT_SET_GAIN_001, enSetupRegisterBufferSetting.ADCT_SET_BUFFER, enSetupRegisterFSyncSetting.ADCT_SET_FSYNC);

            // Integer division. The sum stays within Int32 for up to 30 readings, each capped at
            // ADCT_GAIN_MAX.
            SetGain((int)(tmpGain / gainFactorDivider));

            // all conditions to start sampling are checked

            return true;
        }


        /// <summary>
        /// Runs under the shared lock so both chip selections go out back to back. Chips 0 and 1
        /// both get the 500 setting and channel index 2.
        /// </summary>
        private void InitializeAllADConverterChips()
        {
            Trace.WriteLine("InitializeAllADConverterChips()");
            Trace.WriteLine("map adc channels of both chips to 'ground'");

            lock (syncObject)
            {
                for (int chipnr = 0; chipnr < 2; chipnr++)
                {
                    SetSampleFrequencySelectChipAndChannel(EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_500, chipnr, 2);
                }
            }
        }

        /// <summary>
        /// Maps channel numbers 1 to 4 onto chip 0 or 1 and channel index 0 or 1. Any other number
        /// sends nothing and leaves realizedSampleFrequency unchanged.
        /// </summary>
        private void SelectChipAndChannel(EnChipSpecificClockFrequencyValue frequencyValue, Int32 adcChannel)
        {
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SelectChipAndChannel(freq={0}, adcChannel={1})", frequencyValue, adcChannel));
            switch (adcChannel)
            {
                case 1:
                    SetSampleFrequencySelectChipAndChannel(frequencyValue, 0, 0);
                    break;

                case 2:
                    SetSampleFrequencySelectChipAndChannel(frequencyValue, 0, 1);
                    break;

                case 3:
                    SetSampleFrequencySelectChipAndChannel(frequencyValue, 1, 0);
                    break;

                case 4:
                    SetSampleFrequencySelectChipAndChannel(frequencyValue, 1, 1);
                    break;
            }
        }


        /// <summary>
        /// Records the selection for GetLastValuesUsed and sends ADCT_INIT with frequency, chip and
        /// channel bytes. It then updates the realized rate and the expected offset used by later
        /// time and offset calculations.
        /// </summary>
        public void SetSampleFrequencySelectChipAndChannel(
            EnChipSpecificClockFrequencyValue frequencyValue,
            Int32 chipnr,
            Int32 channelIndex)
        {
            if (!Ok)
            {
                return;
            }

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetSampleFrequencySelectChipAndChannel(freq={0}, chipnr={1}, channelIndex={2})",
                frequencyValue, chipnr, channelIndex));

            // Only the first call on this instance sends ADCT_INIT through the no-wait path with a
            // 120 ms lock time. The same command is then sent again normally below.
            if (!initialized)
            {
                SendCommandNoWait(
                    CommandsAdc.ADCT_INIT,
                    new byte[] 
                        {   (byte)frequencyValue,
                            (byte)chipnr,
                            (byte)channelIndex
                        },
                    TimeSpan.FromMilliseconds(120));
                initialized = true;
            }

            this._frequencyValue = frequencyValue;
            this._chipnr = chipnr;
            this._channelIndex = channelIndex;

            SendCommand(CommandsAdc.ADCT_INIT, new Byte[] { (Byte)frequencyValue,
                                                            (Byte)chipnr,
                                                            (Byte)channelIndex });


            FrequencyValueToFrequencyAndOffset(
                    frequencyValue,
                    out realizedSampleFrequency,
                    out chipSpecificSampleFrequencyDependentOffsetValue);
        }

        /// <summary>
        /// change setupRegister
        /// </summary>
        public void SetAD7705SetupRegister(enSetupRegisterChipMode mode, enSetupRegisterGainValue gainValue, enSetupRegisterBufferSetting buffer, enSetupRegisterFSyncSetting fsync)
        {
            if (!Ok)
            {
                return;
            }
            if (ts.TraceInfo)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "SetAD7705SetupRegister('{0}', '{1}', '{2}', '{3}')",
                    mode, gainValue, buffer, fsync));
            }

            // Each enum value may use only the bits of its own field, so the OR below cannot mix
            // fields.
            Trace.Assert((((Byte)mode) & ~ADCT_SET_MODE_MASK) == 0);
            Trace.Assert((((Byte)gainValue) & ~ADCT_SET_GAIN_MASK) == 0);
            Trace.Assert((((Byte)buffer) & ~ADCT_SET_BUFFER_MASK) == 0);
            Trace.Assert((((Byte)fsync) & ~ADCT_SET_FSYNC_MASK) == 0);

            Byte value = (byte)(((byte)mode) | ((byte)gainValue) | ((byte)buffer) | ((byte)fsync));

            this._modeValue = mode;
            this._gainValue = gainValue;
            this._bufferValue = buffer;
            this._fsyncValue = fsync;

            // Calibration modes go through the no-wait send with a 400 ms lock time. Normal mode
            // goes through the ordinary SendCommand.
            if ((byte)mode != 0) // != ADCT_SET_MODE_NORMAL_MODE
            {
                SendCommandNoWait(CommandsAdc.ADCT_STUP, value, TimeSpan.FromMilliseconds(400));
            }
            else
            {
                SendCommand(CommandsAdc.ADCT_STUP, value);
            }

            // Keeps force conversion in step with the gain just programmed.
            if (calibrationInfo != null)
            {
                int gainFactor = ChipSpecificGainValueToGainFactor(gainValue);
                calibrationInfo.UpdateGainFactor(gainFactor);
            }
        }


        /// <summary>
        /// Decodes an ADCT_STUP parameter byte into its four fields for log output.
        /// </summary>
        public static string ADCT_STUP_parameter_ToString(byte parameter)
        {
            enSetupRegisterChipMode mode = (enSetupRegisterChipMode)(byte)(parameter & ADCT_SET_MODE_MASK);
            enSetupRegisterGainValue gainValue = (enSetupRegisterGainValue)(byte)(parameter & ADCT_SET_GAIN_MASK);
            enSetupRegisterBufferSetting buffer = (enSetupRegisterBufferSetting)(byte)(parameter & ADCT_SET_BUFFER_MASK);
            enSetupRegisterFSyncSetting fsync = (enSetupRegisterFSyncSetting)(byte)(parameter & ADCT_SET_FSYNC_MASK);

            return String.Format("'{0}', '{1}', '{2}', '{3}'", mode, gainValue, buffer, fsync);
        }


        /// <summary>
        /// Unknown values fall back to the 20 Hz pair.
        /// </summary>
        public static void FrequencyValueToFrequencyAndOffset(EnChipSpecificClockFrequencyValue frequencyValue, out double frequency, out Int32 offset)
        {
            switch (frequencyValue)
            {
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_020:
                    frequency = ADCT_FREQ_020;
                    offset = ADCT_OFFS_020;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_025:
                    frequency = ADCT_FREQ_025;
                    offset = ADCT_OFFS_025;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_100:
                    frequency = ADCT_FREQ_100;
                    offset = ADCT_OFFS_100;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_200:
                    frequency = ADCT_FREQ_200;
                    offset = ADCT_OFFS_200;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_050:
                    frequency = ADCT_FREQ_050;
                    offset = ADCT_OFFS_050;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_060:
                    frequency = ADCT_FREQ_060;
                    offset = ADCT_OFFS_060;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_250:
                    frequency = ADCT_FREQ_250;
                    offset = ADCT_OFFS_250;
                    return;
                case EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_500:
                    frequency = ADCT_FREQ_500;
                    offset = ADCT_OFFS_500;
                    return;
                default:               // 20 [Hz]
                    frequency = ADCT_FREQ_020;
                    offset = ADCT_OFFS_020;
                    return;
            }
        }

        /// <summary>
        /// Maps a gain register value to its multiplier; unknown values give 1.
        /// </summary>
        private static int ChipSpecificGainValueToGainFactor(enSetupRegisterGainValue gainValue)
        {
            switch (gainValue)
            {
                case enSetupRegisterGainValue.ADCT_SET_GAIN_001:
                    return 1;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_002:
                    return 2;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_004:
                    return 4;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_008:
                    return 8;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_016:
                    return 16;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_032:
                    return 32;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_064:
                    return 64;
                case enSetupRegisterGainValue.ADCT_SET_GAIN_128:
                    return 128;
                default:
                    return 1;
            }
        }


        /// <summary>
        /// Inverse of ChipSpecificGainValueToGainFactor; factors other than powers of two up to 128
        /// give GAIN_001.
        /// </summary>
        private static enSetupRegisterGainValue GainFactorToGainValue(int gainFactor)
        {
            switch (gainFactor)
            {
                case 1:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_001;
                case 2:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_002;
                case 4:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_004;
                case 8:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_008;
                case 16:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_016;
                case 32:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_032;
                case 64:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_064;
                case 128:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_128;
                default:
                    return enSetupRegisterGainValue.ADCT_SET_GAIN_001;
            }
        }

        /// <summary>
        /// Built on first use by FrequencyToChipSpecificClockFrequencyValue and then shared by all
        /// instances.
        /// </summary>
        static Dictionary<EnChipSpecificClockFrequencyValue, Double> frequencyDictionary;

        /// <summary>
        /// Only four of the eight clock settings can be chosen by frequency.
        /// </summary>
        private static Dictionary<EnChipSpecificClockFrequencyValue, Double> getSampleFrequencyDictionary()
        {
            Dictionary<EnChipSpecificClockFrequencyValue, Double> result = new Dictionary<EnChipSpecificClockFrequencyValue, double>();

            result.Add(EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_050, ADCT_FREQ_050);
            result.Add(EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_060, ADCT_FREQ_060);
            result.Add(EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_250, ADCT_FREQ_250);
            result.Add(EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_500, ADCT_FREQ_500);

            return result;
        }

        /// <summary>
        /// we use a small one size fits all dictionary mapping frequency sample values to constants we
        /// used for the chip
        /// </summary>
        private EnChipSpecificClockFrequencyValue FrequencyToChipSpecificClockFrequencyValue(double frequency)
        {
            // Returns the first entry whose rate is at least the request. Visiting the entries in
            // the order added, 55 Hz selects the 60 setting, 100 Hz the 250 setting, and anything
            // above 505.2632 the 500 setting.
            if (frequencyDictionary == null)
            {
                frequencyDictionary = getSampleFrequencyDictionary();
            }

            /*
             * 50, 60, 250, 500
             */

            foreach (KeyValuePair<EnChipSpecificClockFrequencyValue, double> entry in frequencyDictionary)
            {
                if (frequency <= entry.Value)
                {
                    return entry.Key;
                }
            }

            return EnChipSpecificClockFrequencyValue.ADCT_CLK_FS_500;
        }

        /// <summary>
        /// Picks the largest gain that still covers expectedForceRange as a fraction of the sensor
        /// maximum, capped at 16. 50 N of 1000 N is 0.05 and gives GAIN_016; 300 N of 1000 N is 0.3
        /// and gives GAIN_002. Without calibration data, gain 1 is used.
        /// </summary>
        private static enSetupRegisterGainValue forceRangeToGainValue(double expectedForceRange, CalibrationInfoBase calibrationInfoBase)
        {
            Trace.WriteLine("forceRangeToGainValue(expectedForceRange = " + SiUnits.forceToString(expectedForceRange));
            if (calibrationInfoBase != null)
            {
                Trace.WriteLine("The max force for this sensor = " + SiUnits.forceToString(calibrationInfoBase.maximalValue));
                double gain = expectedForceRange / calibrationInfoBase.maximalValue;

                enSetupRegisterGainValue result;

                if (gain <= 0.0625)
                {
                    result = enSetupRegisterGainValue.ADCT_SET_GAIN_016;
                }
                else if (gain <= 0.125)
                {
                    result = enSetupRegisterGainValue.ADCT_SET_GAIN_008;
                }
                else if (gain <= 0.250)
                {
                    result = enSetupRegisterGainValue.ADCT_SET_GAIN_004;
                }
                else if (gain <= 0.5)
                {
                    result = enSetupRegisterGainValue.ADCT_SET_GAIN_002;
                }
                else
                {
                    result = enSetupRegisterGainValue.ADCT_SET_GAIN_001;
                }

                Trace.WriteLine("For maximal accuracy the AD chip will be initialized with '" + result + "'");
                return result;
            }
            return enSetupRegisterGainValue.ADCT_SET_GAIN_001;
        }





        #region CommandsAdc ADCT_STAT
        /// <summary>
        /// Reads ADCT_STAT. Bytes 0-1 hold the peak value, 2-3 the max address and 4-5 the end
        /// address (all big-endian), byte 6 the status, and byte 7 the sampling mode GetForceData
        /// uses. A short or missing answer returns false and leaves the properties unchanged.
        /// </summary>
        private Boolean UpdateStatistics()
        {
            // Logging is on when tracing verbosely or when not in expanded view, so expanded-view
            // polling stays quiet.
            Boolean expanded = ts.TraceVerbose || !ExpandedView;

            if (expanded)
            {
                Trace.WriteLine("UpdateStatistics()");
            }

            byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_STAT);
            if (resultBuffer != null && resultBuffer.Length >= 8)
            {
                MaxValueInADCounts = (UInt16)(((int)resultBuffer[0] << 8) + (int)resultBuffer[1]);
                MaxAddress = (UInt16)(((int)resultBuffer[2] << 8) + (int)resultBuffer[3]);
                EndAddress = (UInt16)(((int)resultBuffer[4] << 8) + (int)resultBuffer[5]);
                Adc_sts = resultBuffer[6];
                Adc_sam = resultBuffer[7];

                if (expanded)
                {
                    Trace.WriteLine(
                        Utils.Timestamp + String.Format(
                                      " MaxValueInADCounts={0}, MaxAddress={1}, EndAddress={2}, Adc_sts={3}, Adc_sam={4}",
                                      MaxValueInADCounts, MaxAddress, EndAddress, Adc_sts, Adc_sam));
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// ADCT_SAMP answers 0 while sampling; any other byte, or no answer at all, means stopped.
        /// Updates Sampling in both cases.
        /// </summary>
        private bool IsStillSampling()
        {
            if (!Ok)
            {
                return false;
            }
            byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_SAMP);
            if (resultBuffer != null && resultBuffer.Length >= 1 && resultBuffer[0] == 0)
            {
                Sampling = true;
                return true;
            }
            Sampling = false;
            return false;
        }

        /// <summary>
        /// Reads the ADCT_AERR byte into AdError. With no answer it returns ADCT_ERR_NONE and
        /// leaves AdError untouched.
        /// </summary>
        EnAdError GetADError()
        {
            bool expanded = ts.TraceVerbose;
            if (expanded)
            {
                Trace.WriteLine("GetADError");
            }
            byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_AERR);

            if (resultBuffer != null && resultBuffer.Length >= 1)
            {
                // An exception from the assignment, including one thrown by a PropertyChanged
                // handler, is logged and reported as no error.
                try
                {
                    AdError = (EnAdError)resultBuffer[0];
                    if (expanded)
                    {
                        Trace.WriteLine(AdError);
                    }
                    return AdError;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
                return EnAdError.ADCT_ERR_NONE;
            }
            return EnAdError.ADCT_ERR_NONE;
        }
        #endregion

        #region CommandsAdc ADCT_STRT, ADCT_STOP

        /// <summary>
        /// Sends ADCT_STRT. StartStoringSamples and SetDifferenceDetectionRawLessThenCurrent call
        /// this after arming.
        /// </summary>
        public void StartSampling()
        {
            if (!Ok)
            {
                return;
            }
            Trace.WriteLine("StartSampling()");
            SendCommand(CommandsAdc.ADCT_STRT);
        }

        public void StopSampling()
        {
            if (!Ok)
            {
                return;
            }
            Trace.WriteLine("StopSampling()");
            SendCommand(CommandsAdc.ADCT_STOP);
        }

        /// <summary>
        /// This method will tell the adc controller board to make sure that when measurement data
        /// is downloaded, AD controller board will subtract the current (zero-force) value of the
        /// AD chip, from ALL measurement data.
        /// </summary>
        public void SendNullAdcCommand()
        {
            if (!Ok)
            {
                return;
            }
            Trace.WriteLine("NullAdc()");
            SendCommand(CommandsAdc.ADCT_ZERO);
        }

        #endregion


        #region CommandsAdc.ADCT_GET

        /// <summary>
        /// Reads ADCT_GET: four big-endian words in the order filtered absolute, raw, filtered raw,
        /// absolute. The lock is held across the read so concurrent readers apply one answer at a
        /// time. Returns false on a short or missing answer.
        /// </summary>
        bool ReadAdcValues()
        {
            if (ts.TraceVerbose)
            {
                Trace.WriteLine("ReadAdcValues()");
            }
            lock (syncObject)
            {
                byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_GET);
                if (resultBuffer != null && resultBuffer.Length >= 8)
                {
                    AbsValueMovingAverageFiltered = (UInt16)(((int)resultBuffer[0] << 8) + (int)resultBuffer[1]);
                    RawValue = (UInt16)(((int)resultBuffer[2] << 8) + (int)resultBuffer[3]);
                    RawValueMovingAverageFiltered = (UInt16)(((int)resultBuffer[4] << 8) + (int)resultBuffer[5]);
                    AbsValue = (UInt16)(((int)resultBuffer[6] << 8) + (int)resultBuffer[7]);

                    if (ts.TraceVerbose)
                    {
                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                            "rawValue = {0,5}, rawValueMovingAverageFiltered = {1,5}",
                            RawValue, RawValueMovingAverageFiltered));

                        Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                            "absValue = {0,5}, absValueMovingAverageFiltered = {1,5}",
                            AbsValue, AbsValueMovingAverageFiltered));
                    }

                    return true;
                }
            }
            return false;
        }

        #endregion

        #region CommandsAdc.ADCT_GOFF, CommandsAdc.ADCT_SOFF
        /// <summary>
        /// Zero-scale offset register as a 24-bit big-endian value from three bytes. Returns 0 when
        /// not Ok or when the answer is short.
        /// </summary>
        public int GetOffset()
        {
            if (!Ok)
            {
                return 0;
            }
            Trace.WriteLine("GetOffset()");

            byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_GOFF);
            if (resultBuffer != null && resultBuffer.Length >= 3)
            {
                return ((int)resultBuffer[0] << 16) + ((int)resultBuffer[1] << 8) + (int)resultBuffer[2];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Records the value, then sends its low three bytes through the Int32 overload.
        /// </summary>
        public void SetOffset(Int32 zeroScaleCalibrationRegistervalue)
        {
            if (!Ok)
            {
                return;
            }
            _offset = zeroScaleCalibrationRegistervalue;
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetOffset({0})", zeroScaleCalibrationRegistervalue));
            SendCommand(CommandsAdc.ADCT_SOFF, zeroScaleCalibrationRegistervalue);
        }
        #endregion

        #region CommandsAdc.ADCT_GGIN, CommandsAdc.ADCT_SGIN

        /// <summary>
        /// Full-scale gain register as a 24-bit big-endian value. Returns 0 when not Ok or when the
        /// answer is short, and 0 fails every gain range check.
        /// </summary>
        public Int32 GetGain()
        {
            if (!Ok)
            {
                return 0;
            }

            if (ts.TraceInfo)
            {
                Trace.WriteLine("GetGain()");
            }

            byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_GGIN);
            if (resultBuffer != null && resultBuffer.Length >= 3)
            {
                Int32 fullScaleGainValue = ((int)resultBuffer[0] << 16) + ((int)resultBuffer[1] << 8) + (int)resultBuffer[2];
                if (ts.TraceInfo)
                {
                    Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                        "  fullScaleGainValue = {0}", fullScaleGainValue));
                }
                return fullScaleGainValue;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Records the value for GetLastValuesUsed and sends its low three bytes.
        /// </summary>
        public void SetGain(Int32 fullScaleGainValue)
        {
            if (!Ok)
            {
                return;
            }
            _gain = fullScaleGainValue;
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetGain({0})", fullScaleGainValue));
            SendCommand(CommandsAdc.ADCT_SGIN, fullScaleGainValue);
        }

        #endregion

        #region CommandsAdc.ADCT_SRAM, CommandsAdc.ADCT_TRAM
        /// <summary>
        /// Stores a 16-bit marker code in board RAM; Load8Bytes later turns it back into a
        /// MeasurementEvent.
        /// </summary>
        public void InsertCheckmarkInMeasurementData(Checkmark checkmark)
        {
            InsertCheckmarkInMeasurementData(Checkmark2TrigValue(checkmark));
        }



        /// <summary>
        /// Sends ADCT_SRAM with the code as a big-endian word, without checking Ok first.
        /// </summary>
        void InsertCheckmarkInMeasurementData(TrigValue data)
        {
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "InsertCheckmarkInMeasurementData({0})", data));
            SendCommand(CommandsAdc.ADCT_SRAM, (UInt16)data);
        }

        /// <summary>
        /// Values not listed map to BT_TRIG_OFF.
        /// </summary>
        TrigValue Checkmark2TrigValue(Checkmark checkmark)
        {
            switch (checkmark)
            {
                case Checkmark.NONE:
                    return TrigValue.BT_TRIG_OFF;

                case Checkmark.TRIGGER_SAMPLING_INC:
                    return TrigValue.BT_TRIG_EXT_INC;

                case Checkmark.TRIGGER_SAMPLING_DEC:
                    return TrigValue.BT_TRIG_EXT_DEC;

                case Checkmark.CONTACT_SAMPLING_STARTED:
                    return TrigValue.BT_TRIG_MOV_T_S;

                case Checkmark.CONTACT_SAMPLING_ENDED:
                    return TrigValue.BT_TRIG_MOV_T_E;

                case Checkmark.SURFACE_RELEASED_SAMPLING_STARTED:
                    return TrigValue.BT_TRIG_MOV_S_S;

                case Checkmark.SURFACE_RELEASED_SAMPLING_ENDED:
                    return TrigValue.BT_TRIG_MOV_S_E;
            }
            return TrigValue.BT_TRIG_OFF;
        }

        /// <summary>
        /// Arms the increase and decrease marker codes as RAM triggers. InitializeADCForMeasurement
        /// calls this as its last step.
        /// </summary>
        public void RamTrigOn()
        {
            Trace.WriteLine("RamTrigOn");
            RAMTrig(TrigValue.BT_TRIG_EXT_INC, TrigValue.BT_TRIG_EXT_DEC);
        }

        /// <summary>
        /// Sends BT_TRIG_OFF for both triggers, as Initialize does.
        /// </summary>
        public void RamTrigOff()
        {
            Trace.WriteLine("RamTrigOff");
            RAMTrig(TrigValue.BT_TRIG_OFF, TrigValue.BT_TRIG_OFF);
        }

        /// <summary>
        /// The payload is five bytes: inc and dec as big-endian words, with the fifth byte left at
        /// 0.
        /// </summary>
        void RAMTrig(TrigValue inc, TrigValue dec)
        {
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "RAMTrig({0}, {1})", inc, dec));
            const byte command = (byte)CommandsAdc.ADCT_TRAM;

            byte[] data;
            data = new byte[5];
            data[0] = (byte)(((ushort)inc >> 8) & 0xFF);   // high byte
            data[1] = (byte)((ushort)inc & 0xFF);          // low byte
            data[2] = (byte)(((ushort)dec >> 8) & 0xFF);   // high byte
            data[3] = (byte)((ushort)dec & 0xFF);          // low byte

            SendCommand((CommandsAdc)command, data);
        }
        #endregion

        #region Adc.ADCT_RAML, Adc.ADCT_RAMP, Adc.ADCT_RAMS
        /// <summary>
        /// The address goes out as a big-endian word. The answer is whatever the base returns, and
        /// Load8Bytes checks it for length 8.
        /// </summary>
        void RAMLoad(UInt16 address, out Byte[] data)
        {
            if (ts.TraceInfo)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "RAMLoad({0})", address));
            }
            const byte command = (byte)CommandsAdc.ADCT_RAML;

            SendCommand((CommandsAdc)command, (UInt16)address, out data);
        }

        [Obsolete]
        void RAMSetP(UInt16 data)
        {
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "RAMSetP({0})", data));
            const byte command = (byte)CommandsAdc.ADCT_RAMP;

            SendCommand((CommandsAdc)command, (UInt16)data);
        }

        [Obsolete]
        void RAMSave()
        {
            Trace.WriteLine("RAMSave()");
            const byte command = (byte)CommandsAdc.ADCT_RAMS;
            SendCommand((CommandsAdc)command);
        }
        #endregion

        #endregion

        /// <summary>
        /// Same as StopStoringSamples: sends ADCT_RLOG 0 and lets UpdateState poll again.
        /// </summary>
        public void ReleaseResourcesNoLongerNeededAfterMeasurementDataRetrieved()
        {
            StopStoringSamples();
        }


        /// <summary>
        /// Sending 0 clears deviceIsSamplingToRAM, so UpdateState resumes polling.
        /// </summary>
        private void StopStoringSamples()
        {
            if (!Ok)
            {
                return;
            }
            StartSamplingToRAM(0);
        }

        /// <summary>
        /// Starts sampling even when the board already reports sampling; a stopped board is only
        /// logged. It then sends ADCT_RLOG 1, which pauses UpdateState polling.
        /// </summary>
        public void StartStoringSamples()
        {
            if (!Ok)
            {
                return;
            }

            if (!IsStillSampling())
            {
                // doesn't need to fail
                Trace.WriteLine("Not expected: Not sampling!");
            }

            StartSampling();

            // Start storing measurments to memory
            StartSamplingToRAM(1);
        }

        /// <summary>
        /// Sets the RAM-logging flag used by UpdateState, records the value for GetLastValuesUsed
        /// and sends it as one byte.
        /// </summary>
        public void StartSamplingToRAM(Int32 startNumber)
        {
            if (!Ok)
            {
                return;
            }
            if (ts.TraceVerbose)
            {
                Trace.WriteLine(Utils.Timestamp + String.Format(CultureInfo.InvariantCulture,
                    " SendRlogCommand({0})", startNumber));
            }

            // Any positive number marks RAM logging as active; zero or a negative number marks it
            // stopped.
            if (startNumber > 0)
            {
                deviceIsSamplingToRAM = true;
            }
            else
            {
                deviceIsSamplingToRAM = false;
            }

            _logmem = (byte)startNumber;
            SendCommand(CommandsAdc.ADCT_RLOG, (byte)startNumber);
        }

        /// <summary>
        /// Reads ADCT_MEMM: buffer size in bytes, filter size in words and compression factor, each
        /// a big-endian word. Returns false on a short or missing answer.
        /// </summary>
        private Boolean GetAdcFilterParameters()
        {
            Boolean expanded = ts.TraceVerbose || !ExpandedView;
            if (expanded)
            {
                Trace.WriteLine("GetAdcFilterParameters()");
            }
            byte[] resultBuffer = SendCommandGetAnswer(CommandsAdc.ADCT_MEMM);
            if (resultBuffer != null && resultBuffer.Length >= 6)
            {
                SizeofSampleBufferInBytes = (UInt16)(((int)resultBuffer[0] << 8) + (int)resultBuffer[1]);
                MovingAverageFilterSizeInWords = (UInt16)(((int)resultBuffer[2] << 8) + (int)resultBuffer[3]);
                SampleCompressionFactor = (UInt16)(((int)resultBuffer[4] << 8) + (int)resultBuffer[5]);

                if (expanded)
                {
                    Trace.WriteLine(
                        String.Format(CultureInfo.InvariantCulture,
                            "SizeofSampleBufferInBytes = {0}, MovingAverageFilterSize = {1}, SampleCompressionFactor = {2}",
                            SizeofSampleBufferInBytes, MovingAverageFilterSizeInWords, SampleCompressionFactor));
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends ADCT_FILO with both values as big-endian 16-bit words; any higher bits are
        /// dropped.
        /// </summary>
        public void SetAdcFilterParameters(Int32 movingAverageFilterSize, Int32 compressionFactor)
        {
            if (!Ok)
            {
                return;
            }
            _filterSize = movingAverageFilterSize;
            _compressionfactor = compressionFactor;
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetAdcFilterParameters(movingAverageFilterSize={0}, compressionFactor={1})",
                movingAverageFilterSize, compressionFactor));
            SendCommand(CommandsAdc.ADCT_FILO,
                new Byte[]{
                    (Byte)( movingAverageFilterSize >> 8 ),
                    (Byte)movingAverageFilterSize,
                    (Byte)( compressionFactor >> 8 ),
                    (Byte)compressionFactor
                });
        }


        /// <summary>
        /// Disable Tool Protection
        /// </summary>
        public void DisableToolProtection()
        {
            // Sends ADCT_LOFF directly, skipping the ADCT_LMAX clamp. Unlike most senders here, it
            // does not check Ok.
            Trace.WriteLine("DisableToolProtection()");
            limitInADCounts = ADCT_LOFF;
            SendCommand(CommandsAdc.ADCT_LMIT, limitInADCounts);
        }


        /// <summary>
        /// ADCT_LMIN, reported as DEF by GetToolProtectionLimit; InitializeADCForMeasurement sets
        /// it after calibration.
        /// </summary>
        private void SetToolProtectionLimitDefault()
        {
            Trace.WriteLine("SetToolProtectionLimitDefault()");
            SetToolProtectionLimitInADCounts(ADCT_LMIN);
        }


        /// <summary>
        /// Casts to UInt16 before clamping. 40000 becomes ADCT_LMAX (32512), while 70000 first
        /// wraps to 4464. The stored value is what GetToolProtectionLimit later interprets.
        /// </summary>
        public void SetToolProtectionLimitInADCounts(Int32 lim)
        {
            Trace.WriteLine(String.Format("SetToolProtectionLimit({0} [AD Counts])", lim));
            limitInADCounts = Math.Min((UInt16)lim, ADCT_LMAX);
            SendCommand(CommandsAdc.ADCT_LMIT, limitInADCounts);
        }


        /// <summary>
        /// Example: 200 is sent as 201 and -50 as 1. SetDifference then clamps the value to
        /// ADCT_LMAX, and periods is sent unchanged as overtravel.
        /// </summary>
        private void SetDifferenceDetectionValue(Int32 adcValue, Int32 periods)
        {
            Trace.WriteLine(
                String.Format(CultureInfo.InvariantCulture,
                    "SetDifferenceDetectionValue({0} [ADCounts], {1} [periods])", adcValue, periods));

            // we get an error state after 2 samples exceeded the difference: we add 1, so on the second
            // one the device will go into error mode
            if (adcValue < 0)
            {
                // make it stop immediately in this case
                adcValue = 1;
            }
            else
            {
                ++adcValue;
            }

            SetDifference((UInt16)adcValue);
            SetOverTravel((UInt16)periods);
        }

        /// <summary>
        /// 0 means the difference detection is disabled
        /// </summary>
        public void SetDifference(UInt16 difference)
        {
            // Clamped to ADCT_LMAX and recorded before being sent as a big-endian word.
            Trace.WriteLine(String.Format("SetDifference({0} [ADCounts])", difference));
            difference = Math.Min(difference, ADCT_LMAX);
            _difference = difference;
            SendCommand(CommandsAdc.ADCT_DIFF, difference);
        }

        /// <summary>
        /// A count of sample periods, sent unclamped as a big-endian word.
        /// DisableDifferenceDetection sends 0.
        /// </summary>
        public void SetOverTravel(UInt16 overtravel)
        {
            Trace.WriteLine(String.Format("SetOverTravel({0} [periods])", overtravel));
            _overtravel = overtravel;
            SendCommand(CommandsAdc.ADCT_OVTR, overtravel);
        }

        /// <summary>
        /// Set the difference detection relative to the current adc value
        /// </summary>
        private void SetDifferenceDetectionRawLessThenCurrent(Int32 rawValue, Int32 nrOfSamplingPeriods)
        {
            // Turns an absolute count threshold into a difference from the present reading.
            // AbsValue 1500 with rawValue 1200 gives 300, which is sent as 301. If rawValue
            // exceeds the reading, the difference is negative and 1 is sent. Sampling is started
            // afterwards.
            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "SetDifferenceDetectionRawLessThenCurrent({0} [ADCounts], nrOfSamplingPeriods = {1} [periods])",
                rawValue,
                nrOfSamplingPeriods));

            // get the current adc_raw value to set the difference detection limit
            ReadAdcValues();

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "Raw adc value is now {0} [ADCounts] ( = {1:F2} [N])",
                AbsValue,
                calibrationInfo.RawAdcValueToForce(AbsValue)));

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "Machine will stop moving if adc reads {0} [ADCounts]", rawValue));

            Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                "This is implemented by detecting a difference of {0} [ADCounts] with the current adc value, which is {1} [ADCounts]",
                AbsValue - rawValue,
                AbsValue));

            SetDifferenceDetectionValue(AbsValue - rawValue, nrOfSamplingPeriods);

            // start recording data
            StartSampling();
        }

        /// <summary>
        /// Binary search over 0..ADCT_LMAX for the largest count whose force is not above
        /// forceValue, assuming force rises with counts; it takes about 15 steps. Without
        /// calibration info it reports an error and returns 0.
        /// </summary>
        private int ForceToRawAdcValue(double forceValue)
        {
            if (calibrationInfo == null)
            {
                Trace.WriteLine("ForceToRawAdcValue, calibrationInfo == null (no head mounted?)");
                OnNewErrorMsg("No calibration info. No head mounted?");
                Trace.Flush();
                return 0;
            }
            int min = 0;
            int max = ADCT_LMAX;

            // Binaere Suche
            while (min <= max)
            {
                int mid = (min + max) / 2;

                if (forceValue < calibrationInfo.RawAdcValueToForce(mid))
                {
                    max = mid - 1;
                }
                else
                {
                    min = mid + 1;
                }
            }

            // When the loop ends, min = max + 1, so this equals max. A force below the polynomial
            // at 0 leaves max at -1, and (0 + -1) / 2 truncates to 0. A force above the polynomial
            // at ADCT_LMAX gives ADCT_LMAX.
            int ret = (min + max) / 2;

            // returning an unexpected value here can kill a condor machine
            if (ret < 0)
            {
                Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
                    "ForceToRawAdcValue({0} [N]) returns {1} [ADCounts]", forceValue, ret));
                Trace.WriteLine("calibrationInfo: " + calibrationInfo);
            }
            return ret;
        }

        #endregion

        #region SendCommand commands
        /// <summary>
        /// Every wrapper in this region takes the shared lock and passes the enum name as a label;
        /// multi-byte values are sent big-endian.
        /// </summary>
        byte[] SendCommandGetAnswer(CommandsAdc cmd)
        {
            lock (syncObject)
            {
                return SendCommandGetAnswer((byte)cmd, cmd.ToString(), true);
            }
        }
        void SendCommand(CommandsAdc cmd)
        {
            lock (syncObject)
            {
                SendCommand((byte)cmd, cmd.ToString());
            }
        }
        void SendCommand(CommandsAdc cmd, byte b)
        {
            lock (syncObject)
            {
                SendCommand((byte)cmd, cmd.ToString(), new[] { b });
            }
        }
        /// <summary>
        /// Wraps the single byte in an array; lockTime is passed through to the base's no-wait
        /// send.
        /// </summary>
        void SendCommandNoWait(CommandsAdc cmd, byte b, TimeSpan lockTime)
        {
            SendCommandNoWait(cmd, new byte[] { b }, lockTime);
        }
        void SendCommandNoWait(CommandsAdc cmd, byte[] data, TimeSpan lockTime)
        {
            lock (syncObject)
            {
                SendCommandNoWait((byte)cmd, cmd.ToString(), data, lockTime);
            }
        }

        /// <summary>
        /// A UInt16 goes out as two bytes, so 0x7F00 is sent as 0x7F, 0x00.
        /// </summary>
        void SendCommand(CommandsAdc cmd, UInt16 s)
        {
            lock (syncObject)
            {
                SendCommand((byte)cmd, cmd.ToString(), new Byte[] { (Byte)(s >> 8), (Byte)(s & 0xFF) });
            }
        }

        void SendCommand(CommandsAdc cmd, UInt16 s, out byte[] answer)
        {
            lock (syncObject)
            {
                answer = SendCommandGetAnswer((byte)cmd, cmd.ToString(), new Byte[] { (Byte)(s >> 8), (Byte)(s & 0xFF) }, true);
            }
        }

        /// <summary>
        /// Only the low 24 bits are sent, as three bytes, high byte first.
        /// </summary>
        void SendCommand(CommandsAdc cmd, Int32 s)
        {
            lock (syncObject)
            {
                SendCommand((byte)cmd, cmd.ToString(), new Byte[] { (Byte)(s >> 16), (Byte)(s >> 8), (Byte)(s & 0xFF) });
            }
        }

        void SendCommand(CommandsAdc cmd, byte[] data)
        {
            lock (syncObject)
            {
                SendCommand((byte)cmd, cmd.ToString(), data);
            }
        }
        #endregion

        #region Sample Calculation
        /// <summary>
        /// Computes the compression needed for the logged buffer to span the test. 16384 words
        /// minus the filter give the samples that fit, and the ratio of test time to buffer time is
        /// rounded up. Example: 60 Hz, filter 384, 10 mm at 0.01 mm/s gives 16000 / 60 = 266.7 s,
        /// and 1000 / 266.7 = 3.75, so 4.
        /// </summary>
        public static int Calculate_SampleCompressionFactor(
            double sampleFrequency,
            double testVelocity,
            double testDistance,
            bool stepBackEnabled,
            double stepBackVelocity,
            int filterBufferSize)
        {
            int BUFFER_SIZE_WORD = 16384;
            int sampleBufferSizeInWords = BUFFER_SIZE_WORD - filterBufferSize;
            double durationOfSamplingInSeconds = sampleBufferSizeInWords / sampleFrequency;
            double testDuration = testDistance / testVelocity;

            if (stepBackEnabled)
            {
                double backScaleDuration = testDistance / stepBackVelocity;
            }

            double value = testDuration / durationOfSamplingInSeconds;
            return (int)Math.Ceiling(value);
        }


        /// <summary>
        /// Overtravel time times the rate, rounded up: 0.2 mm at 0.1 mm/s takes 2 s, which at 60 Hz
        /// is 120 samples.
        /// </summary>
        public static int Calculate_OvertravelAdCounts(double sampleFrequency, double overTravelVelocity, double overTravelDistance)
        {
            double overtravelTime = overTravelDistance / overTravelVelocity;
            double numberOfSamples = overtravelTime * sampleFrequency;
            return (int)Math.Ceiling(numberOfSamples);
        }



        #endregion

    }
}
