using System.Windows;

namespace WELRORA.Rorze.WaferLoader
{
    /// <summary>
    /// Asks the operator for the type of the wafer when the loader has not told it.
    /// </summary>
    public partial class WindowMessageBoxAskWaferType : Window
    {
        public WindowMessageBoxAskWaferType()
        {
            InitializeComponent();
        }

        public WaferType SelectedWaferType { get; private set; } = WaferType.Unknown;

        private void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            SelectedWaferType = WaferType.Normal;
            DialogResult = true;
        }

        private void btnFramed_Click(object sender, RoutedEventArgs e)
        {
            SelectedWaferType = WaferType.Framed;
            DialogResult = true;
        }
    }
}
