/*
 * WPF binding converters that turn a double into display text and back, reading format, culture,
 * unit, factor and offset from the shared UnitCurrentTestResultPreset on every call. The first two
 * delegate to FormattingConverterHelper: one uses the preset factor and offset, the other passes
 * 1.0 with no offset. A third maps 0.0 and 1.0 to fixed words. The last returns only the preset
 * unit text. Because the preset is read per call, a change to it shows only when a binding is
 * evaluated again.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    [ValueConversion ( typeof ( double ), typeof ( string ) )]
    public class FormatterCurrentTestresultUserPreference : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            if (value == null) { return string.Empty; }

            // The exact type test means a boxed int, float or decimal is not formatted; anything
            // not exactly double falls through to UnsetValue, which tells WPF to use the binding's
            // fallback value.
            if (value.GetType () == typeof ( double ))
            {
                return FormattingConverterHelper.Convert (
                    ( double ) value, targetType, UnitCurrentTestResultPreset.Format, UnitCurrentTestResultPreset.Culture,
                    UnitCurrentTestResultPreset.Factor, UnitCurrentTestResultPreset.Offset);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            // The as cast turns any non-string into null, so how non-text or unparsable input is
            // handled is decided inside FormattingConverterHelper.ConvertBack.
            return FormattingConverterHelper.ConvertBack (
                value as string, targetType, UnitCurrentTestResultPreset.Format, UnitCurrentTestResultPreset.Culture,
                UnitCurrentTestResultPreset.Factor, UnitCurrentTestResultPreset.Offset);
        }
    }

    [ValueConversion ( typeof ( double ), typeof ( string ) )]
    public class FormatterNoFactorCurrentTestresultUserPreference : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            if (value == null) { return string.Empty; }

            if (value.GetType () == typeof ( double ))
            {
                // Same as the converter above except that 1.0 replaces the preset factor and no
                // offset is passed, in ConvertBack as well, so both directions stay consistent.
                return FormattingConverterHelper.Convert (
                    ( double ) value, targetType, UnitCurrentTestResultPreset.Format, UnitCurrentTestResultPreset.Culture,
                    1.0);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            return FormattingConverterHelper.ConvertBack (
                value as string, targetType, UnitCurrentTestResultPreset.Format, UnitCurrentTestResultPreset.Culture,
                1.0);
        }
    }

    [ValueConversion ( typeof ( double ), typeof ( string ) )]
    public class PresentBooleanToStringConverter : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            if (value == null) { return string.Empty; }

            if (value.GetType () == typeof ( double ))
            {
                // Only exactly 0.0 and 1.0 get a word; any other double, such as 0.5, falls
                // through to UnsetValue.
                if (( double ) value == 0.0) { return "Absent"; }
                else if (( double ) value == 1.0) { return "Present"; }
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            // The direct cast throws InvalidCastException for a non-string; a null string or any
            // text other than exactly "Present", including "Absent" or "present", gives 0.0.
            string stringValue = ( string ) value;
            if (stringValue == "Present") { return 1.0; }
            else { return 0.0; }
        }
    }

    public class CurrentTestresultUserPreferenceUnitName : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            // The bound value is only checked for null; its content is ignored and the preset unit
            // text is returned.
            if (value != null) { return UnitCurrentTestResultPreset.Unit; }
            return "";
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            return null;
        }
    }
}
