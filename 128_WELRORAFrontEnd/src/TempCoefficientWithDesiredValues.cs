/*
 * Builds and maintains a temperature-compensation table in which each entry carries a temperature
 * in AD counts, the slope factors inherited from the base type, and desired gain and zero DAC
 * values held both in DAC units and in AD counts. InsertEntry adds or replaces an entry by signed
 * temperature and then calls CalculateSlopesInADCounts, which turns each desired value into a
 * rounded slope from the previous entry. ReconstructDesiredGainAndZero runs the same chain
 * backwards, rebuilding desired values from stored slopes, and is used when a base-type list is
 * converted into this type. The last list entry is left out of both loops, and InsertEntry writes
 * a checksum into it at the end. The string helpers format single entries or whole tables for
 * tracing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Diagnostics;

namespace WELRORA.FrontEnd
{
    /// <summary>
    /// Adds the desired gain and zero values that the stored slope factors are computed from or
    /// rebuilt into.
    /// </summary>
    public class TempCoefficientWithDesiredValues : TempCoefficient
    {
        #region Fields

        /// <summary>
        /// Each DAC value is paired with its AD-count form. The setters do not keep the two in
        /// step; CalculateSlopesInADCounts, ReconstructDesiredGainAndZero and InsertEntry set both
        /// together.
        /// </summary>
        private double _desiredGainDACInADCounts;
        private double _desiredZeroDACInADCounts;
        private double _desiredGainDAC;
        private double _desiredZeroDAC;

        #endregion

        #region Properties

        public double DesiredGainDACInADCounts
        {
            set
            {
                // Notification fires only on change. The comparison is exact, so assigning NaN
                // raises it every time, because NaN never equals itself.
                if (_desiredGainDACInADCounts != value)
                {
                    _desiredGainDACInADCounts = value;
                    OnPropertyChanged("DesiredGainDACInADCounts");
                }
            }
            get { return _desiredGainDACInADCounts; }
        }

        public double DesiredZeroDACInADCounts
        {
            set
            {
                if (_desiredZeroDACInADCounts != value)
                {
                    _desiredZeroDACInADCounts = value;
                    OnPropertyChanged("DesiredZeroDACInADCounts");
                }
            }
            get { return _desiredZeroDACInADCounts; }
        }


        public double DesiredGainDAC
        {
            set
            {
                if (_desiredGainDAC != value)
                {
                    _desiredGainDAC = value;
                    OnPropertyChanged("DesiredGainDAC");
                }
            }
            get { return _desiredGainDAC; }
        }

        public double DesiredZeroDAC
        {
            set
            {
                if (_desiredZeroDAC != value)
                {
                    _desiredZeroDAC = value;
                    OnPropertyChanged("DesiredZeroDAC");
                }
            }
            get { return _desiredZeroDAC; }
        }

        #endregion

        #region Constructors

        public TempCoefficientWithDesiredValues()
        {
        }

        public TempCoefficientWithDesiredValues(TempCoefficient p)
            : base(p)
        {
        }

        /// <summary>
        /// Copies the AD count values together with DesiredGainDAC and DesiredZeroDAC.
        /// </summary>
        public TempCoefficientWithDesiredValues(TempCoefficientWithDesiredValues p)
            : base(p)
        {
            // Going through the setters means each copied value also raises a change notification
            // on the new object.
            DesiredGainDACInADCounts = p.DesiredGainDACInADCounts;
            DesiredZeroDACInADCounts = p.DesiredZeroDACInADCounts;
            DesiredGainDAC = p.DesiredGainDAC;
            DesiredZeroDAC = p.DesiredZeroDAC;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Clamps DesiredGainDAC down to MaxDesiredGainDac only when it lies above that limit and
        /// is at most 1.0. Values above 1.0 are left unchanged, and so are values at or below the
        /// limit.
        /// </summary>
        public void Sanitize()
        {
            if (DesiredGainDAC > MaxDesiredGainDac && DesiredGainDAC <= 1.0)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Sanitized DesiredGainDAC from {0} to {1:F7}", DesiredGainDAC, MaxDesiredGainDac));
                DesiredGainDAC = MaxDesiredGainDac;
            }
        }
        #endregion

        #region Public methods

        public override string ToString()
        {
            // An entry whose temperature is 32767 prints only the AD-count forms of the desired
            // values. Any other entry prints each DAC value followed by its AD-count form.
            if (this.TInADCounts == 32767)
            {
                return base.ToString() + string.Format(CultureInfo.InvariantCulture,
                    ", DesiredGainDAC = {0,9:F7} [ADCounts], DesiredZeroDAC {1,9:F7} [ADCounts]",
                    DesiredGainDACInADCounts,
                    DesiredZeroDACInADCounts);
            }
            else
            {
                return base.ToString() + string.Format(CultureInfo.InvariantCulture,
                    ", DesiredGainDAC = {0,9:F7} = {1,9:F7} [ADCounts], DesiredZeroDAC = {2,9:F7} = {3,9:F7} [ADCounts]",
                    DesiredGainDAC,
                    DesiredGainDACInADCounts,
                    DesiredZeroDAC,
                    DesiredZeroDACInADCounts);

            }
        }

        /// <summary>
        /// Prints one row per entry except the last, with the temperature in degrees and hex, the
        /// step from the previous temperature, and the desired values, their differences and their
        /// slopes in decimal and hex. The first row has no predecessor, so its delta and slope
        /// columns are left blank.
        /// </summary>
        public static string ToStringWithDeltas(IList<TempCoefficientWithDesiredValues> tempCoefficients, WELRORA.SigmaInterfaces.ITemperatureConverter temperatureConverter)
        {
            AssertSanity(tempCoefficients);
            var sb = new StringBuilder();
            {
                sb.AppendLine("i | Ti  | Ti |Ti-Ti-1|   Gi    |    GiRec|Gi - Gi-1|  Gslope |Gslo|     Zi  |    ZiRec|Zi - Zi-1|  Zslope |Zslo");
                sb.AppendLine("--+-----+----+-------+---------+---------+---------+---------+----+---------|---------+---------+---------+----");
                // Stops before the last entry, as the slope loops do.
                for (int i = 0; i < tempCoefficients.Count - 1; ++i)
                {
                    TempCoefficientWithDesiredValues currentTempCoeff = tempCoefficients[i];
                    {
                        sb.AppendFormat("{0,2}", i);
                        sb.AppendFormat("|{0,5:F1}", temperatureConverter.ADCountsToDegreesCelsius(currentTempCoeff.TInADCounts));
                        sb.AppendFormat("|{0:X4}", currentTempCoeff.TInADCounts);

                        if (i == 0)
                        {

                            sb.Append("|       ");
                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.DesiredGainDACInADCounts);
                            sb.Append("|         ");
                            sb.Append("|         ");
                            sb.Append("|         ");
                            sb.Append("|    ");
                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.DesiredZeroDACInADCounts);
                            sb.Append("|         ");
                            sb.Append("|         ");
                            sb.Append("|         ");
                            sb.Append("|    ");
                        }
                        else
                        {
                            var deltaZeroDAC = currentTempCoeff.DesiredZeroDACInADCounts - tempCoefficients[i - 1].DesiredZeroDACInADCounts;
                            var deltaGainDAC = currentTempCoeff.DesiredGainDACInADCounts - tempCoefficients[i - 1].DesiredGainDACInADCounts;
                            // Temperatures are read as signed 16-bit values, so a step across zero
                            // is correct. For example, previous 0xFFF6 (-10) and current 0x0014
                            // (20) give 20 - (-10) = 30.
                            double deltaTemp = (Int16)currentTempCoeff.TInADCounts - (Int16)tempCoefficients[i - 1].TInADCounts;
                            sb.AppendFormat("|{0,7}", deltaTemp);

                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.DesiredGainDACInADCounts);
                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.DesiredGainDAC);
                            sb.AppendFormat("|{0,9:F2}", deltaGainDAC);
                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.SlopeFactorGainDAC);
                            sb.AppendFormat("|{0:X4}", currentTempCoeff.SlopeFactorGainDAC);

                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.DesiredZeroDACInADCounts);
                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.DesiredZeroDAC);
                            sb.AppendFormat("|{0,9:F2}", deltaZeroDAC);
                            sb.AppendFormat("|{0,9:F2}", currentTempCoeff.SlopeFactorZeroDAC);
                            sb.AppendFormat("|{0:X4}", currentTempCoeff.SlopeFactorZeroDAC);
                        }
                        sb.AppendLine();
                    }
                }
            }
            return sb.ToString();
        }

        public static string ToString(IEnumerable<TempCoefficientWithDesiredValues> tempCoefficients)
        {
            var sb = new StringBuilder();
            {
                int index = 0;
                foreach (var v in tempCoefficients)
                {
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0,2}: {1}", index++, v.ToString()));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// When exactly three entries are given and the first equals the default entry, that entry
        /// is dropped before sorting.
        /// </summary>
        public static void SortInTemperature(IList<TempCoefficientWithDesiredValues> tempCoefficients)
        {
            if (tempCoefficients.Count == 3)
            {
                var bc0 = tempCoefficients[0];
                if (bc0.Equals(TempCoefficient.defaultEntry0))
                {
                    tempCoefficients.Remove(bc0); // remove default b point if 3 entries are provided
                }
            }
            // Sorts by signed temperature, so 0xFFF6 (-10) comes before 0x0014 (20), although it
            // would come after it as an unsigned value.
            tempCoefficients.Sort((s1, s2) => ((Int16)s1.TInADCounts).CompareTo((Int16)s2.TInADCounts));
        }

        /// <summary>
        /// Expects the list to be sorted by temperature. The loop runs in ascending order, so entry
        /// i-1 already has fresh AD-count values when entry i takes its difference from them.
        /// </summary>
        public static void CalculateSlopesInADCounts(IList<TempCoefficientWithDesiredValues> tempCoefficients)
        {
            AssertSanity(tempCoefficients);
            for (int i = 0; i < tempCoefficients.Count - 1; i++)
            {
                TempCoefficientWithDesiredValues tempCoeff = tempCoefficients[i];
                tempCoeff.DesiredGainDACInADCounts = GainDesiredToGainDesiredInADCount(tempCoeff.DesiredGainDAC);
                tempCoeff.DesiredZeroDACInADCounts = ZeroDesiredToZeroDesiredInADCount(tempCoeff.DesiredZeroDAC);

                Int16 slopeZeroDAC;
                Int16 slopeGainDAC;
                // The first entry has nothing before it, so its slope fields hold its own rounded
                // desired values instead of a slope.
                if (i == 0) // for first entry slope = zero|gain
                {
                    slopeZeroDAC = (Int16)Math.Round(tempCoeff.DesiredZeroDACInADCounts);
                    slopeGainDAC = (Int16)Math.Round(tempCoeff.DesiredGainDACInADCounts);
                }
                else
                {
                    var deltaZeroDAC = tempCoeff.DesiredZeroDACInADCounts - tempCoefficients[i - 1].DesiredZeroDACInADCounts;
                    var deltaGainDAC = tempCoeff.DesiredGainDACInADCounts - tempCoefficients[i - 1].DesiredGainDACInADCounts;
                    double deltaTemp = (Int16)tempCoeff.TInADCounts - (Int16)tempCoefficients[i - 1].TInADCounts;
                    var tmpSlopeZeroDAC = GetZSlope(deltaZeroDAC, deltaTemp);
                    var tmpSlopeGainDAC = GetGSlope(deltaGainDAC, deltaTemp);

                    // Math.Round rounds midpoints to even by default, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    slopeZeroDAC = (Int16)Math.Round(tmpSlopeZeroDAC);
                    slopeGainDAC = (Int16)Math.Round(tmpSlopeGainDAC);
                }
                // A negative slope is kept as its two's-complement bit pattern, so -5 is stored as
                // 0xFFFB. ReconstructDesiredGainAndZero casts it back to Int16 to recover -5.
                tempCoefficients[i].SlopeFactorZeroDAC = (UInt16)slopeZeroDAC;
                tempCoefficients[i].SlopeFactorGainDAC = (UInt16)slopeGainDAC;
            }
        }

        /// <summary>
        /// Reverses CalculateSlopesInADCounts. Each value is built on the one reconstructed just
        /// before it, so rounding in the stored slopes carries forward along the table.
        /// </summary>
        private static void ReconstructDesiredGainAndZero(IList<TempCoefficientWithDesiredValues> tempCoefficients)
        {
            AssertSanity(tempCoefficients);
            for (int i = 0; i < tempCoefficients.Count - 1; i++) // skip last entry, as it is the calibration checksum block
            {
                TempCoefficientWithDesiredValues tempCoeff = tempCoefficients[i];

                if (i == 0)
                {
                    // For the first entry the slope fields hold the desired values themselves, so
                    // they are copied over unchanged.
                    tempCoeff.DesiredZeroDACInADCounts = tempCoeff.SlopeFactorZeroDAC;
                    tempCoeff.DesiredGainDACInADCounts = tempCoeff.SlopeFactorGainDAC;
                }
                else
                {
                    // Desired(k) = Desired(k-1) + Temp * Slope/256
                    double deltaTemp = (Int16)tempCoeff.TInADCounts - (Int16)tempCoefficients[i - 1].TInADCounts;

                    // For example, a previous value of 1000, deltaTemp = 30 and slope 0xFFFB (-5)
                    // give 1000 + 30 * -5 / 256 ≈ 999.414.
                    tempCoeff.DesiredZeroDACInADCounts = tempCoefficients[i - 1].DesiredZeroDACInADCounts + deltaTemp * (Int16)tempCoeff.SlopeFactorZeroDAC / 256.0;
                    tempCoeff.DesiredGainDACInADCounts = tempCoefficients[i - 1].DesiredGainDACInADCounts + deltaTemp * (Int16)tempCoeff.SlopeFactorGainDAC / 256.0;
                }

                // Derives the DAC-unit values from the reconstructed AD counts, so both forms of
                // the entry agree.
                tempCoeff.DesiredZeroDAC = ZeroDesiredInADCountToZeroDesired(tempCoeff.DesiredZeroDACInADCounts);
                tempCoeff.DesiredGainDAC = GainDesiredInADCountToGainDesired(tempCoeff.DesiredGainDACInADCounts);
            }
        }

        /// <summary>
        /// craft our own lookup table entry. ASSUMES SORTED TABLE IN tempCoefficients
        /// </summary>
        internal static void InsertEntry(IList<TempCoefficientWithDesiredValues> tempCoefficients, UInt16 temperatureInADCounts, double desiredGainDAC,
            double desiredZeroDAC, double temperatureInDegreesC)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}({1:X4}, desiredGainDAC = {2}, desiredZeroDAC = {3})", UtilsManaged45.Utils45.GetNameOfCallingFunction("InsertEntry"), temperatureInADCounts, desiredGainDAC, desiredZeroDAC));
            // Both conversions are done once up front, because every branch below stores the same
            // pair of values.
            var tmpDesiredGainDACInADCounts = GainDesiredToGainDesiredInADCount(desiredGainDAC);
            var tmpDesiredZeroDAC = ZeroDesiredToZeroDesiredInADCount(desiredZeroDAC);
            // Index 0 is read before any count check, so the list must hold at least one entry.
            var tc0 = tempCoefficients[0];
            // With exactly two entries, and the first entry either uninitialized or at temperature
            // 0, that entry is overwritten in place rather than a new one being added.
            if ((tempCoefficients.Count == 2) && (!TempCoefficient.isInitialized(tc0) || tc0.TInADCounts == 0U/*e.g. data is seemingly corrupted*/))
            {
                if (tc0.TInADCounts == 0U)
                {
                    Trace.WriteLine("tc0.T = 0");
                }
                tc0.TInADCounts = temperatureInADCounts;
                tc0.DesiredGainDAC = desiredGainDAC;
                tc0.DesiredGainDACInADCounts = tmpDesiredGainDACInADCounts;
                tc0.DesiredZeroDAC = desiredZeroDAC;
                tc0.DesiredZeroDACInADCounts = tmpDesiredZeroDAC;
            }
            else
            {
                // Refuses to grow the table once it holds 18 entries. A matching temperature is
                // also rejected at this size, because the check comes before the search.
                if (tempCoefficients.Count >= 18)
                {
                    throw new ADCFrontEndEepromPreparationException(string.Format("Cannot enter more than {0} temp coefficient entries", 18));
                }
                int insertIdx = 0;
                foreach (var tempCoeff in tempCoefficients)
                {
                    // An entry with the same signed temperature has its desired values replaced
                    // and keeps its place in the table.
                    if ((Int16)tempCoeff.TInADCounts == (Int16)temperatureInADCounts)
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "eeprom already has a table entry for {0} [°C], replace gx and zx", temperatureInDegreesC));
                        tempCoeff.DesiredGainDAC = desiredGainDAC;
                        tempCoeff.DesiredZeroDAC = desiredZeroDAC;
                        tempCoeff.DesiredGainDACInADCounts = tmpDesiredGainDACInADCounts;
                        tempCoeff.DesiredZeroDACInADCounts = tmpDesiredZeroDAC;
                        break;
                    }
                    else if ((Int16)tempCoeff.TInADCounts > (Int16)temperatureInADCounts)
                    {
                        // Inserts before the first entry whose temperature is higher, which keeps
                        // the list sorted. The break that follows ends the foreach at once, so the
                        // enumerator does not go on over the changed list.
                        tempCoefficients.Insert(insertIdx, new TempCoefficientWithDesiredValues()
                        {
                            TInADCounts = temperatureInADCounts,
                            DesiredGainDAC = desiredGainDAC,
                            DesiredZeroDAC = desiredZeroDAC,
                            DesiredGainDACInADCounts = tmpDesiredGainDACInADCounts,
                            DesiredZeroDACInADCounts = tmpDesiredZeroDAC
                        });
                        break;
                    }
                    // If no entry matches or is higher, the loop ends without adding anything, and
                    // the slopes are recomputed over the unchanged list.
                    insertIdx++;
                }
            }

            // Slopes are rewritten over the whole list, because a new or changed entry also alters
            // the slope of the entry that follows it.
            CalculateSlopesInADCounts(tempCoefficients);

            // The checksum is computed as the last step, after all slopes have been rewritten, and
            // is stored in the final entry.
            var calibChecksum = CalcChecksum2(tempCoefficients);
            tempCoefficients[tempCoefficients.Count - 1].SlopeFactorGainDAC = calibChecksum; // for that nice HEX value in calibration tool ;)
        }

        /// <summary>
        /// Copies each entry through the base copy constructor, keeping the base fields and leaving
        /// out the desired values.
        /// </summary>
        public static List<TempCoefficient> Convert(IList<TempCoefficientWithDesiredValues> @in)
        {
            var res = new List<TempCoefficient>();

            foreach (var a in @in)
            {
                res.Add(new TempCoefficient(a));
            }
            return res;
        }

        public static List<TempCoefficientWithDesiredValues> Convert(IList<TempCoefficient> @in)
        {
            var res = new List<TempCoefficientWithDesiredValues>();

            foreach (var a in @in)
            {
                res.Add(new TempCoefficientWithDesiredValues(a));
            }
            // Base entries carry only temperatures and slopes, so the desired values are rebuilt
            // from those slopes after copying.
            ReconstructDesiredGainAndZero(res);
            return res;
        }

        #endregion
    }
}
