/*
 * Shows a yes/no question through Utils.MessageBoxImpl and returns true only for Yes. When the
 * sender is a DependencyObject inside a window, the box is owned by that window and has No as its
 * default result. Otherwise an ownerless overload is used.
 */
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Wpf.MVVM
{
    public static class DialogHelper
    {
        public static bool ShowYesNoDialog(object sender, string text, string title)
        {
            Window window = null;
            if (sender is DependencyObject dependencyObject)
            {
                window = Window.GetWindow(dependencyObject);
            }

            if (window != null)
            {
                if (Utils.MessageBoxImpl.MessageBoxShow(window, text, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                    MessageBoxResult.Yes)
                {
                    return true;
                }
            }
            else
            {
                if (Utils.MessageBoxImpl.MessageBoxShow(text, title, MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
