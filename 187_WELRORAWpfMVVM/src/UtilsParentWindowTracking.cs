using System;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// Keeps track of the window that owns new dialogs: a dialog shown through
    /// WrapAroundShowDialogWindow is owned by the current parent and becomes the parent itself
    /// while it is open, so dialogs opened from it are owned by it.
    /// </summary>
    public static class UtilsParentWindowTracking
    {
        private static readonly object syncObject = new object();
        private static Window _currentParent;

        /// <summary>
        /// The tracked parent; without one the application's main window.
        /// </summary>
        public static Window GetCurrentParent()
        {
            lock (syncObject)
            {
                if (_currentParent != null)
                    return _currentParent;
            }
            return Application.Current?.MainWindow;
        }

        public static void SetCurrentParent(Window parent)
        {
            lock (syncObject)
            {
                _currentParent = parent;
            }
        }

        /// <summary>
        /// Shows the window modally, owned by the current parent, and makes it the parent until it
        /// is closed.
        /// </summary>
        public static bool? WrapAroundShowDialogWindow(this Window window)
        {
            Window previousParent;
            lock (syncObject)
            {
                previousParent = _currentParent;
            }
            var owner = GetCurrentParent();
            if (owner != null && owner != window && owner.IsLoaded)
                window.Owner = owner;
            SetCurrentParent(window);
            try
            {
                return window.ShowDialog();
            }
            finally
            {
                SetCurrentParent(previousParent);
            }
        }

        /// <summary>
        /// Shows the element in a modal window with the title and a Close button.
        /// </summary>
        public static bool? WrapWindowShowDialogAroundUIElement(string title, UIElement uiElement, bool isResizable = false)
        {
            var window = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = isResizable ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            var closeButton = new Button { Content = "Close", IsCancel = true, MinWidth = 75, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            closeButton.Click += (sender, e) => window.Close();
            var panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Bottom);
            panel.Children.Add(closeButton);
            if (uiElement != null)
                panel.Children.Add(uiElement);
            window.Content = panel;
            return WrapAroundShowDialogWindow(window);
        }
    }
}
