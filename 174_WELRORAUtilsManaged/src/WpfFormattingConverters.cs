using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Add additional underscores in text. This is necessary for rendering the text.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class DisplayUnderscoreInWpfControlConverter : IValueConverter
    {
        /// <summary>
        /// Converts a string value for wpf control containing a underscore to a string with more underscores to control the displaying.
        /// </summary>
        /// <param name="value">The source string.</param>
        /// <param name="targetType">Is ignored.</param>
        /// <param name="parameter">Is ignored.</param>
        /// <param name="culture">Is ignored.</param>
        /// <returns>The modified string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values, including null, leave the target unchanged.
            if (!(value is string strVal))
            {
                return Binding.DoNothing;
            }

            // WPF reads a single underscore as an access key marker and hides it. Doubling keeps
            // it visible: "A_B" becomes "A__B", which shows "A_B".
            return strVal.Replace("_", "__");
        }

        /// <summary>
        /// Not supported, the source is left unchanged.
        /// </summary>
        /// <param name="value">The source string.</param>
        /// <param name="targetType">Is ignored.</param>
        /// <param name="parameter">Is ignored.</param>
        /// <param name="culture">Is ignored.</param>
        /// <returns>Always Binding.DoNothing.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Formatting helper for temperature, time and flow
    /// </summary>
    public static class FormattingConverterHelper
    {
        /// <summary>
        /// Shared by the scaling converters: the display value is factor * value.
        /// </summary>
        public static string Convert(double value, Type targetType, string formatString, CultureInfo culture, double factor)
        {
            if (formatString != null)
            {
                // The value is scaled before formatting, and the format string receives it as {0}.
                // For example, 0.0005 with factor 1e6 and "{0}um" gives "500um".
                return string.Format(culture, formatString, factor * value);
            }

            // Return our formatted value
            return (factor * value).ToString(culture);
        }

        public static double ConvertBack(string value, Type targetType, string formatString, CultureInfo culture, double factor)
        {
            if (value != null)
            {
                // maybe we editing an edit text box so that the additional separator would lead to wrong parsed value.
                value = Utils.Remove2ndOccurance(value, culture.NumberFormat.NumberDecimalSeparator);
                // NumberStyles.Any also accepts group separators, currency symbols, parentheses
                // and exponents, all read with the given culture.
                if (double.TryParse(value, NumberStyles.Any, culture, out double result))
                {
                    // Traces each parsed edit with its result.
                    Trace.WriteLine("ConvertBack(value: '" + value + "')");
                    Trace.WriteLine($"  => ({nameof(result)}: {result} / {nameof(factor)}: {factor}) = {result / factor}");

                    // Reverses the scaling: "500" with factor 1000 gives 0.5.
                    return result / factor;
                }
            }

            // Null or unparsable text writes 0 back to the source instead of leaving it unchanged.
            return 0;
        }

        public static string Convert(double value, Type targetType, string formatString, CultureInfo culture, double factor, double offset)
        {
            if (formatString != null)
            {
                // Scaling comes before the offset. With factor 1.8 and offset 32, 100 gives 212.
                return string.Format(culture, formatString, factor * value + offset);
            }

            // Return our formatted value
            return (factor * value + offset).ToString(culture);
        }

        public static double ConvertBack(string value, Type targetType, string formatString, CultureInfo culture, double factor, double offset)
        {
            // This overload uses NumberStyles.Float, so group separators are rejected, and there
            // is no separator cleanup before parsing.
            if (value != null && double.TryParse(value, NumberStyles.Float, culture, out double v))
            {
                // The offset is removed first, then the scaling: (212 - 32) / 1.8 gives 100.
                return (v - offset) / factor;
            }

            return 0;
        }
    }

    /// <summary>
    ///  Value is integer. LSB = minor version, MSB = major version
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class WpfFormattingConverterIntAsVersionMajorMinor : IValueConverter
    {
        /// <summary>
        /// Converts source integer value to major.minor version string.
        /// </summary>
        /// <param name="value">The source int stream value.</param>
        /// <param name="targetType">Target data type.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>The modified value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }

            // The value must be a boxed int; any other type throws InvalidCastException.
            var version = (int)value;

            // The high part is major and the low byte is minor: 515 gives "2.3", because 515 / 256
            // = 2 and 515 % 256 = 3.
            return $"{version / 256}.{version % 256}";
        }

        /// <summary>
        /// Not supported, always returns 0.
        /// </summary>
        /// <param name="value">The source value.</param>
        /// <param name="targetType">The target data type.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>Always 0.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns int 0 for any input.
            return 0;
        }
    }
    /// <summary>
    ///  Returns the absolute value of the input. Result is always positive or NaN.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class WpfFormattingConverterAbsValue : IValueConverter
    {
        /// <summary>
        /// Converts the source value to its absolute value.
        /// </summary>
        /// <param name="value">The source double value.</param>
        /// <param name="targetType">Target data type.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>The absolute value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }

            // Unboxing requires a boxed double; an int throws.
            var d = (double)value;

            // NaN is not less than zero, so it passes through unchanged.
            return d < 0 ? -d : d;
        }

        /// <summary>
        /// Not supported, always returns null.
        /// </summary>
        /// <param name="value">The source value.</param>
        /// <param name="targetType">The target data type.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>Always null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Formatter for process capability indices (Cpk)
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingCpk : IValueConverter
    {
        /// <summary>
        /// Converts the Cpk double value to string with 3 digits after the comma.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The formatted value or an empty string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Non-double values and infinities give an empty string. NaN is not excluded here.
            if (value != null && value.GetType() == typeof(double) && (double.IsInfinity((double)value) == false))
            {
                // No culture is passed, so the current culture applies. "n3" adds group
                // separators: 1234.5 gives "1,234.500" in en-US.
                return string.Format("{0:n3}", (double)value);
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Formatter for frequecies in TPN
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class WpfFormattingConverterReciproke : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                                      CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            // The value must be a boxed double.
            var valDouble = (double)value;

            // Exact zero is shown as the infinity sign instead of dividing.
            if (valDouble == 0)
                return "∞";

            var format = parameter as string;
            // The parameter is the format string: 0.5 with "{0:F1}" gives "2.0" in en-US.
            return string.Format(culture, format, 1.0 / valDouble);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                            CultureInfo culture)
        {
            string strVal = value as string;

            double v;

            if (strVal != null)
            {
                // Mirrors Convert: "∞" stands for a source value of 0.
                if (strVal == "∞")
                    return 0;

                // Parsing uses the current culture, not the culture argument.
                if (!double.TryParse(strVal, out v))
                    return Binding.DoNothing;
            }
            else if (value is double)
            {
                v = (double)value;
            }
            else
            {
                return Binding.DoNothing;
            }

            // The reciprocal is its own inverse: "2" gives 0.5.
            if (v != 0)
                return 1.0 / v;

            // A zero entry produces the string "∞" rather than a number.
            return "∞";
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingConverterMetersToMicrons : IValueConverter
    {
        /// <summary>
        /// Meters to microns: 0.0005 gives 500.
        /// </summary>
        private const double factor = (1000.0 * 1000.0);

        /// <summary>
        /// Converts from meters to microns.
        /// </summary>
        /// <param name="value">Meters value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting microns.
        /// Example format string: "{0}um" results in "500um", if (value = 500/1000.0/1000.0)</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>Microns formatted with the given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

                return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts from microns to meters
        /// </summary>
        /// <param name="value">Micron value</param>
        /// <param name="targetType">Tarzet type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting meters.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Meters value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingConverterGenericToMilli : IValueConverter
    {
        /// <summary>
        /// Base unit to milli: 0.5 gives 500.
        /// </summary>
        private const double factor = 1000.0;

        /// <summary>
        /// Converts from generic values like meter, Newton to milli generic (mm, mN)
        /// </summary>
        /// <param name="value">meters value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting millis.
        /// Example format string: "{0}m" results in "500m", if (value = 0.5)</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>Milli value formatted with the given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

                return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the other direction.
        /// </summary>
        /// <param name="value">Milli value</param>
        /// <param name="targetType">Tarzet type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting meters.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Generic value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingConverterGenericToNano : IValueConverter
    {
        /// <summary>
        /// Base unit to nano: 5e-7 gives 500.
        /// </summary>
        private const double factor = 1000.0 * 1000.0 * 1000.0;

        /// <summary>
        /// Converts from generic values like meter, Newton to nano generic (nm, nN)
        /// </summary>
        /// <param name="value">meters value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting nanos.
        /// Example format string: "{0}n" results in "500n", if (value = 500/1000.0/1000.0/1000.0)</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>Nano value formatted with the given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the other direction.
        /// </summary>
        /// <param name="value">nano value</param>
        /// <param name="targetType">Tarzet type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting meters.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Generic value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingConverterGenericToMicro : IValueConverter
    {
        /// <summary>
        /// Base unit to micro: 0.0005 gives 500.
        /// </summary>
        private const double factor = 1000.0 * 1000.0;

        /// <summary>
        /// Converts from generic values like meter, Newton to generic micro (µm, µN)
        /// </summary>
        /// <param name="value">meters value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting micros.
        /// Example format string: "{0}µ" results in "500µ", if (value = 500/1000.0/1000.0)</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>Micro value formatted with the given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the other direction.
        /// </summary>
        /// <param name="value">micro value</param>
        /// <param name="targetType">Tarzet type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting meters.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Generic value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    /// <summary>
    /// Converts J (Nm) to mJ (mNm)
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class WpfFormattingConverterJouleToMilliJoule : IValueConverter
    {
        /// <summary>
        /// J to mJ: 0.25 gives 250.
        /// </summary>
        private const double factor = 1000.0;

        /// <summary>
        /// Converts the J value to mJ.
        /// </summary>
        /// <param name="value">J value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>mJ value formatted with the format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the mJ value to J.
        /// </summary>
        /// <param name="value">mJ value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>J value to be used in the business logic.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingConverterMetersPerSecToMillimetersPerSec : IValueConverter
    {
        /// <summary>
        /// m/s to mm/s: 0.12 gives 120.
        /// </summary>
        private const double factor = 1000.0;

        /// <summary>
        /// Converts the m/s value to mm/s.
        /// </summary>
        /// <param name="value">speed value field in unit of m/s</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>Speed in mm/s formatted with the format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the mm/s value to m/s.
        /// </summary>
        /// <param name="value">speed value formatted in unit of mm/s</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>Speed in m/s to be used in the business logic.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class WpfFormattingConverterKilosToGrams : IValueConverter
    {
        /// <summary>
        /// kg to g: 0.5 gives 500.
        /// </summary>
        private const double factor = 1000.0;

        /// <summary>
        /// Converts the kg to g
        /// </summary>
        /// <param name="value">value in unit of kg</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting grams.
        /// Example format string: "{0:0.0000}g" results in "500.0000g", if (value = 0.5)</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>Grams formatted with the format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    /// <summary>
    /// Value converter for formatting deflection (distance per force) in micrometers per Newton (µm / N).
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterDeflectionMicronPerN : IValueConverter
    {
        /// <summary>
        /// m/N to µm/N: 2e-6 gives 2.
        /// </summary>
        private const double factor = (1000.0 * 1000.0);

        /// <summary>
        /// Converts the distance per force (m / N) to micrometers per Newton (µm / N).
        /// </summary>
        /// <param name="value">Deflection value from distance.</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting string.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Deflection in µm / N formatted with the given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts micrometers per Newton (µm / N) to distance per Newton (m / N).
        /// </summary>
        /// <param name="value">Deflection value from distance.</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting string.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Deflection in m / N.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    /// <summary>
    /// Value converter for formatting deflection (distance per gram force) from distance per delta gram force (µm / gf).
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterDeflectionMicronPerGf : IValueConverter
    {
        /// <summary>
        /// Conversion factor with gram force including micrometer distance conversion.
        /// </summary>
        double factor = SiUnitsBase.NewtonPerGramForce * 1000.0 * 1000.0;

        /// <summary>
        /// Converts the distance per force (m / N) to distance per delta gram force (µm / gf).
        /// </summary>
        /// <param name="value">Deflection value including distance per force.</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting string.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Deflection with distance per force formatted with distance per delta gram force with given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            // µm/gf = (m/N) * NewtonPerGramForce * 1e6, since one gram force equals
            // NewtonPerGramForce newtons. The factor is computed once per instance.
            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, this.factor);
        }

        /// <summary>
        /// Converts the distance per delta gram force (µm / gf) to distance per force (m / N).
        /// </summary>
        /// <param name="value">deflection value</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Deflection value in distance per Newton.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Divides by the same factor, so a round trip returns the original m/N value.
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, this.factor);
        }
    }

    /// <summary>
    /// Value converter for formatting deflection (gram force per distance from distance per delta gram force (µm / gf).
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class FormatterDeflectionGfPerMicron : IValueConverter
    {
        /// <summary>
        /// Conversion factor with gram force including micrometer distance conversion.
        /// </summary>
        double factor = SiUnitsBase.NewtonPerGramForce * 1000.0 * 1000.0;

        /// <summary>
        /// Converts the distance per force to gram force per distance (gf / µm).
        /// </summary>
        /// <param name="value">Deflection value with distance per force.</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">Format string to be used for returing the resulting string.</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Gram force per distance formatted with the given format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            var format = parameter as string;
            if (format != null)
            {
                // gf/µm is the reciprocal of µm/gf. A source value of zero gives positive
                // infinity, formatted with the culture's infinity symbol.
                return string.Format(culture, format, 1.0 / (this.factor * (double)value));
            }

            return (1.0 / (this.factor * (double)value)).ToString(culture);
        }

        /// <summary>
        /// Converts the gram force per distance (gf / µm) back to distance per force.
        /// </summary>
        /// <param name="value">deflection value</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">Culture. Example: en-US.</param>
        /// <returns>Deflection value in distance per force.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string values parse as null and fail, so 0 is written back.
            if (value != null && double.TryParse(value as string, NumberStyles.Float, culture, out double v))
            {
                // Inverting again returns m/N. An entry of 0 yields infinity.
                return 1.0 / (this.factor * v);
            }

            return 0;
        }
    }

    /// <summary>
    /// Angle is in radians.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class WpfFormattingConverterRadiansToDegrees : IValueConverter
    {
        /// <summary>
        /// Radians to degrees: Math.PI gives 180.
        /// </summary>
        private const double factor = 180.0 / Math.PI;

        /// <summary>
        /// Converts the radians value to degree.
        /// </summary>
        /// <param name="value">radian value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>Radians unit formatted to deg according to the format string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the degree value to radians.
        /// </summary>
        /// <param name="value">degree value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>Degree unit converted back to radians according to the format string.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Dividing by the same factor turns 180 back into Math.PI.
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }

    /// <summary>
    /// Converter between Newton and Gramforce
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class WpfFormattingConverterNewtonToGramforce : IValueConverter
    {
        /// <summary>
        /// Factor for converting from Newton to Gramforce
        /// </summary>
        private double factor = 1 / SiUnitsBase.NewtonPerGramForce;

        /// <summary>
        /// Converts the Newton value to Gramforce.
        /// </summary>
        /// <param name="value">Newton value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>Force unit in Gramforce converted according to the given format string from Newton unit.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            // Gram force = N / NewtonPerGramForce, so ConvertBack multiplies by
            // NewtonPerGramForce.
            return FormattingConverterHelper.Convert((double)value, targetType, parameter as string, culture, factor);
        }

        /// <summary>
        /// Converts the Gramforce value to Newton.
        /// </summary>
        /// <param name="value">Gramforce value</param>
        /// <param name="targetType">Target data type, not used in this example.</param>
        /// <param name="parameter">The format string, maybe null</param>
        /// <param name="culture">Formatting culture.</param>
        /// <returns>Gramforce uni converted according to the given format string to Newton.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor);
        }
    }
    /// <summary>
    /// Converts a TimeSpan to a decimal string in total number of days.
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(string))]
    public class WpfFormattingConverterTimeSpanToDays : IValueConverter
    {
        /// <summary>
        /// Converts a TimeSpan to a rounded decimal string in number of days.
        /// </summary>
        /// <param name="value">TimeSpan object</param>
        /// <param name="targetType">Not used in this example.</param>
        /// <param name="parameter">Not used in this example.</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>Number of days without decimals.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "F0" rounds to whole days: 40 hours (about 1.67 days) shows as "2".
            if (value == null)
                return Binding.DoNothing;

            // Scale original value to target unit
            var ts = (TimeSpan) value;

            // Return our formatted value
            return string.Format(culture, "{0:F0}", ts.TotalDays);
        }

        /// <summary>
        /// Converts a decimal string (in number of days) to a TimeSpan object.
        /// </summary>
        /// <param name="value">The source value. String version of number of days in decimal.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Not used in this example.</param>
        /// <param name="culture">Culture.
        /// If it contains "en-US" for example culture.NumberFormat.CurrencySymbol = "$"</param>
        /// <returns>The TimeSpan, or TimeSpan.MinValue if the value cannot be parsed.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Fractional days are accepted: "1.5" gives 36 hours.
            if (value is string s && double.TryParse(s, NumberStyles.Float, culture, out double result))
            {
                return TimeSpan.FromDays(result);
            }
            // Unparsable or non-string input writes TimeSpan.MinValue to the source.
            return TimeSpan.MinValue;
        }
    }

    /// <summary>
    /// Converter for displaying and modifying a TimeSpan in number of days.
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class TimeSpanToTotalDaysConverter : IValueConverter
    {
        /// <summary>
        /// Converts a TimeSpan to its total number of days.
        /// </summary>
        /// <param name="value">The TimeSpan value</param>
        /// <param name="targetType">Is ignored.</param>
        /// <param name="parameter">Is ignored.</param>
        /// <param name="culture">Is ignored.</param>
        /// <returns>The total days in double representation.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Binding.DoNothing;
            }

            var ts = (TimeSpan)value;

            // Returns a double, so the target does the formatting.
            return ts.TotalDays;
        }

        /// <summary>
        /// Converts the the number of days to a TimeSpan object.
        /// </summary>
        /// <param name="value">The (edited) number of days.</param>
        /// <param name="targetType">Is ignored.</param>
        /// <param name="parameter">Is ignored.</param>
        /// <param name="culture">Is ignored.</param>
        /// <returns>A TimeSpan object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses with the current culture. Null or non-numeric text makes double.Parse throw
            // instead of returning a fallback.
            return TimeSpan.FromDays(double.Parse(value as string));
        }
    }
}
