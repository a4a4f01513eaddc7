/*
 * Code-behind for a WPF user control; everything it shows comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views.Maintenance
{
    /// <summary>
    /// Interaction logic for ViewStatusLed32Bit.xaml
    /// </summary>
    public partial class ViewStatusLed32Bit : UserControl
    {
        public ViewStatusLed32Bit()
        {
            // Loads that markup.
            InitializeComponent(); 
        }
    }
}
