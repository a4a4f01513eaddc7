/*
 * Keeps the shared mass display settings in static fields: a factor applied to kilogram values,
 * the unit text, a format, decimal counts and a culture. Set restores kilograms. SetUnitQuantity
 * starts from that and may switch to grams or milligrams. SetAutoRange lets
 * UnitQuantity.GetMassUnitQuantity choose the quantity from a range and then calls
 * SetUnitQuantity.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static class UnitMassPreset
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
        static UnitMassPreset()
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
        /// Sets the kilogram baseline with factor 1 and 5 display and 6 accurate decimals, keeping
        /// the culture as given.
        /// </summary>
        public static void Set(CultureInfo culture)
        {
            factor = 1;
            unitname = SiUnits.UnitToString(EnMassUnit.kg);
            userculture = culture;
            format = SiUnitsBase.MassKiloGramFormat;
            decimals = 5;
            accdecimals = 6;
        }

        public static void SetAutoRange(double range, CultureInfo culture)
        {
            range = Math.Abs(range);
            // Only the magnitude is passed on, so a negative range picks the same quantity as the
            // positive one.
            EnUnitQuantity massun = UnitQuantity.GetMassUnitQuantity(range);
            SetUnitQuantity(EnMassUnit.kg, massun, culture);
        }

         /// <summary>
         /// mg uses factor 1000000, so 0.002 kg shows as 2000 mg, with 2 and 3 decimals. g uses
         /// factor 1000 with 4 and 5 decimals. Any other quantity keeps the kilogram settings from
         /// Set. The mg and g unit texts are literal strings here rather than looked up.
         /// </summary>
         public static void SetUnitQuantity(EnMassUnit unit, EnUnitQuantity quantity, CultureInfo culture)
        {
            Set(culture);
            if (quantity == EnUnitQuantity.mg)
            {
                unitname = "mg";
                factor = 1000000;
                format = SiUnitsBase.MassMilliGramFormat;
                decimals = 2;
                accdecimals = 3;
            }
            else if (quantity == EnUnitQuantity.g)
            {
                unitname = "g";
                factor = 1000;
                format = SiUnitsBase.MassGramFormat;
                decimals = 4;
                accdecimals = 5;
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
