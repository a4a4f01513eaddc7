using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// UnitForceSlopePreset is a static class, which gives all parameters for consistent display values for force slope values
    /// by insert your preferred unit you will get all properties for that unit.
    /// </summary>
    public static class UnitForceSlopePreset
    {
        #region Properties
        /// <summary>
        /// Force slope is the force unit per length unit, for example "N/mm".
        /// </summary>
        public static String Unit
        {
            get { return String.Format("{0}/{1}", UnitForcePreset.Unit, UnitLengthPreset.Unit); }
        }

        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", Unit); }
        }

        public static double Factor
        {
            // For example, N with mm gives 1/1000, so 1 N/m shows as 0.001 N/mm.
            get { return UnitForcePreset.Factor / UnitLengthPreset.Factor; }
        }

        public static String Format
        {
            get { return "{0:n6}"; }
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
            get { return 6; }
        }

        public static int AccurateDecimals
        {
            get { return 7; }
        }
        #endregion
    }
}
