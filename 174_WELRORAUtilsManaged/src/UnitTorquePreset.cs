/*
 * Derives torque display settings from the force and length presets and holds no state of its own.
 * Display and accurate decimals are fixed at 2 and 3.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static class UnitTorquePreset
    {
        #region Properties
        public static String Unit
        {
            // The unit text is the force unit followed directly by the length unit, with no
            // separator.
            get { return String.Format("{0}{1}", UnitForcePreset.Unit, UnitLengthPreset.Unit); }
        }

        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", Unit); }
        }

        public static double Factor
        {
            // Multiplies both factors. Newtons (1) with millimeters (1000) give 1000, so 0.5 in
            // base units shows as 500.
            get { return UnitForcePreset.Factor * UnitLengthPreset.Factor; }
        }

        public static String Format
        {
            get { return "{0:n2}"; }
        }

        public static CultureInfo Culture
        {
            get { return UnitForcePreset.Culture; }
        }

        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
            return String.Format("N{0}", Decimals);
        }

        /// <summary>
        /// return the accurate label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetAccurateLabelFormat()
        {
            return String.Format("N{0}", AccurateDecimals);
        }

        public static int Decimals
        {
            get { return 2; }
        }

        public static int AccurateDecimals
        {
            get { return 3; }
        }
        #endregion
    }
}
