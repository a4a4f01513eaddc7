/*
 * Dialog for a ResultCodeGroup: a list shows its result codes and a detail panel is bound to the
 * selected code. The panel is hidden when the group has no codes, and any selection change makes
 * it visible again.
 */
using System.Windows;
using System.Diagnostics;

using WELRORA.UtilsManaged;
using WELRORA.ResultCodesCore;

namespace WELRORA.Lib
{
    public partial class WindowEditResultCodeGroup : Window
    {
        public WindowEditResultCodeGroup(Window ownerWindow, ResultCodeGroup rcg)
        {
            InitializeComponent();

            Utils.CopyWindowStyle(this, ownerWindow);

            DataContext = rcg;
            lvResultCodes.ItemsSource = rcg.ResultCodes;
            if(rcg.ResultCodes != null && rcg.ResultCodes.Count > 0)
            {
                // Setting SelectedItem raises lvResultCodes_SelectionChanged, which shows the
                // detail panel and binds it, so no explicit panel setup is needed here.
                lvResultCodes.SelectedItem = rcg.ResultCodes[0];
            }
            else
            {
                spEditDetails.DataContext = null;
                spEditDetails.Visibility = Visibility.Hidden;
            }
        }

        private void MenuItemResultCodeEdit_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItemResultCodeEdit_Click");
            Utils.MessageBoxNotYetImplemented(this);
        }

        private void MenuItemResultCodeInsert_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItemResultCodeInsert_Click");
            Utils.MessageBoxNotYetImplemented(this);
        }

        private void MenuItemResultCodeDelete_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine(GetType().Name + ".MenuItemResultCodeDelete_Click");
            ResultCode rc = lvResultCodes.SelectedItem as ResultCode;
            // A code is removed only when one is selected, the DataContext is a ResultCodeGroup
            // and its ResultCodes list is not null.
            if (rc != null)
            {
                ResultCodeGroup rcg = DataContext as ResultCodeGroup;
                if (rcg != null)
                {
                    if (rcg.ResultCodes != null)
                    {
                        rcg.ResultCodes.Remove(rc);
                    }
                }
            }
            Utils.MessageBoxNotYetImplemented(this);
        }

        private void lvResultCodes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Runs on every selection change, including one that clears the selection, in which
            // case the visible panel is bound to null.
            spEditDetails.Visibility = Visibility.Visible;
            spEditDetails.DataContext = lvResultCodes.SelectedItem;
        }
    }
}
