/*
 * Holds the unit of the shown test result in static fields: name, factor, offset, format, decimal
 * count and culture. The string overload of Set resets all of them and derives the decimals from
 * the format. Each enum overload first copies the matching preset class's unit, factor and format
 * through that overload, then overwrites culture and decimals with the preset's own. The label
 * formats and properties only read this state, which the static constructor fills with the force
 * preset.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The unit of the test result currently shown: set from the preset of the result's quantity,
    /// or from a unit, factor and format of its own.
    /// </summary>
    public static class UnitCurrentTestResultPreset
    {
        private static string unitname;
        private static double factor;
        private static double offset;
        private static string format;
        private static int decimals;
        private static CultureInfo userculture;

        static UnitCurrentTestResultPreset()
        {
            // Runs before any member is used, so the getters never return unset values even if Set
            // was never called.
            Set(UnitForcePreset.Unit, UnitForcePreset.Factor, UnitForcePreset.Format);
        }

        public static void Set(string unit, double unitFactor, string unitFormat)
        {
            unitname = unit;
            factor = unitFactor;
            offset = 0;
            format = unitFormat;
            var match = unitFormat == null ? Match.Empty : Regex.Match(unitFormat, @"[nNfF](\d+)");
            // The digits after the first n, N, f or F in the format give the decimals; for example
            // "{0:n4}" gives 4, so GetLabelFormat returns "N4". A null format or one without such
            // a letter and digits gives 2.
            decimals = match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 2;
            userculture = CultureInfo.CurrentCulture;
        }

        public static void Set(EnForceUnit unit)
        {
            Set(UnitForcePreset.Unit, UnitForcePreset.Factor, UnitForcePreset.Format);
            // Must follow the general Set, which overwrites decimals and culture; in the reverse
            // order the preset's values would be lost.
            SetCultureAndDecimals(UnitForcePreset.Culture, UnitForcePreset.Decimals);
        }

        public static void Set(EnLengthUnit unit)
        {
            Set(UnitLengthPreset.Unit, UnitLengthPreset.Factor, UnitLengthPreset.Format);
            SetCultureAndDecimals(UnitLengthPreset.Culture, UnitLengthPreset.Decimals);
        }

        public static void Set(EnAngleUnit unit)
        {
            Set(UnitAnglePreset.Unit, UnitAnglePreset.Factor, UnitAnglePreset.Format);
            SetCultureAndDecimals(UnitAnglePreset.Culture, UnitAnglePreset.Decimals);
        }

        public static void Set(EnEnergyUnit unit)
        {
            Set(UnitEnergyPreset.Unit, UnitEnergyPreset.Factor, UnitEnergyPreset.Format);
            SetCultureAndDecimals(UnitEnergyPreset.Culture, UnitEnergyPreset.Decimals);
        }

        private static void SetCultureAndDecimals(CultureInfo culture, int presetDecimals)
        {
            // A preset without a culture falls back to the culture current at this call.
            userculture = culture ?? CultureInfo.CurrentCulture;
            decimals = presetDecimals;
        }

        public static string GetLabelFormat()
        {
            return String.Format("N{0}", decimals);
        }

        public static string GetAccurateLabelFormat()
        {
            // One decimal more than the normal label, e.g. "N5" for 4 decimals.
            return String.Format("N{0}", decimals + 1);
        }

        public static String Unit
        {
            get { return unitname; }
        }

        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", Unit); }
        }

        public static double Factor
        {
            get { return factor; }
        }

        public static double Offset
        {
            get { return offset; }
        }

        public static String Format
        {
            get { return format; }
        }

        public static CultureInfo Culture
        {
            get { return userculture; }
        }
    }
}
