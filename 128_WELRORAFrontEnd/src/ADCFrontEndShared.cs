/*
 * Keeps local copies of four 16-bit configuration registers (Reg03 to Reg06) and shows each bit
 * field in two ways: as a raw code and as an engineering value such as a gain, reference voltage
 * or threshold. Each register-word and bit-field setter compares with the stored bits and writes
 * only on a change. It then raises PropertyChanged for the word, the field and every value derived
 * from it, so every bound view stays in step whichever one was edited. Engineering-value setters
 * turn the value into a code through a static table and then call the bit-field setter. Static
 * helpers convert Reg01 and Reg02 codes to and from fractions, and sanityCheckValues clears bit 15
 * of Reg04.
 */
using System;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.FrontEnd
{ // namespace WELRORA.FrontEnd

    /// <summary>
    /// Every notification goes through the inherited OnPropertyChanged, using the property name as
    /// a string. A name that does not exactly match a property name means bindings never re-read
    /// that property.
    /// </summary>
    public abstract class ADCFrontEndShared : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Standard .NET format string for four uppercase hex digits, which fits one full UInt16
        /// register.
        /// </summary>
        internal const String hexFormat = "X4";
        internal const bool owd_must_be_false = true;

        //---------------------------   start temperature related stuff   ---------------------------
        private bool _continousTemperatureConversionMode;
        /// <summary>
        /// Copies Reg06 bit 10. The Reg06_Cfg3 and Reg06_Bit10_CEN setters keep it in step.
        /// Assigning this property directly changes only this flag and its notification, not Reg06.
        /// </summary>
        public bool ContinousTemperatureConversionMode
        {
            get
            {
                return _continousTemperatureConversionMode;
            }

            set
            {
                if (_continousTemperatureConversionMode != value)
                {
                    _continousTemperatureConversionMode = value;
                    OnPropertyChanged("ContinousTemperatureConversionMode");
                }
            }
        }
        //----------------------------  end temperature related stuff   ---------------------------



        //---------------------------   start Reg03 related stuff   ---------------------------
        private UInt16 _Reg03_RefLin;
        /// <summary>
        /// Writing the whole word can change any bit at once, so this setter raises every Reg03
        /// field name, every derived value and the VRef broadcast.
        /// </summary>
        public UInt16 Reg03_RefLin
        {
            get { return _Reg03_RefLin; }
            set
            {
                if (_Reg03_RefLin != value)
                {
                    _Reg03_RefLin = value;

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("Reg03_Bit11_EXS");
                    OnPropertyChanged("Reg03_Bit10_EXEN");
                    OnPropertyChanged("Reg03_Bit09_RS");
                    OnPropertyChanged("Reg03_Bit08_REN");
                    OnPropertyChanged("Reg03_Bit07_00_LinearizationDACSetting");

                    OnPropertyChanged("InternalVRef");
                    OnPropertyChanged("EXS_Index");
                    OnPropertyChanged("KRef");

                    OnPropertyChanged("LinearizationAdjust");

                    this.BroadcastPropertyChangedEventForVRef_and_AllDependents();
                }
            }
        }

        /// <summary>
        /// Indexed by EXS_Index: 0.83 while bit 11 is clear and 0.52 while it is set.
        /// </summary>
        internal static double[] InternalKRefValues = { 0.83, 0.52 };

        public double KRef
        {
            get { return InternalKRefValues[this.EXS_Index]; }

            // Example: KRef = 0.52 gives index 1, so EXS is set. Any index other than 1 clears
            // EXS.
            set { this.EXS_Index = (UInt16)Utils.GetIndex(InternalKRefValues, value); } // <-- this if statement handles the OnPropertyChanged() and event broadcasting
        }

        public int EXS_Index
        {
            // Only bit 11 is read, so the result is always 0 or 1.
            get { return (Reg03_Bit11_EXS) ? (1) : (0); }

            set { this.Reg03_Bit11_EXS = (value == 1); } // <-- this if statement handles the OnPropertyChanged() and event broadcasting
        }
        /// <summary>
        /// Changing EXS raises KRef, EXS_Index, VExc and VexcGain, but not the full VRef broadcast.
        /// </summary>
        public bool Reg03_Bit11_EXS
        {
            get { return UtilsBitRanges.extractBit(_Reg03_RefLin, 11); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg03_RefLin, 11) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg03_RefLin, value, 11);

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("Reg03_Bit11_EXS");
                    OnPropertyChanged("VexcGain");
                    OnPropertyChanged("KRef");
                    OnPropertyChanged("EXS_Index");
                    OnPropertyChanged("VExc");
                }
            }
        }

        /// <summary>
        /// Of the derived values, only VexcGain is notified when EXEN changes.
        /// </summary>
        public bool Reg03_Bit10_EXEN
        {
            get { return UtilsBitRanges.extractBit(_Reg03_RefLin, 10); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg03_RefLin, 10) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg03_RefLin, value, 10);

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("Reg03_Bit10_EXEN");
                    OnPropertyChanged("VexcGain");
                }
            }
        }



        // vRefs are either 4.096 or 2.5, depending on this bit
        internal static double[] InternalVRefValues = { 4.096, 2.5 };

        /// <summary>
        /// A 2.5 V reference (index 1) sets RS, and 4.096 V clears it.
        /// </summary>
        public double InternalVRef
        {
            get { return InternalVRefValues[Reg03_Bit09_RS ? 1 : 0]; }
            set
            {
                // Works like KRef: index 1 (2.5) sets RS and any other index clears it.
                UInt16 index = (UInt16)Utils.GetIndex(InternalVRefValues, value);
                Reg03_Bit09_RS = (index == 1); // <-- this if statement handles the OnPropertyChanged() and event broadcasting
            }
        }

        /// <summary>
        /// RS chooses the internal reference value, so every quantity scaled by VRef is
        /// re-announced after the bit is written.
        /// </summary>
        public bool Reg03_Bit09_RS // 'RS' = 'reference select'
        {
            get { return UtilsBitRanges.extractBit(_Reg03_RefLin, 9); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg03_RefLin, 9) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg03_RefLin, value, 9);

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("Reg03_Bit09_RS");
                    OnPropertyChanged("InternalVRef");
                    this.BroadcastPropertyChangedEventForVRef_and_AllDependents();
                }
            }
        }

        /// <summary>
        /// Raises VRef and each quantity scaled by it, so bindings re-read them. The Reg03_RefLin,
        /// RS and REN setters share it, which keeps this list of names in one place.
        /// </summary>
        protected void BroadcastPropertyChangedEventForVRef_and_AllDependents()
        {
            OnPropertyChanged("VRef");
            OnPropertyChanged("CoarseOffsetAdjustVRef");
            OnPropertyChanged("OverScaleThresholdVRef");
            OnPropertyChanged("UnderScaleThresholdVRef");
            OnPropertyChanged("ZeroDACVref");
            OnPropertyChanged("VexcGain");
            OnPropertyChanged("VExc");
        }


        /// <summary>
        /// REN also changes VRef, so it shares the same broadcast as RS.
        /// </summary>
        public bool Reg03_Bit08_REN // 'REN' = 'reference enable'
        {
            get { return UtilsBitRanges.extractBit(_Reg03_RefLin, 8); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg03_RefLin, 8) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg03_RefLin, value, 8);

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("Reg03_Bit08_REN");

                    this.BroadcastPropertyChangedEventForVRef_and_AllDependents();
                }
            }
        }

        // this is/must be in mV
        internal const double LinearizationDACRange = 0.166;

        /// <summary>
        /// The low byte is sign-magnitude: bits 6..0 hold the magnitude, where 127 equals
        /// LinearizationDACRange, and bit 7 holds the sign. Example: 0x81 gives 1 * 0.166 / 127 ≈
        /// 0.001307, then negated, so about -0.001307. A byte of 0x80 reads as negative zero.
        /// </summary>
        public double LinearizationAdjust
        {
            get
            {
                byte LINEARIZE = (byte)(_Reg03_RefLin & 0xFF);
                double value = ((LINEARIZE & 0x7F) * LinearizationDACRange) / 127.0;

                if ((LINEARIZE & 0x80) == 0x80) // sign bit
                {
                    value = -value;
                }
                return value;
            }
            set
            {
                // Clamping to ±range before scaling keeps the magnitude at 127 or below, so it can
                // never spill into the sign bit.
                if (value > LinearizationDACRange)
                {
                    value = LinearizationDACRange;
                }
                else if (value < (-LinearizationDACRange))
                {
                    value = (-LinearizationDACRange);
                }

                // get the abs value of the value
                bool isNeg = (value < 0);
                // Example: -0.2 is clamped to -0.166, scales to 127, and with the sign becomes
                // 0xFF. A tiny negative value that rounds to 0 becomes 0x80.
                byte setValue = (byte)Math.Round(Math.Abs(value) * 127.0 / LinearizationDACRange);
                if (isNeg)
                {
                    setValue |= 0x80; // set the sign bit
                }

                // Only the low byte is compared and replaced. The EXS, EXEN, RS and REN bits in
                // the high byte are kept.
                if ((byte)(_Reg03_RefLin & 0xFF) != setValue)
                {
                    // The old low byte must be cleared first, or its bits would be ORed into the
                    // new code.
                    _Reg03_RefLin &= 0xFF00;
                    _Reg03_RefLin |= setValue;

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("LinearizationAdjust");
                    OnPropertyChanged("Reg03_Bit07_00_LinearizationDACSetting");
                    OnPropertyChanged("LinearizationAdjustVfb");
                    OnPropertyChanged("VExc");
                }
            }
        }

        /// <summary>
        /// Writes the raw sign-magnitude code with no clamping. It notifies LinearizationAdjust so
        /// that the decoded value is read again.
        /// </summary>
        public byte Reg03_Bit07_00_LinearizationDACSetting
        {
            get { return (byte)(_Reg03_RefLin & 0xFF); }
            set
            {
                if ((byte)(_Reg03_RefLin & 0xFF) != value)
                {
                    _Reg03_RefLin &= 0xFF00;
                    _Reg03_RefLin |= value;

                    OnPropertyChanged("Reg03_RefLin");
                    OnPropertyChanged("LinearizationAdjust");
                    OnPropertyChanged("Reg03_Bit07_00_LinearizationDACSetting");
                }
            }
        }


        //---------------------------   end Reg03 related stuff   ---------------------------




        //---------------------------   start Reg04 related stuff   ---------------------------
        private UInt16 _Reg04_GainVosCfg1;
        /// <summary>
        /// A full-word write can change all fields at once, so this setter raises every Reg04 field
        /// name and every derived value.
        /// </summary>
        public UInt16 Reg04_GainVosCfg1
        {
            get { return _Reg04_GainVosCfg1; }
            set
            {
                if (_Reg04_GainVosCfg1 != value)
                {
                    _Reg04_GainVosCfg1 = value;

                    OnPropertyChanged("Reg04_GainVosCfg1");
                    OnPropertyChanged("Reg04_Bit15_OWD");
                    OnPropertyChanged("Reg04_Bit14_12_OutputAmplifierGainSelect");
                    OnPropertyChanged("Reg04_Bit11_FEPGA_MUX_SELECT");
                    OnPropertyChanged("Reg04_Bit10_08_FrontEndPGAGainSelect");
                    OnPropertyChanged("Reg04_Bit04_00_CoarseOffsetAdjust");

                    OnPropertyChanged("CoarseOffsetAdjustVRef");
                    OnPropertyChanged("CoarseOffsetAdjust");
                    OnPropertyChanged("FrontEndPGAGain");
                    OnPropertyChanged("OutputAmplifierGain");
                    OnPropertyChanged("CoarseOffsetAdjustComboIndex");
                }
            }
        }

        /// <summary>
        /// sanityCheckValues forces this bit back to 0.
        /// </summary>
        public bool Reg04_Bit15_OWD
        {
            get { return UtilsBitRanges.extractBit(_Reg04_GainVosCfg1, 15); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg04_GainVosCfg1, 15) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, value, 15);

                    OnPropertyChanged("Reg04_GainVosCfg1");
                    OnPropertyChanged("Reg04_Bit15_OWD");
                }
            }
        }

        /// <summary>
        /// Omits the 0.0 entry for code 7, so GetClosestMatchingAmplifierGain only offers gains for
        /// codes 0 to 6.
        /// </summary>
        private static double[] OutputAmplifierGainSelectValuesAllowed = { 2.0, 2.4, 3.0, 3.6, 4.5, 6.0, 9.0 };
        /// <summary>
        /// One entry for each 3-bit code 0..7, indexed by Reg04 bits 14..12.
        /// </summary>
        internal static double[] OutputAmplifierGainSelectValues = { 2.0, 2.4, 3.0, 3.6, 4.5, 6.0, 9.0, 0.0 };

        internal static double GetClosestMatchingAmplifierGain(double gain)
        {
            return Utils.GetClosestMatch(OutputAmplifierGainSelectValuesAllowed, gain);
        }


        public double OutputAmplifierGain
        {
            get
            {
                return OutputAmplifierGainSelectValues[(UInt16)Reg04_Bit14_12_OutputAmplifierGainSelect];
            }
            set
            {
                // Example: 4.5 is at index 4, so writing it sets bit 14 and clears bits 13 and 12.
                UInt16 index = (UInt16)Utils.GetIndex(OutputAmplifierGainSelectValues, value);
                this.Reg04_Bit14_12_OutputAmplifierGainSelect = index; // <-- this if statement handles the OnPropertyChanged() and event broadcasting
            }
        }

        /// <summary>
        /// Bits 2..0 of the value are copied to register bits 14..12, one bit at a time. Any higher
        /// bits of the value are not written.
        /// </summary>
        public UInt16 Reg04_Bit14_12_OutputAmplifierGainSelect
        {
            get { return UtilsBitRanges.extractBitRange(_Reg04_GainVosCfg1, 12, 3); }
            set
            {
                if (UtilsBitRanges.extractBitRange(_Reg04_GainVosCfg1, 12, 3) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x04) == 0x04), 14);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x02) == 0x02), 13);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x01) == 0x01), 12);

                    OnPropertyChanged("Reg04_GainVosCfg1");
                    OnPropertyChanged("Reg04_Bit14_12_OutputAmplifierGainSelect");
                    OnPropertyChanged("OutputAmplifierGain");
                }
            }
        }

        public bool Reg04_Bit11_FEPGA_MUX_SELECT
        {
            get { return UtilsBitRanges.extractBit(_Reg04_GainVosCfg1, 11); }

            set
            {
                if (UtilsBitRanges.extractBit(_Reg04_GainVosCfg1, 11) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, value, 11);

                    OnPropertyChanged("Reg04_GainVosCfg1");
                    OnPropertyChanged("Reg04_Bit11_FEPGA_MUX_SELECT");
                }
            }
        }


        /// <summary>
        /// One gain for each 3-bit code in Reg04 bits 10..8, so the getter can never index past the
        /// end.
        /// </summary>
        internal static double[] FEPgaGainSelectValues = { 4.0, 8.0, 16.0, 23.27, 32.0, 42.67, 64.0, 128.0 };

        internal static double GetClosestMatchingFEPgaGain(double gain)
        {
            return Utils.GetClosestMatch(FEPgaGainSelectValues, gain);
        }

        internal static double GetClosestMatchingFEPgaGainHigherOnly(double gain)
        {
            return Utils.GetClosestMatchHigherOnly(FEPgaGainSelectValues, gain);
        }

        public double FrontEndPGAGain
        {
            get
            {
                return FEPgaGainSelectValues[(UInt16)Reg04_Bit10_08_FrontEndPGAGainSelect];
            }
            set
            {
                // Example: 32.0 is at index 4, so only bit 10 of the field is set.
                UInt16 index = (UInt16)Utils.GetIndex(FEPgaGainSelectValues, value);
                this.Reg04_Bit10_08_FrontEndPGAGainSelect = index; // <-- this if statement handles the OnPropertyChanged() and event broadcasting
            }
        }

        /// <summary>
        /// Bits 2..0 of the value map to register bits 10..8. The gain notifications come only from
        /// here.
        /// </summary>
        public UInt16 Reg04_Bit10_08_FrontEndPGAGainSelect
        {
            get { return UtilsBitRanges.extractBitRange(_Reg04_GainVosCfg1, 8, 3); }
            set
            {
                if (UtilsBitRanges.extractBitRange(_Reg04_GainVosCfg1, 8, 3) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x04) == 0x04), 10);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x02) == 0x02), 9);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x01) == 0x01), 8);

                    OnPropertyChanged("Reg04_GainVosCfg1");
                    OnPropertyChanged("Reg04_Bit10_08_FrontEndPGAGainSelect");
                    OnPropertyChanged("FrontEndPGAGain");
                }
            }
        }



        // 'Value' is in "V"
        internal const double CoarseOffsetMultiplier = 0.00085;
        // Per the datasheet, the lookup table
        internal static int[] Reg04_CoarseOffsetAdjustLookupTable = { 0, 1, 2, 3, 4, 5, 6, 7,
                                                                      7, 8,  9, 10, 11, 12, 13, 14 };


        /// <summary>
        /// Bit 4 is the sign and bits 3..0 index the lookup table, where codes 7 and 8 both mean 7
        /// steps. Example: raw 0x19 gives table[9] = 8 and the sign bit set, so -8 * 0.00085 =
        /// -0.0068 V.
        /// </summary>
        public double CoarseOffsetAdjust
        {
            get
            {
                UInt16 raw = this.Reg04_Bit04_00_CoarseOffsetAdjust;
                // Masking with 0x0F removes the sign bit, so the table index is always 0..15.
                int valueInLookupTable = Reg04_CoarseOffsetAdjustLookupTable[raw & 0x0F];
                return ((((raw & 0x10) == 0x10) ? (-1) : (1)) * valueInLookupTable * CoarseOffsetMultiplier);
            }
            set
            {
                bool isNeg = (value < 0);
                // Example: -0.0068 has a magnitude of 0.0068 / 0.00085 = 8 steps.
                int scaled = (int)Math.Round(Math.Abs(value) / CoarseOffsetMultiplier);
                // The clamp and the +1 shift below depend on the last table entry being 14. The
                // assertion stops the code if the table changes.
                int maxVal = Reg04_CoarseOffsetAdjustLookupTable[Reg04_CoarseOffsetAdjustLookupTable.Length - 1];
                Trace.Assert(maxVal == 14);
                if (scaled > maxVal)
                {
                    scaled = maxVal;
                }
                UInt16 index;
                // Step counts above 7 skip the duplicate code 8: 8 steps becomes code 9 and 14
                // steps becomes code 15. Steps 0 to 7 map to the same code.
                if (scaled > 7)
                {
                    index = (UInt16)(scaled + 1);
                }
                else
                {
                    index = (UInt16)scaled;
                }

                // In the example, code 9 with the sign bit becomes 0x19. That matches the getter.
                if (isNeg)
                {
                    index |= 0x10;
                }

                this.Reg04_Bit04_00_CoarseOffsetAdjust = index; // <-- this if statement handles the OnPropertyChanged() and event broadcasting
            }
        }

        /// <summary>
        /// Orders the 32 codes from most negative to most positive for a list. Negative codes
        /// 31..16 become indexes 0..15, so 0x1F (-14 steps) is index 0. Positive codes 0..15 become
        /// indexes 16..31.
        /// </summary>
        public int CoarseOffsetAdjustComboIndex
        {
            get
            {
                if (this.Reg04_Bit04_00_CoarseOffsetAdjust < 16)
                {
                    return (UInt16)(16 + this.Reg04_Bit04_00_CoarseOffsetAdjust);
                }
                else
                {
                    return (UInt16)(31 - this.Reg04_Bit04_00_CoarseOffsetAdjust);
                }
            }
            set
            {
                // -1 is ignored and the register stays as it is. Otherwise this setter reverses
                // the getter: indexes below 16 give codes 31 down to 16, and the rest give value -
                // 16.
                if (value == (-1))
                {
                    return;
                }
                else if (value < 16)
                {
                    this.Reg04_Bit04_00_CoarseOffsetAdjust = (UInt16)(31 - value);
                }
                else
                {
                    this.Reg04_Bit04_00_CoarseOffsetAdjust = (UInt16)(value - 16);
                }
            }
        }

        /// <summary>
        /// A 5-bit field: bit 4 is the sign and bits 3..0 are the table code. All five bits are
        /// written one at a time.
        /// </summary>
        public UInt16 Reg04_Bit04_00_CoarseOffsetAdjust
        {
            get { return UtilsBitRanges.extractBitRange(_Reg04_GainVosCfg1, 0, 5); }
            set
            {
                if (UtilsBitRanges.extractBitRange(_Reg04_GainVosCfg1, 0, 5) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x10) == 0x10), 4);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x08) == 0x08), 3);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x04) == 0x04), 2);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x02) == 0x02), 1);
                    UtilsBitRanges.setBit(ref _Reg04_GainVosCfg1, ((value & 0x01) == 0x01), 0);

                    OnPropertyChanged("Reg04_GainVosCfg1");
                    OnPropertyChanged("Reg04_Bit04_00_CoarseOffsetAdjust");
                    OnPropertyChanged("CoarseOffsetAdjust");
                    OnPropertyChanged("CoarseOffsetAdjustVRef");
                    OnPropertyChanged("CoarseOffsetAdjustComboIndex");
                }
            }
        }
        //---------------------------   end Reg04 related stuff   ---------------------------




        //---------------------------   start Reg05 related stuff   ---------------------------
        private UInt16 _Reg05_Cfg2OverUnder;
        /// <summary>
        /// A full-word write raises every Reg05 field name and every threshold value derived from
        /// it.
        /// </summary>
        public UInt16 Reg05_Cfg2OverUnder
        {
            get { return _Reg05_Cfg2OverUnder; }
            set
            {
                if (_Reg05_Cfg2OverUnder != value)
                {
                    _Reg05_Cfg2OverUnder = value;

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit13_12_CLK_CFG");
                    OnPropertyChanged("Reg05_Bit11_EXTEN");
                    OnPropertyChanged("Reg05_Bit10_INTEN");
                    OnPropertyChanged("Reg05_Bit09_EXTPOL");
                    OnPropertyChanged("Reg05_Bit08_INTPOL");
                    OnPropertyChanged("Reg05_Bit06_OUEN");
                    OnPropertyChanged("Reg05_Bit05_03_OverScaleThreshold");
                    OnPropertyChanged("Reg05_Bit02_00_UnderScaleThreshold");

                    OnPropertyChanged("OverScaleThresholdVRef");
                    OnPropertyChanged("UnderScaleThresholdVRef");
                    OnPropertyChanged("OverScaleThreshold");
                    OnPropertyChanged("UnderScaleThreshold");
                }
            }
        }

        /// <summary>
        /// The 2-bit field is cast through byte to the enum. The setter uses only bits 1..0 of the
        /// enum's byte value.
        /// </summary>
        public EnClkCfg Reg05_Bit13_12_CLK_CFG
        {
            get { return (EnClkCfg)(byte)UtilsBitRanges.extractBitRange(_Reg05_Cfg2OverUnder, 12, 2); }
            set
            {
                UInt16 uiValue = (byte)value;
                if (UtilsBitRanges.extractBitRange(_Reg05_Cfg2OverUnder, 12, 2) != uiValue)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((uiValue & 0x02) == 0x02), 13);
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((uiValue & 0x01) == 0x01), 12);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit13_12_CLK_CFG");
                }
            }
        }

        public bool Reg05_Bit11_EXTEN
        {
            get { return UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 11); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 11) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, value, 11);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit11_EXTEN");
                }
            }
        }

        public bool Reg05_Bit10_INTEN
        {
            get { return UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 10); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 10) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, value, 10);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit10_INTEN");
                }
            }
        }

        public bool Reg05_Bit09_EXTPOL
        {
            get { return UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 9); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 9) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, value, 9);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit09_EXTPOL");
                }
            }
        }

        public bool Reg05_Bit08_INTPOL
        {
            get { return UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 8); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 8) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, value, 8);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit08_INTPOL");
                }
            }
        }

        public bool Reg05_Bit06_OUEN
        {
            get { return UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 6); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg05_Cfg2OverUnder, 6) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, value, 6);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit06_OUEN");
                }
            }
        }

        /// <summary>
        /// Seven entries cover codes 0..6 of the 3-bit over-scale field. Code 7 has no entry.
        /// </summary>
        internal static double[] OverScaleThresholds = { 0.9708,
                                                         0.9610,
                                                         0.9394,
                                                         0.9160,
                                                         0.9102,
                                                         0.7324,
                                                         0.5528 };
        
        /// <summary>
        /// Code 7 has no threshold in the table and reads as NaN.
        /// </summary>
        public double OverScaleThreshold
        {
            get { return this.OverScaleThresholdIndex < OverScaleThresholds.Length ? OverScaleThresholds[this.OverScaleThresholdIndex] : double.NaN; }

            // The matched index passes through OverScaleThresholdIndex, which drops -1.
            set { this.OverScaleThresholdIndex = Utils.GetIndex(OverScaleThresholds, value); }
        }

        public int OverScaleThresholdIndex
        {
            get { return (int)(Reg05_Bit05_03_OverScaleThreshold); }
            set 
            {
                // -1 is ignored, so the stored threshold stays as it is.
                if (value == -1)
                {
                    return;
                }
                this.Reg05_Bit05_03_OverScaleThreshold = (UInt16)(value);
            }
        }

        /// <summary>
        /// Bits 2..0 of the code map to register bits 5..3.
        /// </summary>
        public UInt16 Reg05_Bit05_03_OverScaleThreshold
        {
            get { return UtilsBitRanges.extractBitRange(_Reg05_Cfg2OverUnder, 3, 3); }
            set
            {
                if (UtilsBitRanges.extractBitRange(_Reg05_Cfg2OverUnder, 3, 3) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((value & 0x04) == 0x04), 5);
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((value & 0x02) == 0x02), 4);
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((value & 0x01) == 0x01), 3);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit05_03_OverScaleThreshold");
                    OnPropertyChanged("OverScaleThresholdVRef");
                    OnPropertyChanged("OverScaleThreshold");
                    OnPropertyChanged("OverScaleThresholdIndex");
                }
            }
        }

        /// <summary>
        /// Eight entries cover every 3-bit code, so UnderScaleThreshold needs no range check,
        /// unlike the over-scale table.
        /// </summary>
        internal static double[] UnderScaleThresholds = { 0.2540,
                                                          0.2930,
                                                          0.3516,
                                                          0.3906,
                                                          0.4492,
                                                          0.5078,
                                                          0.5468,
                                                          0.6054 };

        public double UnderScaleThreshold
        {
            get { return UnderScaleThresholds[this.UnderScaleThresholdIndex]; }

            set { this.UnderScaleThresholdIndex = Utils.GetIndex(UnderScaleThresholds, value); }
        }

        public int UnderScaleThresholdIndex
        {
            get { return (int)Reg05_Bit02_00_UnderScaleThreshold; }
            set 
            { 
                // -1 is ignored, so the stored threshold stays as it is.
                if (value == -1)
                {
                    return;
                }
                this.Reg05_Bit02_00_UnderScaleThreshold = (UInt16)value; 
            }
        }

        /// <summary>
        /// Bits 2..0 of the code map to register bits 2..0.
        /// </summary>
        public UInt16 Reg05_Bit02_00_UnderScaleThreshold
        {
            get { return UtilsBitRanges.extractBitRange(_Reg05_Cfg2OverUnder, 0, 3); }
            set
            {
                if (UtilsBitRanges.extractBitRange(_Reg05_Cfg2OverUnder, 0, 3) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((value & 0x04) == 0x04), 2);
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((value & 0x02) == 0x02), 1);
                    UtilsBitRanges.setBit(ref _Reg05_Cfg2OverUnder, ((value & 0x01) == 0x01), 0);

                    OnPropertyChanged("Reg05_Cfg2OverUnder");
                    OnPropertyChanged("Reg05_Bit02_00_UnderScaleThreshold");
                    OnPropertyChanged("UnderScaleThresholdVRef");
                    OnPropertyChanged("UnderScaleThreshold");
                    OnPropertyChanged("UnderScaleThresholdIndex");
                }
            }
        }
        //---------------------------   end Reg05 related stuff   ---------------------------



        //---------------------------   start Reg06 related stuff   ---------------------------
        private UInt16 _Reg06_Cfg3;
        /// <summary>
        /// Bit 10 is copied into ContinousTemperatureConversionMode before the field notifications,
        /// so both views agree after a full-word write.
        /// </summary>
        public UInt16 Reg06_Cfg3
        {
            get { return _Reg06_Cfg3; }
            set
            {
                if (_Reg06_Cfg3 != value)
                {
                    _Reg06_Cfg3 = value;

                    ContinousTemperatureConversionMode = UtilsBitRanges.extractBit(_Reg06_Cfg3, 10);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit13_ADC2X");
                    OnPropertyChanged("Reg06_Bit12_ADCS");
                    OnPropertyChanged("Reg06_Bit11_ISEN");
                    OnPropertyChanged("Reg06_Bit10_CEN");
                    OnPropertyChanged("Reg06_Bit09_InternalTemperatureMode");
                    OnPropertyChanged("Reg06_Bit08_TempAdcInternalReferenceEnable");
                    OnPropertyChanged("Reg06_Bit07_06_TempADCReference");
                    OnPropertyChanged("Reg06_Bit05_04_TempADCInputMuxSelect");
                    OnPropertyChanged("Reg06_Bit03_02_TempADCPGAGainSelect");
                    OnPropertyChanged("Reg06_Bit01_00_TempADCResolutionSelect");
                }
            }
        }

        public bool Reg06_Bit13_ADC2X
        {
            get { return UtilsBitRanges.extractBit(_Reg06_Cfg3, 13); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg06_Cfg3, 13) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, value, 13);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit13_ADC2X");
                }
            }
        }

        public bool Reg06_Bit12_ADCS
        {
            get { return UtilsBitRanges.extractBit(_Reg06_Cfg3, 12); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg06_Cfg3, 12) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, value, 12);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit12_ADCS");
                }
            }
        }

        public bool Reg06_Bit11_ISEN
        {
            get { return UtilsBitRanges.extractBit(_Reg06_Cfg3, 11); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg06_Cfg3, 11) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, value, 11);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit11_ISEN");
                }
            }
        }

        public bool Reg06_Bit10_CEN
        {
            get { return UtilsBitRanges.extractBit(_Reg06_Cfg3, 10); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg06_Cfg3, 10) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, value, 10);

                    // Keeps the copied flag in step when only CEN is written.
                    this.ContinousTemperatureConversionMode = value;

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit10_CEN");
                }
            }
        }

        public bool Reg06_Bit09_InternalTemperatureMode
        {
            get { return UtilsBitRanges.extractBit(_Reg06_Cfg3, 9); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg06_Cfg3, 9) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, value, 9);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit09_InternalTemperatureMode");
                }
            }
        }

        public bool Reg06_Bit08_TempAdcInternalReferenceEnable
        {
            get { return UtilsBitRanges.extractBit(_Reg06_Cfg3, 8); }
            set
            {
                if (UtilsBitRanges.extractBit(_Reg06_Cfg3, 8) != value)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, value, 8);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit08_TempAdcInternalReferenceEnable");
                }
            }
        }

        /// <summary>
        /// Bits 1..0 of the enum's byte value go to register bits 7..6.
        /// </summary>
        public EnTempADCReference Reg06_Bit07_06_TempADCReference
        {
            get { return (EnTempADCReference)(byte)UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 6, 2); }
            set
            {
                UInt16 uiValue = (byte)value;
                if (UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 6, 2) != uiValue)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x02) == 0x02), 7);
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x01) == 0x01), 6);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit07_06_TempADCReference");
                }
            }
        }

        /// <summary>
        /// Bits 1..0 of the enum's byte value go to register bits 5..4.
        /// </summary>
        public EnTempADCInputMuxSelect Reg06_Bit05_04_TempADCInputMuxSelect
        {
            get { return (EnTempADCInputMuxSelect)(byte)UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 4, 2); }
            set
            {
                UInt16 uiValue = (byte)value;
                if (UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 4, 2) != uiValue)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x02) == 0x02), 5);
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x01) == 0x01), 4);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit05_04_TempADCInputMuxSelect");
                }
            }
        }

        /// <summary>
        /// Indexed by the 2-bit code in Reg06 bits 3..2.
        /// </summary>
        internal static int[] GainSelectValues = { 1, 2, 4, 8 };

        /// <summary>
        /// Shows a gain, not a code. Example: writing 4 finds index 2, so bit 3 is set and bit 2 is
        /// cleared. Reading code 2 back returns 4.
        /// </summary>
        public int Reg06_Bit03_02_TempADCPGAGainSelect
        {
            get
            {
                UInt16 selector = UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 2, 2);
                return GainSelectValues[selector];
            }
            set
            {
                UInt16 uiValue = (UInt16)Utils.GetIndex(GainSelectValues, value);
                if (UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 2, 2) != uiValue)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x02) == 0x02), 3);
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x01) == 0x01), 2);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit03_02_TempADCPGAGainSelect");
                }
            }
        }

        /// <summary>
        /// Bits 1..0 of the enum's byte value go to register bits 1..0.
        /// </summary>
        public EnTempADCResolutionSelect Reg06_Bit01_00_TempADCResolutionSelect
        {
            get { return (EnTempADCResolutionSelect)(byte)UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 0, 2); }
            set
            {
                UInt16 uiValue = (byte)value;
                if (UtilsBitRanges.extractBitRange(_Reg06_Cfg3, 0, 2) != uiValue)
                {
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x02) == 0x02), 1);
                    UtilsBitRanges.setBit(ref _Reg06_Cfg3, ((uiValue & 0x01) == 0x01), 0);

                    OnPropertyChanged("Reg06_Cfg3");
                    OnPropertyChanged("Reg06_Bit01_00_TempADCResolutionSelect");
                }
            }
        }
        //---------------------------   end Reg06 related stuff   ---------------------------

        internal static double Reg01ToZeroDACVRef(UInt16 value)
        {
            // Reads the code as a fraction of 65536. Example: 32768 gives 0.5, and code 65535
            // gives just under 1.
            return ((double)value / 65536.0);
        }

        internal static double Reg01ToZeroDACVRef(UInt16 value, double vRef)
        {
            // Example: code 32768 with vRef 2.5 gives 1.25.
            return (vRef * Reg01ToZeroDACVRef(value));
        }

        /// <summary>
        /// Clamps to 0 at or below 0 and to 65535 at or above vRef. Otherwise it computes
        /// round(value * 65536 / vRef), so 1.25 with vRef 2.5 gives 32768. Math.Min stops a value
        /// just under vRef from rounding up to 65536.
        /// </summary>
        public static UInt16 ZeroDACVRefToReg01(double value, double vRef)
        {
            double maxV = vRef;

            if (value <= 0.0)
            {
                return (0);
            }
            else if (value >= maxV)
            {
                return (65535);
            }
            else
            {
                return ((UInt16)Math.Min(65535.0, Math.Round(value * 65536.0 / vRef)));
            }
        }

        internal static double Reg02ToGainDAC(UInt16 value)
        {
            // Maps a code to the range from 1/3 (code 0) to just under 1. Example: 32768 gives (1
            // + 1) / 3 ≈ 0.6667.
            return (((1.0 + ((double)value / 65536.0) * 2.0) / 3.0));
        }

        public static UInt16 GainDACToReg02(double value)
        {
            // The lower limit 1/3 is code 0's value. The upper limit is code 65535's value, so the
            // rounding below stays within UInt16.
            if (value <= (1.0 / 3.0))
            {
                return (0);
            }
            else if (value >= (1.0 / 3.0) + ((1.0 - (1.0/65536.0)) * (2.0 / 3.0)))
            { 
                return (65535); 
            }
            else
            {
                // Reverses Reg02ToGainDAC. Example: 2/3 gives (1/3) * 1.5 * 65536 = 32768.
                return ((UInt16)Math.Round((value - (1.0 / 3.0)) * (3.0 / 2.0) * 65536.0));
            }
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to these empty methods are only compiled into
        /// callers built with DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void DisplayValuesTemperatureRelated()
        {
        }

        [Conditional("DEBUG")]
        public void DisplayValuesReg03()
        {
        }

        [Conditional("DEBUG")]
        public void DisplayValuesReg04()
        {
        }

        [Conditional("DEBUG")]
        public void DisplayValuesReg05()
        {
        }

        [Conditional("DEBUG")]
        public void DisplayValuesReg06()
        {
        }

        /// <summary>
        /// If bit 15 (OWD) of Reg04 is set, logs the word, clears the bit and logs the word again.
        /// </summary>
        protected void sanityCheckValues()
        {
            const UInt16 owd_masked = 0x8000;

            if ((this.Reg04_GainVosCfg1 & owd_masked) == (owd_masked))
            {
                Trace.WriteLine(String.Format("Reg04_GainVosCfg1 = 0x{0:X4}", Reg04_GainVosCfg1));
                // ~ promotes the UInt16 mask to int, so the unchecked cast keeps the low 16 bits,
                // 0x7FFF. Assigning through the property raises the Reg04 notifications.
                this.Reg04_GainVosCfg1 &= unchecked((UInt16)(~(owd_masked)));
                Trace.WriteLine("Forced owd to '0'");
                Trace.WriteLine(String.Format("Reg04_GainVosCfg1 = 0x{0:X4}", Reg04_GainVosCfg1));
            }
        }

    } // public abstract class ADCFrontEndShared

} // namespace WELRORA.FrontEnd
