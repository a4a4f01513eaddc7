using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.FrontEnd {


	/// <summary>
	/// Short for Temperature Coefficient
	/// One line of the Look-Up table describing how the adjustments in gain A and offset Z
	/// applied in the AD converter's front end must be changed as a function of
	/// the ambient temperature.
	/// </summary>
	public class TempCoefficient : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<TempCoefficient> {

		/// <summary>
		/// Upper limit on the number of entries in one lookup table.
		/// </summary>
		internal const int maxNrOfTempCoefficients = 18;

		#region ADC Register values

		ushort _tInADCounts;
		/// <summary>
		/// THe value of the Temp ADC at which the gain and offset should be adjusted by SlopeZeroDAC and SlopeGainDAC.
		/// A value of 32767 indicates that this is the last value in the lookup table.
		/// </summary>
		public ushort TInADCounts {
			get { return _tInADCounts; }
			set {
				if (_tInADCounts != value) {
					_tInADCounts = value;
					OnPropertyChanged(nameof(TInADCounts));
				}
			}
		}

		/// <summary>
		/// The Zero DAC value will be adjusted by the product of this value
		/// and the Temp ADC measurement above the reference value TInADCounts.
		/// </summary>
		ushort _slopeFactorZeroDAC;
		public ushort SlopeFactorZeroDAC {
			get { return _slopeFactorZeroDAC; }
			set {
				if (_slopeFactorZeroDAC != value) {
					_slopeFactorZeroDAC = value;
					OnPropertyChanged(nameof(SlopeFactorZeroDAC));
				}
			}
		}

		/// <summary>
		/// The Gain DAC value will be adjusted by the product of this value
		/// and the Temp ADC measurement above the reference value TInADCounts.
		/// </summary>
		ushort _slopeFactorGainDAC;
		public ushort SlopeFactorGainDAC {
			get { return _slopeFactorGainDAC; }
			set {
				if (_slopeFactorGainDAC != value) {
					_slopeFactorGainDAC = value;
					OnPropertyChanged(nameof(SlopeFactorGainDAC));
				}
			}
		}
		#endregion


		/// <summary>
		/// A TInADCounts value equal to this marks the last entry of the table.
		/// </summary>
		public const ushort MarkerEndOfLookupTable = 0x7fff;

		private const string reconfigureWarning = "The Temp ADC must be reconfigured for lower resolution or the number of points in the Lookup Table must be increased to bring the slopes within the front end computation region.";

		/// <summary>
		/// Upper bound that GainDesiredToGainDesiredInADCount accepts for a desired gain DAC value.
		/// </summary>
		public const double MaxDesiredGainDac = 0.9999898;


		public TempCoefficient () {
		}

		public TempCoefficient (TempCoefficient p) {
			TInADCounts = p.TInADCounts;
			SlopeFactorZeroDAC = p.SlopeFactorZeroDAC;
			SlopeFactorGainDAC = p.SlopeFactorGainDAC;
		}

		/// <summary>
		/// Default first entry of the lookup table:
		/// TInADCounts = 0, SlopeFactorGainDAC = 1 and SlopeFactorZeroDAC = 0.
		/// </summary>
		public static TempCoefficient defaultEntry0 =>
			new TempCoefficient { TInADCounts = 0, SlopeFactorGainDAC = 1, SlopeFactorZeroDAC = 0 };



		#region IXmlSerializable
		// required by XML serialization of structured Classes with element names in 
		// an order different from the order of the element names as defined in the
		// class definition.
		public XmlSchema GetSchema() {
			return null;
		}

        public void ReadXml(XmlReader reader) {
			// Deserialization
		    while (reader.Read()) {
                switch (reader.NodeType) {
                    case XmlNodeType.Element:
                        switch (reader.Name) {
                            case "T":
                                // Values are stored as hexadecimal without a 0x prefix, matching
                                // the X4 format written by WriteXml.
                                TInADCounts = ushort.Parse(reader.ReadString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                                break;
                            case "ZM":
                                SlopeFactorZeroDAC = ushort.Parse(reader.ReadString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                                break;
                            case "GM":
                                SlopeFactorGainDAC = ushort.Parse(reader.ReadString(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    // Reading stops at the first end element, which closes this entry's own
                    // element, so later entries are left unread.
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// Writes four-digit upper-case hex, for example 0x0280 becomes "0280".
        /// </summary>
        public void WriteXml(XmlWriter writer) {
			// Serialize Temperature co-efficients.
            writer.WriteElementString("T", TInADCounts.ToString("X4"));
            writer.WriteElementString("ZM", SlopeFactorZeroDAC.ToString("X4"));
            writer.WriteElementString("GM", SlopeFactorGainDAC.ToString("X4"));
        }
        
        // value equality
        public bool Equals (TempCoefficient other) {
            return this.TInADCounts == other.TInADCounts
                   && this.SlopeFactorZeroDAC == other.SlopeFactorZeroDAC
                   && this.SlopeFactorGainDAC == other.SlopeFactorGainDAC;
        }

        public override bool Equals(object other) {
            if(!(other is TempCoefficient)) {
                return false;
            } else {
                return this.Equals((TempCoefficient)other);
            }
        }

        // needed to compile successfully, otherwise you get a "warning CS0659: TempCoefficient overrides Object.Equals(object o) but does not override Object.GetHashCode()"
        public override int GetHashCode() {
            // Combines the same three fields that Equals compares, so equal entries always hash
            // alike.
            return TInADCounts.GetHashCode() ^ SlopeFactorZeroDAC.GetHashCode() ^ SlopeFactorGainDAC.GetHashCode();
        }

        public override string ToString() {
		return ToString((ITemperatureConverter)null);
        }

        public string ToString(ITemperatureConverter temperatureConverter) {
            // The end marker carries no temperature, so "-" is printed instead of a converted
            // value.
            if (TInADCounts == MarkerEndOfLookupTable) {
                return string.Format(CultureInfo.InvariantCulture,
                    "T = 0x{0:X4} = {1,-8}     , SlopeFactorZeroDAC = 0x{2:X4}, SlopeFactorGainDAC = 0x{3:X4}",
                    TInADCounts,
                    "-",
                    SlopeFactorZeroDAC,
                    SlopeFactorGainDAC);
            } else {
                double adccountsToDegreesCelsius;
                if (temperatureConverter != null) {
                    adccountsToDegreesCelsius = temperatureConverter.ADCountsToDegreesCelsius(TInADCounts);
                } else {
                    // Without a converter the temperature is shown as 0.00 °C.
                    adccountsToDegreesCelsius = 0;
                }

                return string.Format(CultureInfo.InvariantCulture,
                    "T = 0x{0:X4} = {1,8:F2} [°C], SlopeFactorZeroDAC = 0x{2:X4}, SlopeFactorGainDAC = 0x{3:X4}",
                    TInADCounts,
                    adccountsToDegreesCelsius,
                    SlopeFactorZeroDAC,
                    SlopeFactorGainDAC);
            }
        }

        public static string ToString(IEnumerable<TempCoefficient> tempCoefficients) {
            var sb = new StringBuilder();
            int n = 0;
            foreach(TempCoefficient tc in tempCoefficients) {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0,2}: {1}", n++, tc.ToString()));
            }
            return sb.ToString();
        }
        #endregion

        protected static bool isInitialized (TempCoefficient tc0) {
			// An entry is considered initialised as soon as it differs from the default first
			// entry in any field.
			return !tc0.Equals(defaultEntry0);
        }


        protected static void AssertSanity<T> (IList<T> @in) where T : TempCoefficient {
		}




		/// <summary>
		/// Calculate gain as DAC Counts
		/// </summary>
		/// <param name="desiredGainDAC"></param>
		/// <returns></returns>
		protected static double GainDesiredToGainDesiredInADCount (double desiredGainDAC) {

			// DAC Counts for gain
			const double gainMin = 1.0 / 3.0;
			
			if (desiredGainDAC < gainMin) {
                throw new ADCFrontEndEepromPreparationException(string.Format(CultureInfo.InvariantCulture, "desiredGainDAC = {0} < 1.0 / 3.0", desiredGainDAC));
			}
			if (desiredGainDAC > MaxDesiredGainDac) { /* 0.9999898 */
                throw new ADCFrontEndEepromPreparationException(string.Format(CultureInfo.InvariantCulture, "desiredGainDAC = {0} > {1:F7}", desiredGainDAC, MaxDesiredGainDac));
            }

            // Maps the range 1/3 to 1 onto DAC counts at 98304 counts per unit. For example, 0.5
            // gives (0.5 - 1/3) * 98304 = 16384.
            double gAsDACCounts = (desiredGainDAC - gainMin) * 98304.0;  // g = 49152.0 * 2.0 * (desiredGainDAC - G0);
			if (gAsDACCounts < 0) {
                throw new ADCFrontEndEepromPreparationException(string.Format(CultureInfo.InvariantCulture, "g  = {0} < 0 [AD Counts] (desiredGainDAC = {1})", gAsDACCounts, desiredGainDAC));
			}
			// Checks that the result fits a 16-bit register.
			if (gAsDACCounts > 0xffff) {
                throw new ADCFrontEndEepromPreparationException(string.Format(CultureInfo.InvariantCulture, "g = {0} > 65535 [AD Counts] (desiredGainDAC = {1}). ", gAsDACCounts, desiredGainDAC) + reconfigureWarning);
			}
			return gAsDACCounts;
		}

		protected static double GainDesiredInADCountToGainDesired (double desiredGainDACInADCounts) {
			// DAC Counts for gain
			const double gainMin = 1.0 / 3.0;
			const double dacCountsPerVolt = 98304.0;

			// Inverse of GainDesiredToGainDesiredInADCount: 16384 counts give 16384 / 98304 + 1/3
			// = 0.5.
			return desiredGainDACInADCounts / dacCountsPerVolt + gainMin;
        }

        /// <summary>
        /// Calculate zero offset as DAC Counts
        /// </summary>
        /// <param name="desiredZeroDAC"></param>
        /// <returns></returns>
        protected static double ZeroDesiredToZeroDesiredInADCount(double desiredZeroDAC) {
			// DAC Counts for offset
			const double dacCountsPerVolt = 65536.0;

			// For example, a desired zero of 0.25 (relative to VRef) gives 16384 counts. Negative
			// values, or values of 1.0 and above, exceed the 16-bit range and throw.
			double zAsDACCounts = desiredZeroDAC * dacCountsPerVolt;
			if (zAsDACCounts < 0) {
                throw new ADCFrontEndEepromPreparationException(string.Format(CultureInfo.InvariantCulture, "z = {0} < 0 [AD Counts] (desiredZeroDAC = {1})", zAsDACCounts, desiredZeroDAC));
			}
			if (zAsDACCounts > 0xffff) {
                throw new ADCFrontEndEepromPreparationException(string.Format(CultureInfo.InvariantCulture, "z = {0} > 65535 [AD Counts] (desiredZeroDAC = {1}). ", zAsDACCounts, desiredZeroDAC) + reconfigureWarning);
			}

			return zAsDACCounts;
        }

        protected static double ZeroDesiredInADCountToZeroDesired(double desiredZeroDACInADCounts) {
            // DAC Counts for offset
            const double dacCountsPerVolt = 65536.0;

			return desiredZeroDACInADCounts / dacCountsPerVolt;
        }

        protected static double GetZSlope(double deltaZ, double deltaT) {
			// The zero offset slope for points i and i+1 is given by:
			// ZSloper = 256 * (Z_i+1 - Z_i) / (T_i+1 - T_i),
			// and must fit into the Int16 range.
			double ZSloper = 256.0 * deltaZ / deltaT;
			if (ZSloper < (double)Int16.MinValue) {
                throw new ADCFrontEndEepromPreparationException("ZSlope < Int16.MinValue. The Temp ADC must be reconfigured for lower resolution or the number of points in the Lookup Table must be increased to bring the slopes within the front end computation region.");
			}
			if (ZSloper > (double)Int16.MaxValue) {
                throw new ADCFrontEndEepromPreparationException("ZSlope > Int16.MaxValue. The Temp ADC must be reconfigured for lower resolution or the number of points in the Lookup Table must be increased to bring the slopes within the front end computation region.");
			}
			return ZSloper;
        }

		protected static double GetGSlope(double deltaG, double deltaT) {
			// Local first order model between (T_i, G_i), and (T_i+1, G_i+1):
			//	G = G_i + ((T - T_i) * (G_i+1 - G_i) / (T_i+1 - T_i));
			//	The gain slope for points i and i+1 is given by:
			//	GSlopeR = 256 * (G_i+1 - G_i) / (T_i+1 - T_i),
			//	and must fit into the Int16 range.
			double GSloper = 256.0 * deltaG / deltaT;
			if (GSloper < (double)Int16.MinValue) {
                throw new ADCFrontEndEepromPreparationException("GSlope < Int16.MinValue. The Temp ADC must be reconfigured for lower resolution or the number of points in the Lookup Table must be increased to bring the slopes within the front end computation region.");
			}
			if (GSloper > (double)Int16.MaxValue) {
                throw new ADCFrontEndEepromPreparationException("GSlope > Int16.MaxValue. The Temp ADC must be reconfigured for lower resolution or the number of points in the Lookup Table must be increased to bring the slopes within the front end computation region.");
			}
			return GSloper;
        }


		/// <summary>
		/// Returns the value that, added to the 16-bit sum of the table words, gives 0xffff.
		/// </summary>
		internal static ushort CalcChecksum2<T> (IEnumerable<T> tempCoefficients) where T : TempCoefficient {
			// The ushort additions wrap modulo 65536, as a 16-bit device sum would.
			ushort Sum = 0;
			foreach (T LUentry in tempCoefficients) {
				Sum += LUentry.TInADCounts;
				Sum += LUentry.SlopeFactorZeroDAC;
				// The end marker's gain field is left out of the sum, and summing stops at the
				// marker, so any entries after it are ignored.
				if (LUentry.TInADCounts != 0x7fff) {
					Sum += LUentry.SlopeFactorGainDAC;
				} else {
					if (LUentry.SlopeFactorZeroDAC != 0) {
						throw new ADCFrontEndEepromDataFormatException("ZM should be 0 for last temperature coefficient");
					}
					break;
				}
			}
			// For example, a wrapped sum of 0x1234 gives a checksum of 0xEDCB.
			return (ushort)(0xffff - Sum);
		}
	};



}
