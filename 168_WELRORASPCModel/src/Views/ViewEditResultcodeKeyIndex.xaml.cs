using System.Windows;

namespace WELRORA.SPCModel.Views
{
    /// <summary>
    /// Interaction logic for ViewEditResultcodeKeyIndex.xaml
    /// </summary>
    public partial class ViewEditResultcodeKeyIndex : Window
    {
        public ViewEditResultcodeKeyIndex()
        {
            // InitializeComponent loads the XAML-defined window, so it must run before the window
            // is used.
            InitializeComponent();
        }
    }
}
