namespace WELRORA.Keyence.ScannerIII
{
    using System.Windows.Controls;

    /// <summary>The scanner in the status bar: the last barcode it read.</summary>
    public partial class UserControlStatusBar : UserControl
    {
        public UserControlStatusBar()
        {
            this.InitializeComponent();
        }
    }
}
