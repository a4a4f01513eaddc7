using System;
using System.Globalization;
using System.Windows.Data;

namespace WELRORA.WaferMapImportInf
{
    /// <summary>
    /// Bound on e.g. AvailableSize.Height, this value converter converts the available height (set to custom 3000)
    /// to a corresponding scale factor which should be applied to e.g. ContentControl.LayoutTransform.
    /// As a result the ContentControl.Content maps to the corresponding height.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class AvailableHeightToInitialContentScaleConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Maps the available height to a scale factor against a fixed design height of 3000, e.g.
        /// 1500 gives 0.5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null height returns Binding.DoNothing, so the target keeps its current scale.
            if (value == null)
            {
                return Binding.DoNothing;
            }
            return (double)value / 3000;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
