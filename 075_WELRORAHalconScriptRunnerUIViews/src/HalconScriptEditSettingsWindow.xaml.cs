/*
 * Code-behind for a WPF window that loads its XAML layout when constructed and closes itself from
 * a click handler.
 */
using System.Windows;

namespace WELRORA.HalconScriptRunner.UI.Views
{
    /// <summary>
    /// HalconScriptEditSettingsWindow.
    /// </summary>
    public partial class HalconScriptEditSettingsWindow : Window
    {
        /// <summary>
        /// Init HalconScriptEditSettingsWindow.
        /// </summary>
        public HalconScriptEditSettingsWindow() => InitializeComponent();

        /// <summary>
        /// Close raises the Closing event, which can cancel it, before the window shuts.
        /// </summary>
        private void CloseWindow_Click(object sender, RoutedEventArgs e) => Close();
    }
}
