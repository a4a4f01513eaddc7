using System.Windows.Controls;

namespace WELRORA.PLC.ErrorHandling.Views
{
    /// <summary>
    /// Interaction logic for ViewErrorList.xaml
    /// </summary>
    public partial class ViewErrorList : UserControl
    {
        public ViewErrorList()
        {
            // Loads the layout from ViewErrorList.xaml; without it the control shows nothing.
            InitializeComponent();
        }
    }
}
