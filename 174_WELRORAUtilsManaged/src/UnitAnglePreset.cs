using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /** Predefined unit presets for angles
     * 
     * This static class provides all parameters for consistent display of angle data
     * the user can choose between rad or degree
     * 
     * **/
    public static class UnitAnglePreset
    {
        /// <summary>
        /// Angle values come in as degrees, so this factor is 1 for degrees and pi/180 for radians.
        /// </summary>
        private static double factor;
        private static string unitname;
        private static string format;
        private static int decimals;
        private static int accdecimals;
        private static CultureInfo userculture;

        /// <summary>
        /// static constructor
        /// </summary>
        static UnitAnglePreset()
        {
            // The preset starts in degrees with the invariant culture until a caller picks another
            // unit.
            Set(EnAngleUnit.degree, CultureInfo.InvariantCulture);
        }



        /// <summary>
        /// Shared setter for factor, format and unit text. The culture is cloned and its group
        /// separator emptied, so the caller's CultureInfo is never changed and output has no
        /// thousands separators.
        /// </summary>
        private static void SetFactorFormatUnit(double curfactor, string curformat, string curunit, CultureInfo culture)
        {
            if (factor != curfactor)
                factor = curfactor;
            if (format != curformat)
                format = curformat;
            if (unitname != curunit)
                unitname = curunit;
            if (userculture != culture)
            {
                // Clone gives an editable copy, because a read-only culture such as
                // InvariantCulture throws when its NumberFormat is written.
                userculture = culture.Clone() as CultureInfo;
                userculture.NumberFormat.NumberGroupSeparator = "";
            }
        }
        /// <summary>
        /// Decimals are set per unit here. A unit that no case handles keeps the previous factor,
        /// format and decimals.
        /// </summary>
        public static void Set(EnAngleUnit unit, CultureInfo culture)
        {



            switch (unit)
            {
                case EnAngleUnit.rad:
                    // Angle data is in degrees, so radians are degrees times pi/180. For example
                    // 90° times 0.0174533 gives 1.5708 rad.
                    SetFactorFormatUnit((Math.PI / 180), SiUnitsBase.AngleUnitRadFormat, SiUnits.UnitToString(unit), culture);
                    // Radians use five decimals because one radian is about 57 degrees, so the
                    // same resolution needs more digits.
                    decimals = 5;
                    accdecimals = 6;
                    break;
                case EnAngleUnit.degree:
                    decimals = 0;
                    accdecimals = 1;
                    SetFactorFormatUnit(1, SiUnitsBase.AngleUnitDegreeFormat, SiUnits.UnitToString(unit), culture);
                    break;
            }

        }

        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
            // Gives an "N" format string. For example, decimals 0 gives "N0" and 5 gives "N5".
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
        /// Returns the unit for angle as string ("°")
        /// </summary>
        public static String Unit
        {
            get { return UnitAnglePreset.unitname; }
        }

        /// <summary>
        /// Returns the unit for angle as string ("[°]")
        /// </summary>
        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", UnitAnglePreset.unitname); }
        }

        /// <summary>
        /// the factor to multiply the base unit for angle ([°]) to get presetted unit
        /// </summary>
        public static double Factor
        {
            get { return UnitAnglePreset.factor; }
        }

        /// <summary>
        /// Returns the format string for angle
        /// </summary>
        public static String Format
        {
            get { return UnitAnglePreset.format; }
        }

        /// <summary>
        /// returns the culture, presetted for angle output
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
