using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Three booleans (a MultiBinding) to a brush: the brush of the first one that is true, the
    /// default brush when none is.
    /// </summary>
    internal class ThreeBooleansToBrushConverter : IMultiValueConverter
    {
        private readonly Brush none;
        private readonly Brush[] brushes;

        public ThreeBooleansToBrushConverter(Brush none, Brush first, Brush second, Brush third)
        {
            this.none = none;
            brushes = new[] { first, second, third };
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int index = ThreeBooleans.IndexOfFirstTrue(values);
            return index < 0 ? none : brushes[index];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Three booleans (a MultiBinding) to the text of the first one that is true; no text when
    /// none is.
    /// </summary>
    internal class ThreeBooleansToTextConverter : IMultiValueConverter
    {
        private readonly string[] texts;

        public ThreeBooleansToTextConverter(string first, string second, string third)
        {
            texts = new[] { first, second, third };
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int index = ThreeBooleans.IndexOfFirstTrue(values);
            return index < 0 ? null : texts[index];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal static class ThreeBooleans
    {
        /// <summary>
        /// Index (0..2) of the first value that is true; -1 when none is (unset values count as false).
        /// </summary>
        public static int IndexOfFirstTrue(object[] values)
        {
            for (int i = 0; values != null && i < values.Length && i < 3; i++)
            {
                if (values[i] is bool b && b)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
