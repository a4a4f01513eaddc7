/*
 * Attaches to a TreeView and mirrors its read-only SelectedItem into a bindable SelectedItem
 * dependency property. Selection changes in the tree flow into the property through the
 * SelectedItemChanged handler. A value set from the binding side affects the tree only when that
 * value is itself a TreeViewItem, which is then selected and brought into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace WELRORA.Wpf.MVVM
{
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(object),
                typeof(BindableSelectedItemBehavior),
                new UIPropertyMetadata(null, OnSelectedItemChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Data items that are not TreeViewItem containers are ignored here, so binding a plain
            // view-model object does not change the tree's selection.
            if (e.NewValue is TreeViewItem newValue)
            {
                newValue.SetValue(TreeViewItem.IsSelectedProperty, true);
                newValue.BringIntoView();
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // AssociatedObject may already be null at detach time, so the unsubscribe is guarded.
            if (AssociatedObject != null)
            {
                AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedItem = e.NewValue;
        }
    }
}
