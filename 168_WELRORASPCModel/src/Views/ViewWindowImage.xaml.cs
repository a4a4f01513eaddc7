using System.Windows;
using System.Windows.Controls;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowImage.xaml
    /// </summary>
    public partial class ViewWindowImage : Window
    {
        /// <summary>
        /// Shows whatever DataContext the opener sets, as the grading overview does with the
        /// clicked image's context.
        /// </summary>
        public ViewWindowImage()
        {
            InitializeComponent();
        }
    }
}
