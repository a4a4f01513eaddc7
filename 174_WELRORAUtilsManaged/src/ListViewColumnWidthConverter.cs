/*
 * WPF converter that computes the width left for the last GridView column of a ListView so that it
 * fills the remaining space; converting back is not supported.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Abstract from this: https://stackoverflow.com/questions/353868/column-width-greedy-algorithm-best-approach-for-setting-column-widths-to-fit-ava
    /// and: https://stackoverflow.com/questions/9037977/wpf-listview-specific-column-to-auto-size-to-fill-remaining-space
    /// </summary>
    public class ListViewColumnWidthConverter : IValueConverter
    {
        public object Convert (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            ListView listview = value as ListView;
            GridView gridView = listview.View as GridView;

            double totalWidth = 0;
            // The loop stops one short of Count, so the last column is left out; e.g. ActualWidth
            // 500 with columns of 100 and 150 before it gives 500 - 250 = 250.
            for (int ii = 0; ii < gridView.Columns.Count - 1; ii++)
            {
                totalWidth += gridView.Columns[ii].Width;
            }
            return listview.ActualWidth - totalWidth;
        }

        public object ConvertBack (
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
             {
            throw new NotSupportedException ();
        }
    }
}
