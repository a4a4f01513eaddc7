/*
 * Code-behind for a window whose constructor only loads its XAML layout.
 */
using System.Windows;

namespace WELRORA.SharedClasses.MeasurementFileNameAdditionalInfo.View
{
    /// <summary>
    /// Interaction logic for ViewMeasurementFileNameAdditionalInfo.xaml
    /// </summary>
    public partial class ViewMeasurementFieldNameAdditionalInfo : Window
    {
        public ViewMeasurementFieldNameAdditionalInfo()
        {
            InitializeComponent();
        }
    }
}
