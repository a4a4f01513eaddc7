/*
 * Represents the 128-byte EEPROM image of an ADC front end and converts it between three forms:
 * the raw byte image, an XML backup file and live register values copied from an ADCFrontEnd. The
 * image holds seven header registers and a checksum, an 18-slot temperature-coefficient table that
 * ends at the first entry whose TInADCounts is 0x7FFF, and two trailing user registers. FromBytes
 * and ReadXml both rebuild the table and then recompute TemperatureCompensationFEInEffect. ToBytes
 * and FromBytes share one layout: ToBytes writes the table checksum into the end marker's gain
 * field, and FromBytes reads it back from there to check it.
 */
namespace WELRORA.FrontEnd
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Text;
    using System.Linq;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Collections;
    using System.IO;

    using WELRORA.UtilsManaged;
    using WELRORA.SigmaInterfaces;
    using WELRORA.Wpf.ControlLibrary;

    using FrontEnd = WELRORA.FrontEnd;

    using TextBox = System.Windows.Controls.TextBox;
    using UIElement = System.Windows.UIElement;
    using XmlSchema = System.Xml.Schema.XmlSchema;

    /// <summary>
    /// Thrown by FromBytes when the image is too short, lacks the magic word, fails either
    /// checksum, or has table temperatures that decrease.
    /// </summary>
    [Serializable]
    public class ADCFrontEndEepromDataFormatException : FERelatedException
    {
        public ADCFrontEndEepromDataFormatException ()
            : base () {}
        public ADCFrontEndEepromDataFormatException (String message)
            : base (message) {}
        public ADCFrontEndEepromDataFormatException (String message, Exception inner)
            : base (message, inner) {}
        protected ADCFrontEndEepromDataFormatException (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base (info, context) {}
    }

    public class ADCFrontEndEeprom
    : ADCFrontEndShared, IXmlSerializable, IEquatable<ADCFrontEndEeprom>
    {
        /// <summary>
        /// Stored little-endian, so 'I' lands in byte 0 and 'T' in byte 1, which is the pair
        /// isValid tests for.
        /// </summary>
        private const UInt16 magicWord = (UInt16)'I'+(UInt16)'T'*256;

        /// <summary>
        /// Name of the XML root element. mkBackup writes it around WriteXml, and ReadXml finishes
        /// only when it reaches this element's end tag.
        /// </summary>
        public const String GenericRootElementName = "ADCFrontEndEeprom";

        /// <summary>
        /// When set to verbose, ToADCFrontEndEeprom traces a hex dump of every image before parsing
        /// it.
        /// </summary>
        protected static TraceSwitch tsMuCommunication = new TraceSwitch ("logMuCommunication", "");

        //reserved for page 0
        UInt16 Reg00_MagicWord;
        //user data
        UInt16 Reg01_UserData;
        UInt16 Reg02_UserData;

        //reserved for page 1
        //page 2
        private List<TempCoefficient> _tempCoefficientLookupTable;
        /// <summary>
        /// The setter compares references, so only assigning a different list recomputes the
        /// compensation flag. Adding to or editing the current list does not, which is why callers
        /// recompute the flag themselves after filling a table.
        /// </summary>
        public List<TempCoefficient> TempCoefficientLookupTable
        {
            get { return _tempCoefficientLookupTable ; }
            set { if (_tempCoefficientLookupTable != value)
                  {
                      _tempCoefficientLookupTable = value;
                      EvaluateTemperatureCompensation();
                      OnPropertyChanged("TempCoefficientLookupTable");
                  }
            }
        }

        //clock rate on page 3: not changeable
        //page 4
        //recalibration stimulus gain on page 5

        //page 6
        //user data
        UInt16 Reg62_UserData;
        UInt16 Reg63_UserData;

        private Boolean _temperatureCompensationFEInEffect;
        /// <summary>
        /// True unless the table's second entry is the 0x7FFF end marker, meaning the table holds
        /// only one real entry. The setter is private and raises a change notification only when
        /// the value actually changes.
        /// </summary>
        public Boolean TemperatureCompensationFEInEffect
        {
            get { return _temperatureCompensationFEInEffect; }
            private set
            {
                if (_temperatureCompensationFEInEffect != value)
                {
                    _temperatureCompensationFEInEffect = value;
                    OnPropertyChanged("TemperatureCompensationFEInEffect");
                }
            }
        }

        /// <summary>
        /// The default table has one real entry (zero slope 0, gain slope 1) followed by the end
        /// marker, so a new instance reports compensation as off.
        /// </summary>
        public ADCFrontEndEeprom ()
        {
            TempCoefficientLookupTable =
                       new List<TempCoefficient> {
                    new  TempCoefficient {TInADCounts = 0, SlopeFactorZeroDAC = 0, SlopeFactorGainDAC = 1},
                    new  TempCoefficient {TInADCounts = UInt16.MaxValue/2, SlopeFactorZeroDAC = 0, SlopeFactorGainDAC = 0}
                     };
            // Recomputed explicitly here even though the property setter above already ran
            // EvaluateTemperatureCompensation.
            TemperatureCompensationFEInEffect = IsTemperatureCompensationInEffect();
            // Without this, ToBytes would write 0 in place of the magic word and FromBytes would
            // reject the resulting image.
            Reg00_MagicWord = magicWord;
        }

        private void EvaluateTemperatureCompensation()
        {
            TemperatureCompensationFEInEffect = IsTemperatureCompensationInEffect();
        }

        /// <summary>
        /// determine if temperature compensation is in effect or not
        ///
        /// This should have been done on the FE itself, which complicates
        /// matters. For now we do this in C# code, and ignore the rare case
        /// when the value of TInADCounts could genuinely be equal to 0x7FFF even
        /// though we meant to denote the end of the lookup table with the magic value 0x7FFF.
        /// </summary>
        private Boolean IsTemperatureCompensationInEffect()
        {
            // A null table, or one with fewer than two entries, falls through to true. Only a
            // marker in slot 1 turns compensation off.
            if (TempCoefficientLookupTable != null &&
                      TempCoefficientLookupTable.Count >= 2 &&
                      TempCoefficientLookupTable[1].TInADCounts == UInt16.MaxValue/2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// create one ADCFrontEndEeprom from many object parameters read from the FE
        /// </summary>
        public static ADCFrontEndEeprom FromFrontEndRegisterValues (ADCFrontEnd frontend, List<TempCoefficient> tempCoefficients)
        {
            ADCFrontEndEeprom result = new ADCFrontEndEeprom ();
            // With no table supplied, the front end's current zero and gain DAC values are written
            // into entry 0 of the default one-entry table.
            if (tempCoefficients == null)
            {
                TempCoefficient toUpdate = result.TempCoefficientLookupTable[0];
                toUpdate.SlopeFactorZeroDAC = frontend.Reg01_ZeroDAC;
                toUpdate.SlopeFactorGainDAC = frontend.Reg02_GainDAC;
            }
            else
            {
                result.TempCoefficientLookupTable = tempCoefficients;
                // A supplied table of at most two entries, for example one entry plus the marker,
                // also gets entry 0 overwritten with the live DAC values. Because the list is kept
                // by reference, this also changes the caller's entry.
                if (tempCoefficients.Count <= 2)
                {
                    TempCoefficient toUpdate = result.TempCoefficientLookupTable[0];
                    toUpdate.SlopeFactorZeroDAC = frontend.Reg01_ZeroDAC;
                    toUpdate.SlopeFactorGainDAC = frontend.Reg02_GainDAC;
                }
            }

            // The four shared configuration registers are copied unchanged. The user-data
            // registers keep their defaults, except Reg00, which the constructor sets to the magic
            // word.
            result.Reg03_RefLin = frontend.Reg03_RefLin;
            result.Reg04_GainVosCfg1 = frontend.Reg04_GainVosCfg1;
            result.Reg05_Cfg2OverUnder = frontend.Reg05_Cfg2OverUnder;
            result.Reg06_Cfg3 = frontend.Reg06_Cfg3;
            // Needed because the branch taken when tempCoefficients is null edits the default
            // table in place and never runs the property setter.
            result.TemperatureCompensationFEInEffect = result.IsTemperatureCompensationInEffect();
            return result;
        }

        /// <summary>
        /// Builds the EEPROM editor control bound to this instance. The optional coefficient list
        /// is passed through unchanged.
        /// </summary>
        public UIElement GetUserControlFrontEndEeprom (IVRefProvider vRefProvider, IList<TempCoefficientWithDesiredValues> tempCoefficients = null)
        {
            return new UserControlFrontEndEeprom (this, vRefProvider, tempCoefficients);
        }

        /// <summary>
        /// Builds the full front-end editor control, passing this image, a default image for
        /// comparison and every service the control needs.
        /// </summary>
        public UIElement GetUIElementADCFrontEnd (ADCFrontEndEeprom defaultEeprom, IFrontEndCommunicator frontEndCommunicator, IImageStoreForFrontEndData imageStore,
            IForceReader forceReader, IApplyLoadProvider applyLoadProvider, INameProviderFrontEnd nameProviderFrontEnd,
            IMachineParametersSensors machineParametersSensor, FrontEndEditorParameters frontEndEditorParameters)
        {
            return new UserControlADCFrontEnd(this, defaultEeprom, frontEndCommunicator, imageStore, forceReader, applyLoadProvider,
                nameProviderFrontEnd, machineParametersSensor, frontEndEditorParameters);
        }

        /// <summary>
        /// The register sum is truncated to 16 bits before it is subtracted from 0xFFFF. For
        /// example, a sum of 0x1_0005 becomes 0x0005, which gives 0xFFFA.
        /// </summary>
        UInt16 CalcChecksum1 ()
        {
            return (UInt16)(UInt16.MaxValue -
                   (UInt16)(Reg00_MagicWord  +
                            Reg01_UserData + Reg02_UserData +
                            Reg03_RefLin + Reg04_GainVosCfg1 + Reg05_Cfg2OverUnder + Reg06_Cfg3));
        }

        /// <summary>
        /// Computed over the whole in-memory table. In the byte image this value lives in the end
        /// marker's gain field.
        /// </summary>
        UInt16 CalcChecksum2 ()
        {
            return TempCoefficient.CalcChecksum2 (TempCoefficientLookupTable);
        }

        /// <summary>
        /// Decodes an image laid out as follows: bytes 0–13 hold Reg00–Reg06, bytes 14–15 hold
        /// checksum 1, bytes 16–123 hold 18 six-byte table slots, and bytes 124–127 hold Reg62 and
        /// Reg63. Fields are assigned as they are read, so an exception leaves this instance partly
        /// overwritten.
        /// </summary>
        public void FromBytes (Byte [] bytes)
        {
            // Only a short image is rejected. With a longer array, only the first 128 bytes are
            // read.
            if (bytes.Length < 128)
            {
                throw new ADCFrontEndEepromDataFormatException (String.Format ("Image size = {0} is not correct", bytes.Length ));
            }

            Int32 i = 0;
            Reg00_MagicWord = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            // The bytes read so far are traced as a hex dump, so the content that was rejected can
            // be seen in the log.
            if (Reg00_MagicWord != magicWord)
            {
                String message = "The frontend has never been tuned (expecting magic word)";
                Trace.WriteLine (message);
                Trace.WriteLine ("Dump:");
                Trace.WriteLine (Utils.byteArray2a (bytes));
                throw new ADCFrontEndEepromDataFormatException (message);
            }

            Reg01_UserData = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            Reg02_UserData = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            Reg03_RefLin = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            Reg04_GainVosCfg1 = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            Reg05_Cfg2OverUnder = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            Reg06_Cfg3 = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            UInt16 checkSum1 = ToUInt16 (bytes, i);
            i += sizeof (Int16);

            // CalcChecksum1 reads the fields, which is why every header register has to be
            // assigned before this comparison.
            UInt16 calculatedChecksum1 = CalcChecksum1 ();

            if (checkSum1 != calculatedChecksum1)
            {
                throw new ADCFrontEndEepromDataFormatException ("Checksum 1 not correct");
            }

            Trace.Assert (i == 16);
            UInt16 beforeMagicWord = 0;
            bool appliedMagicWord = false;
            TempCoefficientLookupTable = new List<TempCoefficient>();
            // All 18 slots are always read so that the offset ends at 124. Only slots up to and
            // including the first marker are added to the table.
            for (int j = 0; j < 18; j++)
            {
                var temp = new TempCoefficient
                {
                        TInADCounts = ToUInt16 (bytes, i), SlopeFactorZeroDAC = ToUInt16 (bytes, i + 2),
                        SlopeFactorGainDAC = ToUInt16 (bytes, i + 4)
                };
                if (!appliedMagicWord)
                {
                    TempCoefficientLookupTable.Add(temp);
                }
                // The marker's gain field holds the stored checksum 2, not a slope.
                if (temp.TInADCounts == UInt16.MaxValue/2)
                {
                    beforeMagicWord = temp.SlopeFactorGainDAC;
                    appliedMagicWord = true;
                }
                else if (!appliedMagicWord && j > 0)
                {
                    // Slots before the marker must be in non-decreasing temperature order. For
                    // example, readings of 100 and then 90 in slots 0 and 1 throw with "1nd".
                    if (temp.TInADCounts < TempCoefficientLookupTable[j-1].TInADCounts)
                    {
                        throw new ADCFrontEndEepromDataFormatException (String.Format ("Temperature of {0}{1} entry in lookup table < temperature of previous entry",
                            j, j==1? "nd":"th"));
                    }
                }

                // Each slot is three little-endian words, which is 6 bytes.
                i += 3*sizeof(UInt16);
            }

            // Needed because the table was filled with Add after the setter had already run on the
            // empty list.
            TemperatureCompensationFEInEffect = IsTemperatureCompensationInEffect();

            Trace.Assert (i == 16+3*2*18);//16 bytes header followed by 18 entries, three wordwise entries of two bytes each.
            UInt16 calculatedChecksum2 = CalcChecksum2 ();

            // If no slot carries the marker, beforeMagicWord stays 0, and the check passes only
            // when the calculated checksum is also 0.
            if (beforeMagicWord != calculatedChecksum2)
            {
                throw new ADCFrontEndEepromDataFormatException ("Checksum 2 not correct");
            }

            // These are word offsets 62 and 63 (bytes 124 and 126), which is where the field names
            // come from.
            Reg62_UserData = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            Reg63_UserData = ToUInt16 (bytes, i);
            i += sizeof (UInt16);

            return;
        }

        /// <summary>
        /// Produces exactly the layout that FromBytes parses, with unused table slots filled with
        /// zeros and checksum 1 computed from the current register fields.
        /// </summary>
        public Byte [] ToBytes ()
        {
            Byte [] bytes = new Byte[128];
            // A new array already holds zeros, so this clear sets no byte that was not zero
            // before.
            Clear(bytes);

            // Runs before anything is encoded, so a failing check leaves no partial image.
            sanityCheckValues();

            Int32 i = 0;
            Array.Copy (ToBytes (Reg00_MagicWord), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg01_UserData), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg02_UserData), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg03_RefLin), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg04_GainVosCfg1), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg05_Cfg2OverUnder), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg06_Cfg3), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            // 0xFFFF minus (register 0x00 + register 0x01 + register 0x02 +
            // register 0x03 + register 0x04 + register 0x05 + register 0x06)
            Array.Copy (ToBytes (CalcChecksum1 ()), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Trace.Assert (i == 16);
            Int32 tableLengthAccumulated = 0;
            // Writes every entry in the list, including any that come after a marker. Each entry
            // moves the offset by 6 bytes.
            for (; tableLengthAccumulated < TempCoefficientLookupTable.Count; tableLengthAccumulated++)
            {
                TempCoefficient coefficient = TempCoefficientLookupTable[tableLengthAccumulated];

                Array.Copy (ToBytes (coefficient.TInADCounts), 0, bytes, i, sizeof (UInt16));
                i += sizeof (Int16);
                Array.Copy (ToBytes (coefficient.SlopeFactorZeroDAC), 0, bytes, i, sizeof (UInt16));
                i += sizeof (Int16);

                // The checksum is stored into the entry object itself, so after ToBytes the
                // in-memory marker's gain field holds checksum 2.
                if (coefficient.TInADCounts == UInt16.MaxValue/2)
                {
                    UInt16 checkSum2 = CalcChecksum2 ();
                    coefficient.SlopeFactorGainDAC = (UInt16)checkSum2;
                }
                Array.Copy (ToBytes (coefficient.SlopeFactorGainDAC), 0, bytes, i, sizeof (UInt16));
                i += sizeof (Int16);
            }

            // Recomputed here because table entries may have been changed without the setter
            // running.
            TemperatureCompensationFEInEffect = IsTemperatureCompensationInEffect();
            // Pads the table with all-zero slots up to 18, so the trailing user registers always
            // start at byte 124.
            for (; tableLengthAccumulated < 18; tableLengthAccumulated++)
            {
                Array.Copy (ToBytes ((UInt16)0x0000), 0, bytes, i, sizeof (UInt16));
                i += sizeof (Int16);
                Array.Copy (ToBytes ((UInt16)0x0000), 0, bytes, i, sizeof (UInt16));
                i += sizeof (Int16);
                Array.Copy (ToBytes ((UInt16)0x0000), 0, bytes, i, sizeof (UInt16));
                i += sizeof (Int16);
            }

            Trace.Assert (i == 16+3*2*18);//16 bytes header followed by 18 entries, three wordwise entries of two bytes each.

            Array.Copy (ToBytes (Reg62_UserData), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            Array.Copy (ToBytes (Reg63_UserData), 0, bytes, i, sizeof (UInt16));
            i += sizeof (Int16);

            // Reg63 ends at byte 128, which fills the array exactly.
            Trace.Assert (i == bytes.Length);

            return bytes;
        }

        /// <summary>
        /// Sets every byte of the array to zero. A zero-length array is left untouched.
        /// </summary>
        static void Clear (Byte [] bytes)
        {
            for (Int32 i = 0; i < bytes.Length; i++)
            {
                bytes [i] = 0;
            }
        }

        /// <summary>
        /// Creates a fresh instance and fills it with FromBytes, so any format exception from
        /// FromBytes reaches the caller. The optional verbose dump is written before parsing
        /// starts.
        /// </summary>
        public static ADCFrontEndEeprom ToADCFrontEndEeprom (Byte [] bytes)
        {
            if (tsMuCommunication.TraceVerbose)
            {
			Trace.WriteLine ("About to parse as FrontEnd data:");
			Trace.WriteLine (Utils.byteArray2a (bytes));
            }
            ADCFrontEndEeprom eeprom = new ADCFrontEndEeprom ();
            eeprom.FromBytes (bytes);
            return eeprom;
        }

        /// <summary>
        /// Little-endian: the byte at i is the low half and the byte at i+1 is the high half. For
        /// example, 0x34 followed by 0x12 gives 0x1234. The increments change only the local copy
        /// of i.
        /// </summary>
        static internal UInt16 ToUInt16 (Byte [] bytes, Int32 i)
        {
            return (UInt16)(bytes [i++] + (bytes [i++] << 8));
        }

        /// <summary>
        /// Splits a word into its low byte and then its high byte, the inverse of ToUInt16.
        /// </summary>
        static Byte [] ToBytes (UInt16 value)
        {
            Byte [] result =
            {
                 (Byte)(value),
                 (Byte)(value  >> 8)
            };

            return result;
        }

        /// <summary>
        /// fairly lax check: only the image size and the magic word "IT"
        /// at the start of the image are verified.
        /// </summary>
        public static Boolean isValid (Byte [] bytes)
        {
            // Requires exactly 128 bytes, unlike FromBytes, which also accepts longer arrays.
            if (bytes.Length != 128)
            {
                return false;
            }

            if (bytes [1] == 'T' && bytes [0] == 'I')
            {
                Trace.WriteLine ("Frontend data valid");
                return true;
            }

            Trace.WriteLine ("Frontend data invalid");
            return false;
        }

        /// <summary>
        /// IXmlSerializable member. No schema is provided.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads elements until the end tag of the root element. Register values are hexadecimal
        /// text without a 0x prefix, parsed with the invariant culture. If that end tag is never
        /// reached, the table and the flag keep their previous values.
        /// </summary>
        public void ReadXml (XmlReader reader)
        {
            // Reader knows how to access everything !
            List<TempCoefficient> temporaryStore = new List<TempCoefficient>();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            // The root element and the table wrapper carry no values. Their child
                            // elements are handled as the reader reaches them.
                            case GenericRootElementName:
                                break;
                            case "TempCoefficientLookupTable":
                                break;
                            case "Reg00_MagicWord":
                                Reg00_MagicWord = UInt16.Parse (reader.ReadString (),
                                                                System.Globalization.NumberStyles.AllowHexSpecifier,
                                                                System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg01_UserData":
                                Reg01_UserData = UInt16.Parse (reader.ReadString (),
                                                               System.Globalization.NumberStyles.AllowHexSpecifier,
                                                               System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg02_UserData":
                                Reg02_UserData = UInt16.Parse (reader.ReadString (),
                                                               System.Globalization.NumberStyles.AllowHexSpecifier,
                                                               System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg03_RefLin":
                                Reg03_RefLin = UInt16.Parse (reader.ReadString (),
                                                             System.Globalization.NumberStyles.AllowHexSpecifier,
                                                             System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg04_GainVosCfg1":
                                Reg04_GainVosCfg1 = UInt16.Parse (reader.ReadString (),
                                                                  System.Globalization.NumberStyles.AllowHexSpecifier,
                                                                  System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg05_Cfg2OverUnder":
                                Reg05_Cfg2OverUnder = UInt16.Parse (reader.ReadString (),
                                                                    System.Globalization.NumberStyles.AllowHexSpecifier,
                                                                    System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg06_Cfg3":
                                Reg06_Cfg3 = UInt16.Parse (reader.ReadString (),
                                                           System.Globalization.NumberStyles.AllowHexSpecifier,
                                                           System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            // Each T0 element starts a new pending entry.
                            case "T0":
                                TempCoefficient tempCoefficient = new TempCoefficient();
                                temporaryStore.Add(tempCoefficient);
                                tempCoefficient.TInADCounts = UInt16.Parse (reader.ReadString (),
                                  System.Globalization.NumberStyles.AllowHexSpecifier,
                                  System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            // Z0 and G0 always fill entry 0, so at least one T0 must come before
                            // them, or indexing the empty list throws.
                            case "Z0":
                                temporaryStore[0].SlopeFactorZeroDAC = UInt16.Parse (reader.ReadString (),
                                    System.Globalization.NumberStyles.AllowHexSpecifier,
                                    System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "G0":
                                temporaryStore[0].SlopeFactorGainDAC = UInt16.Parse (reader.ReadString (),
                                    System.Globalization.NumberStyles.AllowHexSpecifier,
                                    System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            // The element's content is parsed by TempCoefficient.ReadXml. The size
                            // check runs before the entry is added.
                            case "TempCoefficient":
                                TempCoefficient next = new TempCoefficient();
                                next.ReadXml(reader);
                                if (temporaryStore.Count > 18)
                                {
                                    throw new WELRORAApplicationException(string.Format("Front end's table with temperature coefiicients cannot contain more than {0} entries",
                                        18));
                                }
                                temporaryStore.Add(next);
                                break;
                            case "Reg62_UserData":
                                Reg62_UserData = UInt16.Parse(reader.ReadString(),
                                                               System.Globalization.NumberStyles.AllowHexSpecifier,
                                                               System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Reg63_UserData":
                                Reg63_UserData = UInt16.Parse(reader.ReadString(),
                                                               System.Globalization.NumberStyles.AllowHexSpecifier,
                                                               System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            // Any element name not listed above causes the whole file to be
                            // rejected.
                            default:
                                {
                                    throw new FERelatedException (
                                        string.Format ("This file is not a valid FE configuration file since it "+
                                            "contains an element named '{0}', which is not what we expect",
                                            reader.Name));
                                }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == GenericRootElementName)
                        {
                            //initialize lookup table
                            TempCoefficientLookupTable = new List<TempCoefficient>();
                            // Each entry is wrapped as a TempCoefficientWithDesiredValues. Copying
                            // stops after the first 0x7FFF marker, so entries after it are
                            // dropped.
                            foreach (TempCoefficient temp in temporaryStore)
                            {
                                TempCoefficientLookupTable.Add(new TempCoefficientWithDesiredValues(temp));
                                if (temp.TInADCounts == UInt16.MaxValue/2)
                                {
                                    break;
                                }
                            }

                            // Needed because the Add calls above do not go through the property
                            // setter.
                            TemperatureCompensationFEInEffect = IsTemperatureCompensationInEffect();
                            return;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Writes register elements as hexadecimal and table entries up to and including the first
        /// marker, without a root element. mkBackup supplies the root element that ReadXml needs in
        /// order to finish.
        /// </summary>
        public void WriteXml (XmlWriter writer)
        {
            writer.WriteElementString ("Reg00_MagicWord", Reg00_MagicWord.ToString (hexFormat));
            writer.WriteElementString ("Reg01_UserData", Reg01_UserData.ToString (hexFormat));
            writer.WriteElementString ("Reg02_UserData", Reg02_UserData.ToString (hexFormat));
            writer.WriteElementString ("Reg03_RefLin", Reg03_RefLin.ToString (hexFormat));
            writer.WriteElementString ("Reg04_GainVosCfg1", Reg04_GainVosCfg1.ToString (hexFormat));
            writer.WriteElementString ("Reg05_Cfg2OverUnder", Reg05_Cfg2OverUnder.ToString (hexFormat));
            writer.WriteElementString ("Reg06_Cfg3", Reg06_Cfg3.ToString (hexFormat));
            // The wrapper element is written even when the table is empty. ReadXml ignores it and
            // reads only its TempCoefficient children.
            writer.WriteStartElement("TempCoefficientLookupTable");
            foreach (TempCoefficient tc in TempCoefficientLookupTable)
            {
                writer.WriteStartElement("TempCoefficient");
                    tc.WriteXml (writer);
                writer.WriteEndElement();
                if (tc.TInADCounts == UInt16.MaxValue/2)
                {
                    break;
                }
            }

            writer.WriteEndElement();
            writer.WriteElementString("Reg62_UserData", Reg62_UserData.ToString(hexFormat));
            writer.WriteElementString("Reg63_UserData", Reg63_UserData.ToString(hexFormat));
        }
        #region IEquatable members

        /// <summary>
        /// Compares every register and the table contents. TemperatureCompensationFEInEffect is not
        /// compared because it is derived from the table.
        /// </summary>
        public bool Equals(ADCFrontEndEeprom other)
        {
            if (Reg00_MagicWord != other.Reg00_MagicWord
                || Reg01_UserData != other.Reg01_UserData
                || Reg02_UserData != other.Reg02_UserData
                || Reg03_RefLin != other.Reg03_RefLin
                || Reg04_GainVosCfg1 != other.Reg04_GainVosCfg1
                || Reg05_Cfg2OverUnder != other.Reg05_Cfg2OverUnder
                || Reg06_Cfg3 != other.Reg06_Cfg3
                || !Utils.CompareLists(TempCoefficientLookupTable, other.TempCoefficientLookupTable)
                || Reg62_UserData != other.Reg62_UserData
                || Reg63_UserData != other.Reg63_UserData)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Object overrides

        /// <summary>
        /// Any object that is not an ADCFrontEndEeprom, including null, compares as unequal.
        /// </summary>
        public override bool Equals(object other)
        {
            if (! (other is ADCFrontEndEeprom))
            {
                return false;
            }
            return Equals((ADCFrontEndEeprom)other);
        }

        /// <summary>
        /// Combines the same fields that Equals compares using XOR, so equal images give equal
        /// hashes. XOR ignores order, so swapping two table entries gives the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            Int32 hash = Reg00_MagicWord.GetHashCode();

            hash ^= Reg01_UserData.GetHashCode();

            hash ^= Reg02_UserData.GetHashCode();

            hash ^= Reg03_RefLin.GetHashCode();

            hash ^= Reg04_GainVosCfg1.GetHashCode();

            hash ^= Reg05_Cfg2OverUnder.GetHashCode();

            hash ^= Reg06_Cfg3.GetHashCode();

            if (TempCoefficientLookupTable != null)
            {
                foreach (var coefficient in TempCoefficientLookupTable)
                {
                    hash ^= coefficient.GetHashCode();
                }
            }

            hash ^= Reg62_UserData.GetHashCode();

            hash ^= Reg63_UserData.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Registers are shown as four-digit hexadecimal values. The table text is followed by a
        /// line break, and then the trailing user registers are appended.
        /// </summary>
        public override String ToString()
        {
            StringBuilder internalValues = new StringBuilder();

            internalValues.AppendFormat("Reg00_MagicWord=0x{0:X4}; ", Reg00_MagicWord);
            internalValues.AppendFormat("Reg01_UserData=0x{0:X4}; ", Reg01_UserData);
            internalValues.AppendFormat("Reg02_UserData=0x{0:X4}; ", Reg02_UserData);
            internalValues.AppendFormat("Reg03=0x{0:X4}; ", Reg03_RefLin);
            internalValues.AppendFormat("Reg04=0x{0:X4}; ", Reg04_GainVosCfg1);
            internalValues.AppendFormat("Reg05=0x{0:X4}; ", Reg05_Cfg2OverUnder);
            internalValues.AppendFormat("Reg06=0x{0:X4}; ", Reg06_Cfg3);

            if (TempCoefficientLookupTable != null)
            {
                internalValues.AppendLine(TempCoefficient.ToString(TempCoefficientLookupTable));
            }

            internalValues.AppendFormat("Reg62_UserData=0x{0:X4}; ", Reg62_UserData);
            internalValues.AppendFormat("Reg63_UserData=0x{0:X4}", Reg63_UserData);

            return internalValues.ToString();
        }
        #endregion

        /// <summary>
        /// Writes this image to fileName as XML, reporting progress with only the file name before
        /// and after the write.
        /// </summary>
        public void mkBackup (String fileName)
        {
            Utils.ReportProgress(String.Format("Backing up frontend registers to '{0}'", Path.GetFileName(fileName)));
            // Write the output file
            using (XmlWriter writer = XmlWriter.Create(fileName, Utils.MyXmlWriterSettings))
            {
                // The root element is written here because WriteXml writes only the content inside
                // it.
                writer.WriteStartElement(GenericRootElementName);
                // Serialize our object
                WriteXml(writer);
                writer.WriteEndElement();
            }
            Utils.ReportProgress(String.Format("Frontend registers have been backed up to '{0}'", Path.GetFileName(fileName)));
        }
    }
}
