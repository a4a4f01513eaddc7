/*
 * Holds the shared display settings for energy values in static fields: a factor applied to joule
 * values, the unit text, a format string, two decimal counts and a culture. Set restores joules.
 * SetAutoRange and SetUnitQuantity both call Set first and may then switch to millijoules.
 * Whichever of these runs last decides what every reader of the properties sees.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static class UnitEnergyPreset
    {
        private static double factor;
        private static string unitname;
        private static string format;
        private static int decimals;
        private static int accdecimals;
        private static CultureInfo userculture;

        /// <summary>
        /// static constructor
        /// </summary>
        static UnitEnergyPreset()
        {
            Set(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
            // Builds the standard numeric N format from the current decimal count, so joules give
            // "N8" and millijoules give "N5".
            return String.Format("N{0}", decimals);
        }

        /// <summary>
        /// return the accurate label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetAccurateLabelFormat()
        {
            return String.Format("N{0}", accdecimals);
        }

        /// <summary>
        /// Restores the joule baseline with factor 1 and 8 display and 9 accurate decimals. The
        /// other two setters rely on this reset so that no millijoule values are left over from an
        /// earlier call.
        /// </summary>
        public static void Set(CultureInfo culture)
        {
            factor = 1;
            unitname = SiUnits.UnitToString(EnEnergyUnit.J);
            format = SiUnitsBase.EnergyUnitJouleFormat;
            userculture = culture;
            decimals = 8;
            accdecimals = 9;
        }

        public static void SetAutoRange(double range, CultureInfo culture)
        {
            Set(culture);
            // Only the magnitude counts, so a range of -0.4 picks millijoules just as 0.4 does.
            // Any magnitude of 1 or more keeps the joules from Set.
            range = Math.Abs(range);
            if (range < 1)
            {
                factor = 1000;
                format = SiUnitsBase.EnergyUnitMilliJouleFormat;
                unitname = UnitQuantity.UnitQuantityToString(EnUnitQuantity.mJ);
                decimals = 5;
                accdecimals = 6;
            }
        }

        public static void SetUnitQuantity(EnEnergyUnit unit, EnUnitQuantity quantity, CultureInfo culture)
        {
            Set(culture);
            // Only the mJ quantity changes anything, and every other quantity keeps the joule
            // settings from Set. Factor 1000 turns 0.002 J into 2 mJ.
            if (quantity == EnUnitQuantity.mJ)
            {
                factor = 1000;
                format = SiUnitsBase.EnergyUnitMilliJouleFormat;
                unitname = UnitQuantity.UnitQuantityToString(EnUnitQuantity.mJ);
                decimals = 5;
                accdecimals = 6;
            }
        }

        #region Properties
        public static String Unit
        {
            get { return unitname; }
        }

        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", unitname); }
        }

        public static double Factor
        {
            get { return factor; }
        }

        public static String Format
        {
            get { return format; }
        }

        public static CultureInfo Culture
        {
            get { return userculture; }
        }

        public static int Decimals
        {
            get { return decimals; }
        }

        public static int AccurateDecimals
        {
            get { return accdecimals; }
        }
        #endregion
    }
}
