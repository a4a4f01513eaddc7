/*
 * Code-behind for a USB communication control; its constructor only loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Interaction logic for UserControlCommunicationUsb.xaml
    /// </summary>
    public partial class UserControlCommunicationUsb : UserControl
    {
        public UserControlCommunicationUsb()
        {
            InitializeComponent();
        }
    }
}
