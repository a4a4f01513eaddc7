/*
 * Places the container of an indexed automation view at the top-left of the box spanned by two
 * pixel positions. The bound values are lowest pixel, highest pixel, mirror flag and maximum
 * width. The x values are mirrored when the flag is false, and then the smaller x and the smaller
 * y become the left and top margin. Without a highest pixel the lowest pixel alone sets the
 * margin, and malformed input gives a zero Thickness.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using WELRORA.MoveApi;

namespace AutomationModel.Converters
{
    public class IndexedAutomationContainerMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 4)
                return new Thickness(0);
            if (values[0] == null)
                return new Thickness(0);

            if (values[0] is BaseXYVector positionOfLowestPixel)
            {
                if (values[2] is bool mirrorAroundZeroDefault && values[3] is double maxWidth)
                {
                    // A true flag keeps x; false reflects it across maxWidth, so x 200 with
                    // maxWidth 1000 becomes 800.
                    var mirroredPositionOfLowestPixel = new BaseXYVector
                    {
                        x = mirrorAroundZeroDefault ? positionOfLowestPixel.x : maxWidth - positionOfLowestPixel.x,
                        y = positionOfLowestPixel.y
                    };
                    if (values[1] is BaseXYVector positionOfHighestPixel)
                    {
                        var mirroredPositionOfPositionOfHighestPixel = new BaseXYVector
                        {
                            x = mirrorAroundZeroDefault ? positionOfHighestPixel.x : maxWidth - positionOfHighestPixel.x,
                            y = positionOfHighestPixel.y
                        };

                        // Example: mirrored points (800, 300) and (650, 120) give left 650 and top
                        // 120, even though the two minima come from different points.
                        var leftLowestPixel = mirroredPositionOfLowestPixel.x < mirroredPositionOfPositionOfHighestPixel.x
                            ? mirroredPositionOfLowestPixel.x
                            : mirroredPositionOfPositionOfHighestPixel.x;
                        var topHighestPixel = mirroredPositionOfLowestPixel.y < mirroredPositionOfPositionOfHighestPixel.y
                            ? mirroredPositionOfLowestPixel.y
                            : mirroredPositionOfPositionOfHighestPixel.y;
                        return new Thickness(leftLowestPixel, topHighestPixel, 0, 0);
                    }
                    return new Thickness(mirroredPositionOfLowestPixel.x, mirroredPositionOfLowestPixel.y, 0, 0);
                }
            }
            return new Thickness(0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
