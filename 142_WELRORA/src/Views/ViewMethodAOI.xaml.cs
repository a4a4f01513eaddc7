using System.Windows.Controls;

namespace WELRORA.Methods.Views
{
    /// <summary>
    /// Editor of an AOI method; its DataContext is a ViewModelMethodAOI.
    /// </summary>
    public partial class ViewMethodAOI : UserControl
    {
        public ViewMethodAOI()
        {
            InitializeComponent();
        }
    }
}
