using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AutomationModel.Helpers
{
    public static class TreeViewSelection
    {
        /// <summary>
        /// The data item of the tree view item under the mouse (the item the click went to), or null.
        /// </summary>
        public static object TreeViewSelectionFromMouseButtonEventArgs(MouseButtonEventArgs args)
        {
            var element = args?.OriginalSource as DependencyObject;
            while (element != null && !(element is TreeViewItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            return (element as TreeViewItem)?.DataContext;
        }
    }
}
