using System;
using System.Windows;
using System.Windows.Input;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Return key traversal attached property class
    /// </summary>
    public class EnterKeyTraversal
    {
        /// <summary>
        /// Binding attached property for returning key traversal
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(EnterKeyTraversal),
                new UIPropertyMetadata(false, IsEnabledChanged));

        /// <summary>
        /// Set the property value
        /// </summary>
        /// <param name="obj">Reference of DependencyObject</param>
        /// <param name="value">Boolean value indicating whether the property is enabled</param>
        public static void SetIsEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledProperty, value);
        }
        /// <summary>
        /// Get the property value
        /// </summary>
        /// <param name="obj">Reference of DependencyObject</param>
        public static bool GetIsEnabled(DependencyObject obj)
        {
            return (bool)(obj.GetValue(IsEnabledProperty));
        }

        /// <summary>
        /// UE for returning key traversal
        /// </summary>
        private static void UE_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marking Enter handled keeps the focused control from also acting on it; the
                // synthetic Tab then moves focus along the normal tab order.
                e.Handled = true;
                // SendWait blocks until the Tab keystroke has been processed, and needs the
                // Windows Forms assembly referenced.
                System.Windows.Forms.SendKeys.SendWait("{TAB}");
            }
        }

        /// <summary>
        /// UE to specify if property is unloaded
        /// </summary>
        private static void UE_Unloaded(object sender, RoutedEventArgs e)
        {
            var item = sender as FrameworkElement;
            if (item == null) return;
            // Both handlers go on unload; they are attached again when the element is loaded
            // again while IsEnabled is still true.
            item.Unloaded -= UE_Unloaded;
            item.PreviewKeyDown -= UE_PreviewKeyDown;
            item.Loaded -= UE_Loaded;
            item.Loaded += UE_Loaded;
        }

        /// <summary>
        /// UE to specify if property is loaded again
        /// </summary>
        private static void UE_Loaded(object sender, RoutedEventArgs e)
        {
            var item = sender as FrameworkElement;
            if (item == null) return;
            item.Loaded -= UE_Loaded;
            if (!GetIsEnabled(item)) return;
            item.Unloaded -= UE_Unloaded;
            item.Unloaded += UE_Unloaded;
            item.PreviewKeyDown -= UE_PreviewKeyDown;
            item.PreviewKeyDown += UE_PreviewKeyDown;
        }

        /// <summary>
        /// UE for property changed
        /// </summary>
        private static void IsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var o = d as FrameworkElement;
            // Only FrameworkElement provides Unloaded, so on any other DependencyObject the
            // setting has no effect.
            if (o == null) return;
            if ((bool)e.NewValue)
            {
                o.Unloaded += UE_Unloaded;
                o.PreviewKeyDown += UE_PreviewKeyDown;
            }
            else
            {
                o.PreviewKeyDown -= UE_PreviewKeyDown;
            }
        }
    }

}
