/*
 * WPF converter that shows an element only when the bound item is an indexed entry wrapping a
 * TestAtPositionEntry.
 */
using AutomationModel.Entries;
using System;
using System.Windows;
using System.Windows.Data;

namespace AutomationModel.Helpers
{
    public class VisibleIfTestAtPositionSelected : IValueConverter
    {
        /// <summary>
        /// Null, a value of another type, or a wrapper around any other entry type gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var indexedautomationentry = value as IndexedAutomationEntry;
            if (indexedautomationentry != null)
            {
                if (indexedautomationentry.Item is TestAtPositionEntry)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only: the binding source is never updated from the target.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
