using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static class UnitTemperaturePreset
    {
        private static string unitname;
        private static double factor;
        /// <summary>
        /// The offset is added after scaling to get the shown value.
        /// </summary>
        private static double offset;
        private static string format;
        private static int decimals;
        private static int accdecimals;
        private static CultureInfo userculture;

        /// <summary>
        /// static constructor
        /// </summary>
        static UnitTemperaturePreset()
        {
            Set(EnTemperatureUnit.degreesC, CultureInfo.InvariantCulture);
        }

        public static void Set(EnTemperatureUnit unit, CultureInfo culture)
        {
            // Unlike the length and force presets, the culture is stored as given, without cloning
            // or clearing the group separator.
            userculture = culture;
            unitname = SiUnits.UnitToString(unit);
            switch (unit)
            {
                case EnTemperatureUnit.degreesC:
                    factor = 1;
                    // Celsius is Kelvin minus the ice point. For example, 300 K plus the offset
                    // gives 300 - 273.15 = 26.85 °C.
                    offset = -1.0 * SiUnitsBase.TemperatureMeltingIceAt_1_Atm;
                    format = SiUnitsBase.TemperatureDegreesFormat;
                    decimals = 1;
                    accdecimals = 2;
                    break;

                case EnTemperatureUnit.K:
                // Any unknown unit is shown as Kelvin.
                default:
                    factor = 1;
                    offset = 0;
                    format = SiUnitsBase.TemperatureKelvinFormat;
                    decimals = 1;
                    accdecimals = 2;
                    break;

                case EnTemperatureUnit.degreesF:
                    // Fahrenheit is K·9/5 - 459.67. For example, 300 K gives 540 - 459.67 = 80.33
                    // °F.
                    factor = 1.0 / 5.0 * 9.0;
                    offset = -459.67;
                    format = SiUnitsBase.TemperatureFahrenheitFormat;
                    decimals = 1;
                    accdecimals = 2; 
                    break;
            }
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

        #region Properties
        /// <summary>
        /// Returns the unit for temperature as string ("°C")
        /// </summary>
        public static String Unit
        {
            get { return unitname; }
        }

        /// <summary>
        /// Returns the unit for temperature as string ("[°C]")
        /// </summary>
        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", UnitTemperaturePreset.Unit); }
        }

        /// <summary>
        /// the factor to multiply SI unit for temperature ([K]) to get presetted unit
        /// </summary>
        public static double Factor
        {
            get { return UnitTemperaturePreset.factor; }
        }

        /// <summary>
        /// the offset to add to the scaled SI unit for temperature ([K]) to get presetted unit
        /// </summary>
        public static double Offset
        {
            get { return UnitTemperaturePreset.offset; }
        }

        /// <summary>
        /// Returns the format string for temperature
        /// </summary>
        public static String Format
        {
            get { return UnitTemperaturePreset.format; }
        }

        /// <summary>
        /// returns the culture, presetted for temperature output
        /// </summary>
        public static CultureInfo Culture
        {
            get { return userculture; }
        }

        /// <summary>
        /// number of decimals for preset unit
        /// </summary>
        public static int Decimals
        {
            get { return decimals; }
        }

        /// <summary>
        /// number of accurate decimals for preset unit
        /// </summary>
        public static int AccurateDecimals
        {
            get { return accdecimals; }
        }
        #endregion
    }
}
