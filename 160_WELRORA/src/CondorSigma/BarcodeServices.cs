using System.Collections.Generic;
using WELRORA.CondorSigma.Viewmodels;
using WELRORA.CondorSigma.Views;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.ExternalBarcodeScanner;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CondorSigma {

    /// <summary>
    /// Static holder for the tester, scanner settings and barcode container; PrepareBarcodeServices
    /// must run first, or the getters return null and the scan and dialog calls act on nothing.
    /// </summary>
    public static class BarcodeServices {

        private static ITester _tester;
        private static ISPCBarcodeProviderSettings _barcodesettings;
        private static IContainsBarcode _barcodecontainer;

        /// <summary>
        /// Prepare the barcode services module
        /// </summary>
        /// <param name="tester">pointer to the tester object</param>
        /// <param name="providersettings">barcode provider settings</param>
        /// <param name="barcodecontainer">object that is able to contain barcode data</param>
        public static void PrepareBarcodeServices(ITester tester, ISPCBarcodeProviderSettings providersettings, IContainsBarcode barcodecontainer) {

            _barcodesettings = providersettings;
            _tester = tester;
            _barcodecontainer = barcodecontainer;
        }

        public static ITester GetBarcodeProvider() {

            return _tester;
        }

        public static IContainsBarcode GetBarcodeContainer() {

            return _barcodecontainer;
        }

        public static ISPCBarcodeProviderSettings GetBarcodeProviderSettings() {

            return _barcodesettings;
        }

        public static string InternalBarcodeScan() {

            // Gives null, without scanning, when no tester has been prepared.
            return GetBarcodeProvider()?.ScanBarcode();
        }

        /// <summary>
        /// Shows tester's internal barcode control view.
        /// </summary>
        public static void ShowInternalBarcodeControl() {

            // The dialog is passed a null element when no tester is prepared.
            UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(SharedClasses.Resources.ViewWindowBarcodeParser_Manual_Control, GetBarcodeProvider()?.GetUIElementScannerManualControl(), true);
        }

        /// <summary>
        /// Shows barcode parser control for single parser data object
        /// </summary>
        /// <param name="barcodeparserdata">barcode parser data object with parser 1 </param>
        /// <param name="automationbarcodeparser">if true, view will have checkbox that turn on if both parser 1 and parser 2 have the same values, for automation</param>
        /// <returns></returns>
        public static bool? ShowBarcodeParser(IBarcodeParserData barcodeparserdata, bool automationbarcodeparser = false) {

            return ShowBarcodeParser(new List<IBarcodeParserData>() { barcodeparserdata }, automationbarcodeparser);
        }


        /// <summary>
        /// Shows barcode parser control
        /// </summary>
        /// <param name="barcodeparserdata">barcode parser data objects, one parser is shown for each</param>
        /// <param name="automationbarcodeparser">if true, view will have checkbox that turn on if both parser 1 and parser 2 have the same values, for automation.</param>
        /// <returns></returns>
        public static bool? ShowBarcodeParser(IEnumerable<IBarcodeParserData> barcodeparserdata, bool automationbarcodeparser = false) {

            ViewModelBarcodeParser viewmodel = new ViewModelBarcodeParser(barcodeparserdata, automationbarcodeparser);

            // view model barcode internal sets internal barcode to null
            // all other parsers have barcode container observer set, which means null will be converted to default empty barcode value
            // so first, parsers have fixed scanned barcode
            // secondly internal barcode sets it's own barcode to null, in order to prevent showing POD #
            viewmodel.Barcode = _barcodecontainer?.Barcode;

            bool? result = UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowBarcodeParser() {
                DataContext = viewmodel
                });

            // The edited barcode is written back only when the dialog is confirmed; cancelling or
            // closing leaves the container unchanged.
            if(result == true && _barcodecontainer != null) {
                _barcodecontainer.Barcode = viewmodel.Barcode;
            }

            return result;
        }

        /// <summary>
        /// Shows SPC Barcode control if configured.
        /// </summary>
        /// <param name="barcodeHost"></param>
        public static void ExternalBarcodeScan(WELRORA.SigmaInterfaces.IBarcodeHost barcodeHost) {

            if (barcodeHost == null) {
                // Checked before a scanner is created, so a null host starts no scan.
                throw new System.ArgumentException("Barcode host cannot be empty");
            }

            ExternalBarcodeScanner barcodescanner = new ExternalBarcodeScanner();

            barcodescanner.StartScanning(barcodeHost);
        }
    }
}
