using System.Windows.Controls;

namespace WELRORA.Lights.UI.Views
{
    /// <summary>
    /// Switches and dims the lights of a camera; its DataContext is a ViewModelLights.
    /// </summary>
    public partial class UserControlLight : UserControl
    {
        public UserControlLight()
        {
            InitializeComponent();
        }
    }
}
