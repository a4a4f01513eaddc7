/*
 * Attached property that scrolls a ListBox to a value: whenever the SelectedValue set or bound on
 * the ListBox changes, the new value is passed to ScrollIntoView. It only scrolls and does not
 * change the ListBox's selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Wpf.ControlLibrary
{
    public static class ScrollToSelectedBehaviorForListBox
    {
        /// <summary>
        /// The change callback fires only when the value differs from the previous one, so setting
        /// the same item again does not scroll again.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty
            = DependencyProperty.RegisterAttached("SelectedValue", typeof(object), typeof(ScrollToSelectedBehaviorForListBox), new PropertyMetadata(null, OnSelectedValueChange));

        public static void SetSelectedValue(DependencyObject source, object value)
        {
            source.SetValue(SelectedValueProperty, value);
        }

        public static object GetSelectedValue(DependencyObject source)
        {
            return source.GetValue(SelectedValueProperty);
        }

        private static void OnSelectedValueChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ListBox).ScrollIntoView(e.NewValue);
        }
    }
}
