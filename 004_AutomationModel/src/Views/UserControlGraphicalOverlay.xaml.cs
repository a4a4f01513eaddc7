/*
 * Code-behind for a WPF user control; its constructor only loads the markup-defined layout.
 */
using System.Windows.Controls;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaktionslogik für UserControlGraphicalOverlay.xaml
    /// </summary>
    public partial class UserControlGraphicalOverlay : UserControl
    {
        public UserControlGraphicalOverlay()
        {
            InitializeComponent();
        }
    }
}
