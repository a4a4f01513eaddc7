using System.Windows.Controls;

namespace WELRORA.SimpleStacklight
{
    /// <summary>
    /// Interaction logic for StatusbarItemView.xaml
    /// </summary>
    public partial class StatusbarItemView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; UIElementStatusBar supplies the DataContext.
        /// </summary>
        public StatusbarItemView()
        {
            InitializeComponent();
        }
    }
}
