using System;
using System.Globalization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// UnitCustomPreset is a static class, which gives all parameters for display values in a custom unit.
    /// Supported formats defined in SupportedUnits
    /// </summary>
    public static class UnitCustomPreset
    {
        /// <summary>
        /// Initialize the custom preset
        /// Default 
        /// Description - Custom
        /// Unit - EnForceUnit.N
        /// Factor - 1.0
        /// Decimals - 4
        /// Supported Format - See SupportedUnits
        /// Unit examples: N, N/m, Nm, kg, kg/mm, kg/(m)^2, lbf, C, mm/s, mm, um, s, kHz, kN, kN/mm, Nm/s, W etc
        /// </summary>
        /// <param name="description">Custom description to display as the title</param>
        /// <param name="unit">Custom unit. See examples in the docstring</param>
        /// <param name="decimals">Standard decimals setting to display the value with</param>
        public static void Init(String description, String unit, int decimals)
        {
            // A null argument keeps the current description or unit, but decimals are always
            // replaced.
            Description = description ?? Description;
            Unit = unit ?? Unit;
            Decimals = decimals;
        }

        public static String Description { get; private set; } = "Custom";
        /// <summary>
        /// Until Init is called, the unit is the force unit N text with factor 1.
        /// </summary>
        public static String Unit { get; private set; } = SiUnits.UnitToString(EnForceUnit.N);
        /// <summary>
        /// Factor has a private setter and Init never sets it, so custom values are shown as given,
        /// with factor 1.0.
        /// </summary>
        public static double Factor { get; private set; } = 1.0;

        public static String UnitInBrackets
        {
            get { return String.Format("[{0}]", Unit); }
        }

        public static String Format
        {
            // For example, with Decimals 4 this gives "{0:n4}".
            get { return "{0:n" + Decimals.ToString() + "}"; }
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

        public static int Decimals { get; private set; }

        public static int AccurateDecimals
        {
            get
            {
                // Custom units have no separate accurate precision, so this is the same as
                // Decimals.
                return Decimals; 
            }


        }

        /// <summary>
        /// Returns a list of supported units
        /// Please verify if the unit is one of these before you try and initialize with that unit
        /// </summary>
        public static String[] SupportedUnits
        {
            get
            {
                // A new array is built on every read, so callers may change the result freely.
                return new string[] {
                    EnumUtils.stringValueOf(EnUnitQuantity.N) ?? "",
                    EnumUtils.stringValueOf(EnUnitQuantity.N) + "/" + EnumUtils.stringValueOf(EnUnitQuantity.m),
                    EnumUtils.stringValueOf(EnUnitQuantity.N) + "/" + EnumUtils.stringValueOf(EnUnitQuantity.m) + "²",
                    EnumUtils.stringValueOf(EnUnitQuantity.N) + EnumUtils.stringValueOf(EnUnitQuantity.m),
                    EnumUtils.stringValueOf(EnUnitQuantity.m) + "²",
                    EnumUtils.stringValueOf(EnUnitQuantity.m) ?? "",
                    EnumUtils.stringValueOf(EnPercentageUnit.percentage) ?? "",
                    EnumUtils.stringValueOf(EnUnitQuantity.degree) ?? "",
                    EnumUtils.stringValueOf(EnUnitQuantity.K) ?? "",
                    EnumUtils.stringValueOf(EnUnitQuantity.J) ?? "",
                    EnumUtils.stringValueOf(EnUnitQuantity.kg) ?? "",
                    EnumUtils.stringValueOf(EnUnitQuantity.s) ?? "",
                };
            }
        }
    }
}
