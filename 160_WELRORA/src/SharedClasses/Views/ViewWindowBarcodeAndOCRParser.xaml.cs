/*
 * Code-behind for the barcode and OCR parser window. The OK button writes an operator log entry
 * and then sets DialogResult to true, which closes a window shown with ShowDialog and reports
 * success.
 */
using System.Windows;
using WELRORA.UtilsManaged45;

namespace WELRORA.SharedClasses.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowBarcodeAndOCRParser.xaml
    /// </summary>
    public partial class ViewWindowBarcodeAndOCRParser : Window
    {
        public ViewWindowBarcodeAndOCRParser()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnOk_Click");

            this.DialogResult = true;
        }
    }
}
