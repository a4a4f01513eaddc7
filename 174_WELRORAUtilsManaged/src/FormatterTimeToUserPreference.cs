/*
 * Two WPF converters that format a double as time text through FormattingConverterHelper, using
 * the format, culture and factor of the shared UnitTimePreset; neither passes an offset. The
 * NoFactor variant passes 1.0 in place of the preset factor. Null becomes an empty string and any
 * value that is not exactly a double becomes DependencyProperty.UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    [ValueConversion ( typeof ( double ), typeof ( string ) )]
    public class FormatterTimeToUserPreference : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            if (value == null) { return string.Empty; }

            if (value.GetType () == typeof ( double ))
            {
                return FormattingConverterHelper.Convert (
                    ( double ) value, targetType, UnitTimePreset.Format, UnitTimePreset.Culture, UnitTimePreset.Factor);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            // A non-string input reaches the helper as null because of the as cast; what comes
            // back then is decided by the helper.
            return FormattingConverterHelper.ConvertBack (
                value as string, targetType, UnitTimePreset.Format, UnitTimePreset.Culture, UnitTimePreset.Factor);
        }
    }

    public class FormatterTimeToUserPreferenceNoFactor : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            if (value == null) { return string.Empty; }

            if (value.GetType () == typeof ( double ))
            {
                // 1.0 replaces UnitTimePreset.Factor here and in ConvertBack, keeping the two
                // directions consistent with each other.
                return FormattingConverterHelper.Convert (
                    ( double ) value, targetType, UnitTimePreset.Format, UnitTimePreset.Culture, 1.0);
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            return FormattingConverterHelper.ConvertBack (
                value as string, targetType, UnitTimePreset.Format, UnitTimePreset.Culture, 1.0);
        }
    }
}
