/*
 * Code-behind for the image viewer window. Its constructor only loads the XAML layout;
 * ViewModelGradingInfo sets DataContext to an image path string before showing it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WELRORA.GradingOverview.View
{
    /// <summary>
    /// Interaction logic for ViewWindowImageViewer.xaml
    /// </summary>
    public partial class ViewWindowImageViewer : Window
    {
        public ViewWindowImageViewer()
        {
            InitializeComponent();
        }
    }
}
