/*
 * Builds sample temperature-coefficient lookup tables. Each table lists temperatures from -40 to
 * 30 °C in 10 degree steps and ends with an entry whose TInADCounts is 0x7fff, the
 * TempCoefficient.MarkerEndOfLookupTable value that stops CalcChecksum2 and that the formatters
 * and ToString treat as no temperature. One table holds desired gain and offset fractions and the
 * others hold raw slope factors. Temperatures become counts either at a fixed 32 counts per degree
 * or through a caller-supplied ITemperatureConverter. Every call builds a new list, so callers may
 * change it without touching later results.
 */
using System;
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.FrontEnd {
	/// <summary>
	/// Contains factory methods for creating fake example temperature coefficient lookup table lists.
	/// </summary>
	public static class TempCoefficientExamplesWithMoreResolutionTemperatureSensor {

        #region examples

        /// <summary>
        /// Example:
        /// A look-up table along a set of temperatures, given as desired
        /// gain and offset settings in front end DAC units. The offset is given
        /// relative to the given Vref.
        /// The last entry marks the end of the lookup table.
        /// </summary>
        /// <param name="VRef"></param>
        /// <returns></returns>
        public static List<TempCoefficientWithDesiredValues> GetExampleFromDesiredValues(double VRef) {
			// Desired gains stay within the range
			// TempCoefficient.GainDesiredToGainDesiredInADCount accepts, 1/3 through 0.9999898
			// inclusive, and the -40 and 0 °C entries sit exactly on those two bounds. At the top
			// bound, (0.9999898 - 1/3) * 98304 ≈ 65534.997, just under the 65535 limit. Desired
			// zero is an offset in volts divided by VRef, the ratio FormatterDesiredZeroDacVRef
			// multiplies back into volts. ZeroDesiredToZeroDesiredInADCount scales that ratio by
			// 65536, so the 2 / VRef entries reach 65536 counts and throw when VRef is 2 V or
			// less, while VRef = 2.5 gives 52428.8.
			return new List<TempCoefficientWithDesiredValues>{
                                       new TempCoefficientWithDesiredValues {
                                                                                    // Each temperature goes through the private
                                                                                    // 32-counts-per-degree helper below, not through a
                                                                                    // sensor conversion. The end entry's gain of 0 lies
                                                                                    // below the 1/3 minimum, so code that converts
                                                                                    // entries to counts must stop at the 0x7fff marker
                                                                                    // before reaching it.
                                                                                    TInADCounts = DegreesCelsiusToADCounts(-40),
                                                                                    DesiredGainDAC = 0.9999898,
                                                                                    DesiredZeroDAC = 100e-3 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(-30),
                                                                                    DesiredGainDAC = 0.9,
                                                                                    DesiredZeroDAC = 200e-3 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(-20),
                                                                                    DesiredGainDAC = 0.7,
                                                                                    DesiredZeroDAC = 1 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(-10),
                                                                                    DesiredGainDAC = 0.4,
                                                                                    DesiredZeroDAC = 1 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(0),
                                                                                    DesiredGainDAC = 1.0 / 3,
                                                                                    DesiredZeroDAC = 2 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(10),
                                                                                    DesiredGainDAC = 0.6,
                                                                                    DesiredZeroDAC = 1.5 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(20),
                                                                                    DesiredGainDAC = 0.4756,
                                                                                    DesiredZeroDAC = 1 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = DegreesCelsiusToADCounts(30),
                                                                                    DesiredGainDAC = 0.6543,
                                                                                    DesiredZeroDAC = 2 / VRef,
                                                                                },
                new TempCoefficientWithDesiredValues {
                                                                                    TInADCounts = 0x7fff,
                                                                                    DesiredGainDAC = 0,
                                                                                    DesiredZeroDAC = 0,
                                                                                },
            };
		}

		/// <summary>
		/// Example:
		/// A look-up table along a set of temperatures, given as
		/// GSlope and ZSlope settings only.
		/// The last entry marks the end of the lookup table.
		/// </summary>
		/// <returns></returns>
		public static List<TempCoefficient> GetExampleFromSlopesOnly() {
			// Slope factors are the raw 16-bit register words, so values up to 65535 appear
			// directly. CalcChecksum2 adds T, ZM and GM of each entry with wrapping ushort
			// arithmetic until it reaches the 0x7fff entry. From that entry it adds only T and ZM,
			// then stops and returns 0xffff minus the sum. It throws if that entry's ZM is not 0,
			// which is why the final entry here keeps SlopeFactorZeroDAC at 0.
			return new List<TempCoefficient>{
                new TempCoefficient {
                                         // Uses the same 32-counts-per-degree scale as the
                                         // desired-value table, so both tables share their
                                         // temperature points; for example, 10 °C becomes 320
                                         // counts in each.
                                         TInADCounts = DegreesCelsiusToADCounts(-40),
                                         SlopeFactorGainDAC = 65535,
                                         SlopeFactorZeroDAC = 1311,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(-30),
                                         SlopeFactorGainDAC = 57672,
                                         SlopeFactorZeroDAC = 1049,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(-20),
                                         SlopeFactorGainDAC = 49807,
                                         SlopeFactorZeroDAC = 8389,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(-10),
                                         SlopeFactorGainDAC = 41943,
                                         SlopeFactorZeroDAC = 0,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(0),
                                         SlopeFactorGainDAC = 60293,
                                         SlopeFactorZeroDAC = 10486,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(10),
                                         SlopeFactorGainDAC = 20972,
                                         SlopeFactorZeroDAC = 60293,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(20),
                                         SlopeFactorGainDAC = 55753,
                                         SlopeFactorZeroDAC = 60293,
                                     },
                new TempCoefficient {
                                         TInADCounts = DegreesCelsiusToADCounts(30),
                                         SlopeFactorGainDAC = 14054,
                                         SlopeFactorZeroDAC = 10486,
                                     },
                new TempCoefficient {
                                         TInADCounts = 0x7fff,
                                         SlopeFactorGainDAC = 0,
                                         SlopeFactorZeroDAC = 0,
                                     },
            };
		}
        #endregion


        /// <summary>
        /// Converts degrees Celsius to counts at a fixed 32 counts per degree with no offset term:
        /// 0 °C gives 0, 20 °C gives 640 and 30 °C gives 960. Math.Round sends halves to the even
        /// integer by default, so 0.015625 °C (0.5 counts) gives 0 while 0.046875 °C (1.5 counts)
        /// gives 2.
        /// </summary>
        private static ushort DegreesCelsiusToADCounts (double value) { return (ushort)Math.Round(32 * value); }
	};
	/// <summary>
	/// Holds a table whose temperature points follow a supplied ITemperatureConverter instead of a
	/// fixed scale.
	/// </summary>
	public static class TempCoefficientExamples { 

		/// <summary>
		/// Fills slope factors for the real points. For the 0x7fff end entry it sets the desired
		/// gain and zero to 0 and does not set the slope factors. The converter is used while
		/// building the first entry, so a null converter throws NullReferenceException before any
		/// list is returned.
		/// </summary>
		private static List<TempCoefficientWithDesiredValues> GetExample1FromSlopes (ITemperatureConverter temperatureConverter) {
			//	A look-up table along a set of temperatures, given as slope settings,
			//	with the temperatures converted by the given temperature converter.
			return new List<TempCoefficientWithDesiredValues>{
                new TempCoefficientWithDesiredValues {
                                         // The converter decides the counts. With
                                         // TemperatureConverterLinear.FromMeasuredPoints, the
                                         // points (15 °C, 12431) and (25 °C, 11662) give about
                                         // -76.9 counts per degree. Counts therefore fall as
                                         // temperature rises, and this table's counts run downward
                                         // while its Celsius values go up.
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(-40),
                                         SlopeFactorGainDAC = 65535,
                                         SlopeFactorZeroDAC = 1311,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(-30),
                                         SlopeFactorGainDAC = 49809,
                                         SlopeFactorZeroDAC = 2097,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(-20),
                                         SlopeFactorGainDAC = 34079,
                                         SlopeFactorZeroDAC = 16777,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(-10),
                                         SlopeFactorGainDAC = 18350,
                                         SlopeFactorZeroDAC = 0,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(0),
                                         SlopeFactorGainDAC = 55050,
                                         SlopeFactorZeroDAC = 20972,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(10),
                                         SlopeFactorGainDAC = 41943,
                                         SlopeFactorZeroDAC = 55050,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(20),
                                         SlopeFactorGainDAC = 45970,
                                         SlopeFactorZeroDAC = 55050,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = temperatureConverter.DegreesCelsiusToADCounts(30),
                                         SlopeFactorGainDAC = 28107,
                                         SlopeFactorZeroDAC = 20972,
                                     },
                new TempCoefficientWithDesiredValues {
                                         TInADCounts = 0x7fff,
                                         DesiredGainDAC = 0,
                                         DesiredZeroDAC = 0,
                                     },
            };
		}
	};
}
