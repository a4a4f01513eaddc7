/*
 * WPF binding converters that size and position indexed automation entries in a view, using their
 * stage positions. The multi-value converters take an origin vector, optionally an end vector, a
 * flag and a maximum distance. When the flag is false, each x is mirrored as maxDist minus x,
 * while y is always used as given. Width and height are the end minus the origin, and the margin
 * is the processed origin. Two single-value converters read a test image processing position from
 * the entry's parent container and scale its distance by one million. Every ConvertBack throws, so
 * these bindings are one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WELRORA.MoveApi;

namespace AutomationModel.Converters
{
    /// <summary>
    /// Expects five values in this order: origin vector, end vector, the bool flag, maxDist and a
    /// default width. A wrong count, or a wrong type for the origin, flag, maxDist or default,
    /// yields 0.0.
    /// </summary>
    public class IndexedAutomationContainerWidthConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 5)
                return 0.0d;

            if (values[0] is BaseXYVector originalposition)
            {
                if (values[2] is bool isSelectedOrGloballyRelative)
                {
                    if (values[3] is double maxDist)
                    {
                        if (values[4] is double defaultWidth)
                        {
                            // Mirroring when the flag is false: with maxDist 100 and origin x 20,
                            // the processed x is 80. With the flag true it stays 20.
                            BaseXYVector processedOriginPosition = new BaseXYVector {x = isSelectedOrGloballyRelative ? originalposition.x : maxDist - originalposition.x, y = originalposition.y};

                            if (values[1] is BaseXYVector endPosition)
                            {
                                BaseXYVector processedFinalPosition = new BaseXYVector();
                                processedFinalPosition.x = isSelectedOrGloballyRelative ? endPosition.x : maxDist - endPosition.x;
                                processedFinalPosition.y = originalposition.y;

                                // Only x values enter the result. Continuing the example with end
                                // x 50, the mirrored result is 50 - 80 = -30 and the unmirrored
                                // one is 50 - 20 = 30. The y copied into the final vector is not
                                // used.
                                return processedFinalPosition.x - processedOriginPosition.x;
                            }

                            // Reached when the end slot is absent or not a vector, so an entry
                            // without an end point gets the fixed default width.
                            return defaultWidth;
                        }
                    }
                }
            }

            return 0.0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Uses the same five-value order and fallbacks as the width converter, with a default height
    /// in the last slot, and returns the vertical span.
    /// </summary>
    public class IndexedAutomationEntryHeightConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 5)
                return 0.0d;

            if (values[0] is BaseXYVector originalposition)
            {
                if (values[2] is bool isSelectedOrGloballyRelative)
                {
                    if (values[3] is double maxDist)
                    {
                        if (values[4] is double defaultHeight)
                        {
                            BaseXYVector processedOriginPosition = new BaseXYVector { x = isSelectedOrGloballyRelative ? originalposition.x : maxDist - originalposition.x, y = originalposition.y };

                            if (values[1] is BaseXYVector endPosition)
                            {
                                BaseXYVector processedFinalPosition = new BaseXYVector
                                {
                                    x = isSelectedOrGloballyRelative ? endPosition.x : maxDist - originalposition.x,
                                    y = endPosition.y
                                };

                                // Only y values matter, and y is never mirrored, so the flag and
                                // maxDist do not change the result: origin y 10 and end y 35 give
                                // 25.
                                return processedFinalPosition.y - processedOriginPosition.y;
                            }

                            return defaultHeight;
                        }
                    }
                }
            }

            return 0.0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Takes three values: origin vector, flag and maxDist. The flag sits in slot 1 here, not slot
    /// 2 as in the width and height converters, and any mismatch returns a zero Thickness.
    /// </summary>
    public class IndexedAutomationEntryMarginConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 3)
                return new System.Windows.Thickness(0.0);

            if (values[0] is BaseXYVector originalposition)
            {
                if (values[1] is bool isSelectedOrGloballyRelative)
                {
                    if (values[2] is double maxDist)
                    {
                        BaseXYVector processedorigin = new BaseXYVector
                        {
                            x = isSelectedOrGloballyRelative ? originalposition.x : maxDist - originalposition.x,
                            y = originalposition.y
                        };
                        // Left and top come from the processed origin, and right and bottom stay
                        // zero: maxDist 100, x 20, y 5 and flag false give Thickness(80, 5, 0, 0).
                        return new System.Windows.Thickness(processedorigin.x, processedorigin.y, 0.0d, 0.0d);
                    }
                }
            }

            return new System.Windows.Thickness(0.0);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Handles an IndexedAutomationEntry whose Item is a TestImageProcessingEntry; any other input
    /// returns 0.
    /// </summary>
    public class IndexedAutomationEntryToTestPositionOffsetXConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Entries.IndexedAutomationEntry currentEntry)
            {
                if (currentEntry.Item is Entries.TestImageProcessingEntry testentry)
                {
                    // If there is no parent or no entry list, the interpolation gives an empty
                    // string, which the check below turns into the 0 fallback. Otherwise the
                    // entry's index in the parent list, as text, is the key for the position
                    // lookup.
                    string index = $"{testentry.GetParent()?.AutomationEntries?.IndexOf(testentry)}";
                    if (!string.IsNullOrEmpty(index))
                    {
                        TestImageProcessingPosition position = testentry.GetParent().GetTestImageProcessingPosition(index);
                        if (position != null)
                        {
                            // Scales DistX by one million, so 0.000025 becomes 25. A null position
                            // also falls back to 0.
                            return position.DistX * 1000000.0d;
                        }
                    }
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class IndexedAutomationEntryToTestPositionOffsetYConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Entries.IndexedAutomationEntry currentEntry)
            {
                if (currentEntry.Item is Entries.TestImageProcessingEntry testentry)
                {
                    // Does the same lookup as the X converter, folded into a conditional. A
                    // missing parent, empty key or null position returns 0.0; otherwise the result
                    // is DistY times one million.
                    string index = $"{testentry.GetParent()?.AutomationEntries?.IndexOf(testentry)}";
                    TestImageProcessingPosition position = string.IsNullOrEmpty(index) ? null : testentry.GetParent().GetTestImageProcessingPosition(index);
                    if (position != null)
                    {
                        return position.DistY * 1000000.0d;
                    }
                }
            }

            return 0.0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Computes exactly what IndexedAutomationContainerWidthConverter computes, with the same
    /// five-slot order, mirroring and default-width fallback.
    /// </summary>
    public class IndexedAutomationEntryWidthConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 5)
                return 0.0d;

            if (values[0] is BaseXYVector originalposition)
            {
                if (values[2] is bool isSelectedOrGloballyRelative)
                {
                    if (values[3] is double maxDist)
                    {
                        if (values[4] is double defaultWidth)
                        {
                            BaseXYVector processedOriginPosition = new BaseXYVector { x = isSelectedOrGloballyRelative ? originalposition.x : maxDist - originalposition.x, y = originalposition.y };

                            if (values[1] is BaseXYVector endPosition)
                            {
                                BaseXYVector processedFinalPosition = new BaseXYVector
                                {
                                    x = isSelectedOrGloballyRelative ? endPosition.x : maxDist - endPosition.x,
                                    y = originalposition.y
                                };
                                return processedFinalPosition.x - processedOriginPosition.x;
                            }

                            return defaultWidth;
                        }
                    }
                }
            }
            return 0.0d;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
