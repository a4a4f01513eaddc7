using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// UnitAreaPreset is a static class, which gives all parameters for indisplay values for area 
    /// in user defined unit.
    /// Due to area is length * length , the length presetting is used and without changing !
    /// </summary>
    public static class UnitAreaPreset
    {
        /// <summary>
        /// static constructor
        /// </summary>
        static UnitAreaPreset()
        {

        }

        /// <summary>
        /// return the label format for the actual unit setting
        /// </summary>
        /// <returns></returns>
        public static string GetLabelFormat()
        {
            // Area takes its label format from the length preset and has no accurate label format
            // of its own.
            return UnitLengthPreset.GetLabelFormat();
        }

        #region Properties
        /// <summary>
        /// Returns the unit for area as string ("mm²")
        /// </summary>
        public static String Unit
        {
            // Every area property follows the length preset, so changing the length unit also
            // changes area.
            get { return UnitLengthPreset.Unit + "²"; }
        }

        /// <summary>
        /// Returns the unit for area as string ("[mm²]")
        /// </summary>
        public static String UnitInBrackets
        {
            get { return "[" + Unit + "]"; }
        }

        /// <summary>
        /// returns the factor for preset area/SI unit 
        /// </summary>
        public static double Factor
        {
            // The length factor squared. For example, mm gives 1000·1000, so 1 m² shows as
            // 1,000,000 mm².
            get { return UnitLengthPreset.Factor * UnitLengthPreset.Factor; }
        }

        /// <summary>
        /// Returns the format string for area
        /// </summary>
        public static String Format
        {
            // The format and decimals are the length ones without change, so area values use the
            // same precision as lengths in that unit.
            get { return UnitLengthPreset.Format; }
        }

        /// <summary>
        /// returns the culture, presetted for area output
        /// </summary>
        public static CultureInfo Culture
        {
            get { return UnitLengthPreset.Culture; }
        }

        /// <summary>
        /// number of decimals for preset unit
        /// </summary>
        public static int Decimals
        {
            get { return UnitLengthPreset.Decimals; }
        }

        /// <summary>
        /// number of accurate decimals for preset unit
        /// </summary>
        public static int AccurateDecimals
        {
            get { return UnitLengthPreset.AccurateDecimals; }
        }
        #endregion 
    }
}
