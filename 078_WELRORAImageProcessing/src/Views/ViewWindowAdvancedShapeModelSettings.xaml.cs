/*
 * A WPF window whose code-behind only runs InitializeComponent, so all its behaviour comes from
 * the markup.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.ImageProcessing.Models;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowAdvancedShapeModelSettings.xaml
    /// </summary>
    public partial class ViewWindowAdvancedShapeModelSettings : Window
    {
        public ViewWindowAdvancedShapeModelSettings()
        {
            InitializeComponent();
        }
    }
}
