/*
 * Code-behind for a WPF user control; the constructor only calls InitializeComponent to load the
 * layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SharedClasses.AutogradingSettings.Views
{
    /// <summary>
    /// Interaction logic for ViewAutogradingSettings.xaml
    /// </summary>
    public partial class ViewAutogradingSettings : UserControl
    {

        public ViewAutogradingSettings()
        {
            InitializeComponent();
        }
    }
}
