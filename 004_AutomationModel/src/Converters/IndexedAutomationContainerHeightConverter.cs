/*
 * Computes the container height for an indexed automation view from five bound values: lowest
 * pixel, highest pixel (both BaseXYVector), a mirror flag, a maximum width and a fallback height.
 * When both pixels are present, the height is their vertical distance. With only the lowest pixel
 * it returns the fallback height, and any other input gives 0.0.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.MoveApi;

namespace AutomationModel.Converters
{
    /// <summary>
    /// Height converter for mainContainer in IndexedAutomationView
    /// </summary>
    public class IndexedAutomationContainerHeightConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 5)
                return 0.0;

            if (values[0] is BaseXYVector positionOfLowestPixel)
            {
                if (values[2] is bool mirrorAroundZeroDefault && values[3] is double maxWidth && values[4] is double height)
                {
                    // The mirror flag changes only x, so the result below depends on the two y
                    // values alone.
                    var mirroredPositionOfLowestPixel = new BaseXYVector
                    {
                        x = mirrorAroundZeroDefault ? positionOfLowestPixel.x : maxWidth - positionOfLowestPixel.x,
                        y = positionOfLowestPixel.y
                    };
                    if (values[1] is BaseXYVector positionOfHighestPixel)
                    {
                        var mirroredPositionOfPositionOfHighestPixel = new BaseXYVector();
                        mirroredPositionOfPositionOfHighestPixel.x = mirrorAroundZeroDefault ? positionOfHighestPixel.x : maxWidth - positionOfHighestPixel.x;
                        mirroredPositionOfPositionOfHighestPixel.y = positionOfHighestPixel.y;
                        // Example: lowest y 300 and highest y 120 give 180; Math.Abs keeps the
                        // result positive whichever point is higher.
                        return Math.Abs(mirroredPositionOfPositionOfHighestPixel.y - mirroredPositionOfLowestPixel.y);
                    }
                    return height;
                }
            }
            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
