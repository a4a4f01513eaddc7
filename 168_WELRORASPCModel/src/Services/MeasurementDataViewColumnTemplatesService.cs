/*
 * Loads three grid cell data templates from a XAML resource dictionary and hands them to the
 * measurement column flyweights. It also captures and reapplies the visibility of the Start, End
 * and Serial numbers columns of a measurements data grid. Saving and restoring reach the columns
 * the same way: they cast the provider to DataGridControl, take the first merged header and look
 * columns up by field name. PrepareSaveFormsLayout produces the TestScreenLayoutSettings that
 * RestoreFormsLayout later reads, so the field-name strings in both methods must stay identical.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;

namespace WELRORA.SPCModel.Services
{
    public static class MeasurementDataViewColumnTemplatesService
    {
        public static void SetColumnTemplates()
        {
            ResourceDictionary resourcesColumnTemplates = new ResourceDictionary();

            // The pack-notation directory of the assembly that holds the SPCModel type, with the
            // relative path of the template XAML appended.
            var uriString = UtilsManaged.Utils.TypeToResourceDirectoryInPackNotation(typeof(SPCModel)) + "/Views/ColumnTemplateResources.xaml";

            // Assigning Source loads the dictionary; RelativeOrAbsolute accepts whichever URI form
            // the helper returns.
            resourcesColumnTemplates.Source = new Uri(uriString, UriKind.RelativeOrAbsolute);

            // A key missing from the dictionary, or one holding something other than a
            // DataTemplate, yields null here, and that null is passed on unchanged.
            DataTemplate templateColumnNumerical   = resourcesColumnTemplates["templateColumnNumerical"] as DataTemplate;
            DataTemplate templateColumnMeasurementResult = resourcesColumnTemplates["templateColumnMeasurementResult"] as DataTemplate;
            DataTemplate templateColumnResultCode = resourcesColumnTemplates["templateColumnResultCode"] as DataTemplate;


            // The templates are passed positionally in the order numerical, measurement result,
            // result code, so this order must match the parameter order of SetDataTemplates.
            TestScreenMeasurementsColumnDataFlyWeights.SetDataTemplates(templateColumnNumerical,
                                                                        templateColumnMeasurementResult,
                                                                        templateColumnResultCode);
        }

        public static IGroupDataProvider GetGroupDataProvider(UserControl uc)
        {
            // Returns null when no DataGridControl is found or when the found control does not
            // implement IGroupDataProvider.
            return DataGridServices.FindDataGridControl(uc) as IGroupDataProvider;
        }

        public static TestScreenLayoutSettings PrepareSaveFormsLayout(object viewTestScreen, IGroupDataProvider groupdataprovider, double datagridareawidth, double chartareawidth, bool measurementviewselected)
        {
            // Returns null unless the provider is a DataGridControl, so callers must handle a null
            // layout.
            var datagridcontrol = groupdataprovider as DataGridControl;
            if (datagridcontrol != null)
            {
                // The null-conditional chain gives a null collection when there is no merged
                // header, and every column flag below then falls back to visible.
                MergedColumnCollection mergedcolumncollections = datagridcontrol
                                                                    ?.MergedHeaders
                                                                    ?.FirstOrDefault()
                                                                    ?.MergedColumns;

                // A column that is absent is saved as visible (true), for example when the grid
                // has no "End" column. The two widths and the view flag are copied straight from
                // the arguments.
                var testScreenLayoutSettings = new TestScreenLayoutSettings
                {
                    MeasurementsGridStartColumnVisible = mergedcolumncollections?.FirstOrDefault(c => c.FieldName == "Start")?.Visible ?? true,
                    MeasurementsGridEndColumnVisible = mergedcolumncollections?.FirstOrDefault(c => c.FieldName == "End")?.Visible ?? true,
                    MeasurementsGridSerialNumberColumnVisible = mergedcolumncollections?.FirstOrDefault(c => c.FieldName == "Serial numbers")?.Visible ?? true,
                    DataGridAreaWidth = datagridareawidth,
                    ChartGridAreaWidth = chartareawidth,
                    MeasurementViewSelected = measurementviewselected
                };

                return testScreenLayoutSettings;
            }

            return null;
        }

        public static void RestoreFormsLayout(IGroupDataProvider groupdataprovider, TestScreenLayoutSettings testScreenLayoutSettings)
        {
            // For anything other than a DataGridControl the method does nothing.
            var datagridcontrol = groupdataprovider as DataGridControl;
            if (datagridcontrol != null)
            {
                MergedColumnCollection mergedcolumncollections = datagridcontrol
                                                                    ?.MergedHeaders
                                                                    ?.FirstOrDefault()
                                                                    ?.MergedColumns;

                // A column that is not found keeps its current visibility. The settings object is
                // dereferenced only for columns that are found.
                var startColumn = mergedcolumncollections?.FirstOrDefault(c => c.FieldName == "Start");
                if (startColumn != null)
                {
                    startColumn.Visible = testScreenLayoutSettings.MeasurementsGridStartColumnVisible;
                }

                var endColumn = mergedcolumncollections?.FirstOrDefault(c => c.FieldName == "End");
                if (endColumn != null)
                {
                    endColumn.Visible = testScreenLayoutSettings.MeasurementsGridEndColumnVisible;
                }

                var serialnumberColumn = mergedcolumncollections?.FirstOrDefault(c => c.FieldName == "Serial numbers");
                if (serialnumberColumn != null)
                {
                    serialnumberColumn.Visible = testScreenLayoutSettings.MeasurementsGridSerialNumberColumnVisible;
                }
            }
        }
    }
}
