using System.Windows;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Dialog for typing a barcode by hand. OK confirms the typed text (DialogResult true);
    /// Cancel or closing leaves BarcodeConfirmed false.
    /// </summary>
    public partial class WindowManualBarcodeScan : Window
    {
        public string BarcodeScanned { get; private set; }

        public bool BarcodeConfirmed { get; private set; }

        public WindowManualBarcodeScan(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            textBarcode.Focus();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            BarcodeScanned = textBarcode.Text;
            BarcodeConfirmed = true;
            DialogResult = true;
        }
    }
}
