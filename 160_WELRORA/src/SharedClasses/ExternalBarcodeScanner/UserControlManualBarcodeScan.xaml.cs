/*
 * Modal entry window for a typed barcode: the text box gets focus at once, and OK copies its text
 * into the given scanner's ScannedBarcode and ends the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;

using System.IO.Ports;

namespace WELRORA.SharedClasses.ExternalBarcodeScanner
{
    /// <summary>
    /// Interaction logic for ViewWindowManualBarcodeScan.xaml
    /// </summary>
    public partial class ViewWindowManualBarcodeScan : Window
    {
        public ViewWindowManualBarcodeScan(ExternalBarcodeScanner externalbarcodescanner)
        {
            InitializeComponent();
            textBarcode.Focus();

            this.buttonOK.Click += (s,e) =>
            {
                if (externalbarcodescanner != null)
                    externalbarcodescanner.ScannedBarcode = textBarcode.Text;

                this.DialogResult = true;
            };
        }
    }
}
