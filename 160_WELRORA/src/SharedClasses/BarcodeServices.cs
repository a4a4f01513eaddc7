using System;
using System.Collections.Generic;
using WELRORA.SharedClasses.Viewmodels;
using WELRORA.SharedClasses.Views;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Barcode and OCR parsing for forms and automation: holds the tester (internal scanner), the
    /// scanner settings and the object whose ParseString receives the scanned text, and shows the
    /// parser dialog. PrepareBarcodeServices must run first; before that the getters return null.
    /// </summary>
    public static class BarcodeServices
    {
        private static ITester _tester;
        private static ISPCBarcodeProviderSettings _barcodesettings;
        private static IContainsParseString _parseStringContainer;
        private static IRemoteHost _remoteHost;

        public static void PrepareBarcodeServices(ITester tester, ISPCBarcodeProviderSettings providersettings, IContainsParseString parseStringContainer)
        {
            _tester = tester;
            _barcodesettings = providersettings;
            _parseStringContainer = parseStringContainer;
        }

        /// <summary>
        /// The host (SECS/GEM) that scanned barcodes are reported to by BarcodeSendToSecsGem.
        /// </summary>
        public static void InjectSecsGemUsingFablinkServiceUI(IRemoteHost remoteHost)
        {
            _remoteHost = remoteHost;
        }

        public static ITester GetBarcodeProvider()
        {
            return _tester;
        }

        public static IContainsParseString GetBarcodeContainer()
        {
            return _parseStringContainer;
        }

        public static ISPCBarcodeProviderSettings GetBarcodeProviderSettings()
        {
            return _barcodesettings;
        }

        /// <summary>
        /// Scans with the tester's internal scanner; null when no tester is prepared.
        /// </summary>
        public static string InternalBarcodeScan()
        {
            return GetBarcodeProvider()?.ScanBarcode();
        }

        public static void ShowInternalBarcodeControl()
        {
            UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement(Resources.ViewWindowBarcodeParser_Manual_Control, GetBarcodeProvider()?.GetUIElementScannerManualControl(), true);
        }

        /// <summary>
        /// Reports the barcode to the SECS/GEM host; without an injected host nothing is sent.
        /// </summary>
        public static void BarcodeSendToSecsGem(string barcode)
        {
            _remoteHost?.ReportBarcode(barcode);
        }

        public static bool? ShowBarcodeParser(IStringParserData parserData, bool automationParser = false)
        {
            return ShowBarcodeParser(new List<IStringParserData> { parserData }, automationParser);
        }

        /// <summary>
        /// Shows one parser per line; when the dialog is confirmed the edited text is written back
        /// to the prepared container.
        /// </summary>
        public static bool? ShowBarcodeParser(IEnumerable<IStringParserData> parserData, bool automationParser = false)
        {
            var viewmodel = new ViewModelBarcodeAndOCRParser(parserData, automationParser);
            viewmodel.ParseString = _parseStringContainer?.ParseString;

            bool? result = UtilsParentWindowTracking.WrapAroundShowDialogWindow(new ViewWindowBarcodeAndOCRParser { DataContext = viewmodel });

            if (result == true && _parseStringContainer != null)
                _parseStringContainer.ParseString = viewmodel.ParseString;

            return result;
        }
    }
}
