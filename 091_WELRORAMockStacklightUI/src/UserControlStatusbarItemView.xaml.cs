using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Mock.Stacklight.UI
{
    /// <summary>
    /// UserControlStatusbarItemView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserControlStatusbarItemView : UserControl
    {
        public UserControlStatusbarItemView()
        {
            // Loads the XAML layout; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
