using System.Windows;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// The text between two quote characters, e.g. EnQuote("abc", '\'') gives 'abc'.
        /// </summary>
        public static string EnQuote(string text, char quote)
        {
            return quote + text + quote;
        }

        /// <summary>
        /// A window titled <paramref name="title"/> that shows <paramref name="content"/> above a
        /// Close button, owned by <paramref name="owner"/>. The caller shows it (Show/ShowDialog).
        /// </summary>
        public static Window GetSimpleWindowClose(string title, UIElement content, Window owner, bool isResizable = false)
        {
            var window = new Window
            {
                Title = title,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = isResizable ? ResizeMode.CanResizeWithGrip : ResizeMode.NoResize,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };

            var closeButton = new Button { Content = "Close", IsCancel = true, MinWidth = 75, Margin = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Right };
            closeButton.Click += (sender, e) => window.Close();

            var panel = new DockPanel();
            DockPanel.SetDock(closeButton, Dock.Bottom);
            panel.Children.Add(closeButton);
            panel.Children.Add(content);
            window.Content = panel;
            return window;
        }
    }
}
