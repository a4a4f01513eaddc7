/*
 * Modal window for the concentricity tool holder wizard; its DataContext and owner are set by
 * ViewModelChangeTool.
 */
using System.Windows;

namespace WELRORA.SensorAssemblies.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowConcentricityToolHolder.xaml
    /// </summary>
    public partial class ViewWindowConcentricityToolHolder : Window
    {
        public ViewWindowConcentricityToolHolder()
        {
            InitializeComponent();
        }
    }
}
