using System.Windows;
using System.Windows.Controls;

namespace WELRORA.CondorSigma.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowImage.xaml
    /// </summary>
    public partial class ViewWindowImage : Window
    {
        /// <summary>
        /// Shows whatever DataContext the opener assigns. Nothing is loaded here.
        /// </summary>
        public ViewWindowImage()
        {
            InitializeComponent();
        }
    }
}
