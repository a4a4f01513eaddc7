using System.Windows.Controls;

namespace WELRORA.RenroMex.Views
{
    /// <summary>
    /// Interaction logic for ViewRenroMex.xaml
    /// </summary>
    public partial class ViewRenroMex : UserControl
    {
        public ViewRenroMex()
        {
            // Loads the layout from ViewRenroMex.xaml; this panel adds no behaviour.
            InitializeComponent();
        }
    }
}
