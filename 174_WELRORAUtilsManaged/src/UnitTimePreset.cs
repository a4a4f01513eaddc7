/*
 * Holds the shared time display settings in static fields: a factor applied to second values, the
 * unit text, a format, two decimal counts and a culture. Set restores seconds. SetAutoRange and
 * SetUnitQuantity both call Set first and may then switch to milliseconds. Whichever of these runs
 * last decides what every reader of the properties sees.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static class UnitTimePreset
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
        static UnitTimePreset()
        {
            Set(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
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
        /// Sets the seconds baseline with factor 1 and 4 display and 5 accurate decimals. The other
        /// setters rely on this reset so that no millisecond values are left over.
        /// </summary>
        public static void Set(CultureInfo culture)
        {
            factor = 1;
            unitname = SiUnits.UnitToString(EnTimeUnit.s);
            userculture = culture;
            format = SiUnitsBase.TimeSecondsFormat;
            decimals = 4;
            accdecimals = 5;
        }

        public static void SetAutoRange(double range, CultureInfo culture)
        {
            Set(culture);
            // Only the magnitude counts, so -0.25 s picks milliseconds like 0.25 s and shows as
            // 250 ms. A magnitude of 1 or more keeps seconds.
            range = Math.Abs(range);
            if (range < 1)
            {
                factor = 1000;
                format = SiUnitsBase.TimeMilliSecondsFormat;
                unitname = UnitQuantity.UnitQuantityToString(EnUnitQuantity.ms);
                decimals = 1;
                accdecimals = 2;
            }
        }

        public static void SetUnitQuantity(EnTimeUnit unit, EnUnitQuantity quantity, CultureInfo culture)
        {
            Set(culture);
            // Only the ms quantity changes anything, and every other quantity keeps the seconds
            // settings from Set, using factor 1000 with 1 and 2 decimals.
            if (quantity == EnUnitQuantity.ms)
            {
                factor = 1000;
                format = SiUnitsBase.TimeMilliSecondsFormat;
                unitname = UnitQuantity.UnitQuantityToString(EnUnitQuantity.ms);
                decimals = 1;
                accdecimals = 2;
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
