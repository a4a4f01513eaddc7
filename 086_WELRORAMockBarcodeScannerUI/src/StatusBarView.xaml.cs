using System.Windows.Controls;

namespace WELRORA.Mock.BarcodeScanner.UI
{
    /// <summary>
    /// StatusBarView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            // Loads the XAML layout; without it the panel stays empty.
            InitializeComponent();
        }
    }
}
