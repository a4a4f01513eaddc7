/*
 * Derives pressure display settings from the force and length presets and holds no state of its
 * own, so it always follows their current selections. Decimals are fixed at 6 and 7, and Format
 * matches the 6.
 */
using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    public static class UnitPressurePreset
    {
        #region Properties
        public static String Unit
        {
            get { return String.Format("{0}/{1}²", UnitForcePreset.Unit, UnitLengthPreset.Unit); }
        }

        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", Unit); }
        }

        public static double Factor
        {
            // Divides the force factor by the squared length factor. Newtons (factor 1) with
            // millimeters (factor 1000) give 1 / 1000000, which turns newtons per square meter
            // into newtons per square millimeter.
            get { return UnitForcePreset.Factor / (UnitLengthPreset.Factor * UnitLengthPreset.Factor); }
        }

        public static String Format
        {
            get { return "{0:n6}"; }
        }

        public static CultureInfo Culture
        {
            // The culture comes from the force preset only.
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
            get { return 6; }
        }

        public static int AccurateDecimals
        {
            get {                 
                return    7;
            }
        }

        #endregion
    }
}
