using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

// ReSharper disable once IdentifierTypo
namespace WELRORA.UtilsManaged
{
    #region ADC

    /// <summary>
    /// This class formats doubles into strings and back using the format and culture of the UnitTemperaturePreset, without a conversion factor.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterADCToUserPreference : IValueConverter
    {
        /// <summary>
        /// Converts a double into a string with the numerical representation of the UnitTemperature preset (Software preset)
        /// </summary>
        /// <param name="value">The value which converted in the representation of the UI (for which this FormatterADCToUserPreference is used)</param>
        /// <param name="targetType">The targettype is required to be string</param>
        /// <param name="parameter">The value used as parameter, which may be anything but is not used for this converter</param>
        /// <param name="culture">The representation of a culture for converting the text to a double</param>
        /// <returns>A string representing the value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is formatted. Null and any other type, including int, show an
            // empty string.
            if ((value != null) && value.GetType() == typeof(double))
            {
                // Factor 1.0 leaves the value unscaled. Only the temperature preset's format and
                // culture are used.
                return FormattingConverterHelper.Convert((double)value, targetType,
                    UnitTemperaturePreset.Format,
                    UnitTemperaturePreset.Culture, 1.0);
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Transforms the userinterface's representation of the value back into a double
        /// </summary>
        /// <param name="value">The text to convert</param>
        /// <param name="targetType">The targettype is required to be double</param>
        /// <param name="parameter">The value used as parameter, which may be anything but is not used for this converter</param>
        /// <param name="culture">The representation of a culture for converting the text to a double</param>
        /// <returns>A double representing the value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string becomes null through the as cast before it reaches the
            // helper.
            return FormattingConverterHelper.ConvertBack(value as String, targetType,
                UnitTemperaturePreset.Format,
                UnitTemperaturePreset.Culture,1.0);
        }
    }

    #endregion ADC

    #region Percentage

    /// <summary>
    /// Holds the factor, format, unit and culture used for displaying and editing percentages.
    /// </summary>
    public static class UnitPercentagePreset
    {
        /// <summary>
        /// Static constructor of the UnitPercentagePreset which includes the static Set method in a static constructor
        /// </summary>
        static UnitPercentagePreset()
        {
            // Until Set is called again, percentages use the percent unit and the invariant
            // culture.
            Set(EnPercentageUnit.percentage, CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Set the UnitPercentagePreset
        /// </summary>
        /// <param name="unit">The EnPercentageUnit describing how the user interface should look like</param>
        /// <param name="culture">The CultureInfo used for displaying and editing the percentage</param>
        public static void Set(EnPercentageUnit unit, CultureInfo culture)
        {
            // Unit values without a case leave every setting from the previous call unchanged.
            switch (unit)
            {
                case EnPercentageUnit.percentage:
                    SetFactorFormatUnit(1.0,
                        SiUnitsBase.PercentageUnitFormat,
                        SiUnits.UnitToString(EnPercentageUnit.percentage),
                        culture);
                    // Percent shows 1 decimal, or 2 when accurate. Promille shows 0, or 1 when
                    // accurate.
                    decimals = 1;
                    accdecimals = 2;
                    break;
                case EnPercentageUnit.promille:
                    decimals = 0;
                    accdecimals = 1;
                    // Promille uses factor 10.0 against 1.0 for percent, with its own format from
                    // SiUnitsBase.
                    SetFactorFormatUnit(10.0,
                        SiUnitsBase.PromilleUnitFormat,
                        SiUnits.UnitToString(EnPercentageUnit.promille),
                        culture);
                    break;
            }
        }


        /// <summary>
        /// Sets all local variables for this static class (singleton pattern)
        /// </summary>
        /// <param name="curfactor">conversion factor</param>
        /// <param name="curformat">number format</param>
        /// <param name="curunit">unit name</param>
        /// <param name="culture">culture used for formatting</param>
        private static void SetFactorFormatUnit(double curfactor, string curformat, string curunit, CultureInfo culture)
        {
            if (factor != curfactor)
            {
                factor = curfactor;
            }
            if (format != curformat)
            {
                format = curformat;
            }
            if (unitname != curunit)
            {
                unitname = curunit;
            }
            if (userculture != culture)
            {
                // Cultures such as the invariant one are read-only, so a writable clone is needed
                // before changing the separator. A null culture throws here.
                userculture = culture.Clone() as CultureInfo;
                // Without a group separator, 12345.6 with "N1" reads "12345.6" instead of
                // "12,345.6" in the invariant culture.
                userculture.NumberFormat.NumberGroupSeparator = string.Empty;
            }
        }


        /// <summary>
        /// Label format with the normal number of decimals
        /// </summary>
        /// <returns>format string</returns>
        public static string GetLabelFormat()
        {
            // For example, "N1" for percent and "N0" for promille.
            return string.Format("N{0}", decimals);
        }


        /// <summary>
        /// Label format with the accurate number of decimals
        /// </summary>
        /// <returns>format string</returns>
        public static string GetAccurateLabelFormat()
        {
            return string.Format("N{0}", accdecimals);
        }


        /// <summary>
        /// Numbers are formatted without group separators.
        /// </summary>
        static double factor;
        /// <summary>
        /// These fields are only written by Set, through SetFactorFormatUnit and the decimal
        /// assignments.
        /// </summary>
        static string unitname;
        static string format; //apply format to this constant
        static int decimals;
        static int accdecimals;
        static CultureInfo userculture;

        /// <summary>
        /// Unit name
        /// </summary>
        public static string Unit
        {
            get { return unitname; }
        }

        /// <summary>
        /// Unit name in square brackets
        /// </summary>
        public static string UnitInBrackets
        {
            get { return string.Format("[{0}]", unitname); }
        }

        /// <summary>
        /// Conversion factor
        /// </summary>
        public static double Factor
        {
            get { return factor; }
        }

        /// <summary>
        /// Number format
        /// </summary>
        public static string Format
        {
            get { return format; }
        }

        /// <summary>
        /// Culture used for formatting
        /// </summary>
        public static CultureInfo Culture
        {
            get { return userculture; }
        }

        /// <summary>
        /// Normal number of decimals
        /// </summary>
        public static int Decimals
        {
            get { return decimals; }
        }

        /// <summary>
        /// Accurate number of decimals
        /// </summary>
        public static int AccurateDecimals
        {
            get { return accdecimals; }
        }
    }
    #endregion Percentage
}
