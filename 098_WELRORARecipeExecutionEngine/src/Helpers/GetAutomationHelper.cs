/*
 * Finds the automation recipe record to run, with the lookup chosen by the selection mode: a
 * barcode passed in, a barcode typed into a modal dialog, or a recipe name. Barcode lookups are
 * also filtered by tester serial number, while name lookups are not. The out parameter reports
 * which barcode, if any, drove the selection, so the caller can record it. A null or empty result
 * list yields null.
 */
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.RecipeExecutionEngine.ViewModels;
using WELRORA.RecipeExecutionEngine.Views;
using WELRORA.SPCDatabase;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;
using System.Diagnostics;
using System.Linq;

namespace WELRORA.RecipeExecutionEngine.Helpers
{
    internal static class GetAutomationHelper
    {
        internal static MACR_Automations GetAutomation( SelectAutomationRecipyBy selectAutomationRecipyBy, string selectionCriterium, string testerSerialNr, IAutomationDataServiceUI automationDataService, out string barcodeUsedForSelection )
        {
            // Logs the mode and both inputs before any lookup, so a failed selection can be traced
            // back to what was asked for.
            Trace.WriteLine( $@" {nameof( GetAutomation )}({
                nameof( selectAutomationRecipyBy )}: {selectAutomationRecipyBy}, {
                nameof( selectionCriterium )}: '{selectionCriterium}', {
                nameof( testerSerialNr )}: '{testerSerialNr}')" );
            switch( selectAutomationRecipyBy )
            {
                case SelectAutomationRecipyBy.Barcode :
                    barcodeUsedForSelection = selectionCriterium;
                    var automationsList = automationDataService.GetAllAutomationsWithBarcode( selectionCriterium, testerSerialNr );
                    return automationsList?.FirstOrDefault();
                case SelectAutomationRecipyBy.ManuallyEnterBarcode :
                    // The closure below captures this variable: the dialog runs through the
                    // dispatcher, and the entered value is read back from here afterwards.
                    var barCode = string.Empty;
                    TaskServices.PerformInvokeDispatcherAction( () =>
                    {
                        var viewModel = new ViewModelManualBarcodeScan();
                        var window = new ViewWindowManualBarcodeScan() { DataContext = viewModel, };
                        window.ShowDialog();
                        barCode = viewModel.GetBarcode();
                    }, nameof( GetAutomation ), true );
                    barcodeUsedForSelection = barCode;
                    var barCodeAutomationsList = automationDataService.GetAllAutomationsWithBarcode( barCode, testerSerialNr );
                    return barCodeAutomationsList?.FirstOrDefault();
                case SelectAutomationRecipyBy.RecipeName :
                    // A name lookup ignores the tester serial number and reports no barcode.
                    barcodeUsedForSelection = null;
                    var automationNameAutomationsList = automationDataService.GetAllAutomationsWithAutomationName( selectionCriterium );
                    return automationNameAutomationsList?.FirstOrDefault();
                // No mode, or any value outside the handled ones, returns null without querying
                // the data service.
                case SelectAutomationRecipyBy.None :
                default :
                    barcodeUsedForSelection = null;
                    return null;
            }
        }
    }
}
