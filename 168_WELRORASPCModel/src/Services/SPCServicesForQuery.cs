/*
 * Exports the database records of selected (sample nr, measurement nr) pairs to a CSV or XML file
 * picked in a save dialog, finds method settings from a history or method number, and switches the
 * units that query results are shown in. GetRecords gathers every record of the selection into one
 * table shaped like the first record's table. Both exports return quietly when that table or the
 * chosen file name is null. Every other member of the interface throws NotSupportedException built
 * by NotOffered, which names the calling service. The class is reached only through Instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    /// Services on a selection of measurements (sample nr, measurement nr) as the query results
    /// and the test screen offer them: export of their database records to a CSV or XML file the
    /// user chooses; the units a query is shown in, and its method settings. The report, import,
    /// graph and trigger services of the interface are offered by no screen that uses this class.
    /// </summary>
    public sealed class SPCServicesForQuery : ISPCServicesForQuery
    {
        /// <summary>
        /// The single instance; the private constructor keeps callers from making others.
        /// </summary>
        public static SPCServicesForQuery Instance { get; } = new SPCServicesForQuery();

        private SPCServicesForQuery()
        {
        }

        /// <summary>
        /// One line per measurement, the column names first, the fields separated by the list
        /// separator of the current culture.
        /// </summary>
        public void ExportMeasurementsToCsv(List<Tuple<int, int>> selectedmeasurements)
        {
            DataTable table = GetRecords(selectedmeasurements);
            // The dialog is opened after the records are gathered, so it appears even when the
            // selection yields no table; nothing is written then.
            string fileName = AskFileName("CSV (*.csv)|*.csv", "measurements.csv");
            if (table == null || fileName == null)
            {
                return;
            }
            // Values are formatted in the same culture, so with ';' as list separator and a
            // decimal comma, 2.5 is written as 2,5 and needs no quotes.
            WriteCsv(table, fileName, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            Utils.ReportProgress($"Exported {table.Rows.Count} measurement(s) to '{fileName}'");
        }

        public void ExportMeasurementsToXML(List<Tuple<int, int>> selectedmeasurements)
        {
            DataTable table = GetRecords(selectedmeasurements);
            string fileName = AskFileName("XML (*.xml)|*.xml", "measurements.xml");
            if (table == null || fileName == null)
            {
                return;
            }
            // Gives each row its element name in the file; WriteSchema puts the column definitions
            // ahead of the data.
            table.TableName = "Measurement";
            table.WriteXml(fileName, XmlWriteMode.WriteSchema);
            Utils.ReportProgress($"Exported {table.Rows.Count} measurement(s) to '{fileName}'");
        }

        internal static void WriteCsv(DataTable table, string fileName, string separator)
        {
            // The StreamWriter overwrites an existing file, and the using block closes it even
            // when a write throws.
            using (var writer = new StreamWriter(fileName))
            {
                // Header line: the column names, quoted by the same rule as the values.
                writer.WriteLine(string.Join(separator, table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName, separator))));
                foreach (DataRow row in table.Rows)
                {
                    // DBNull and null convert to an empty string, so an empty field keeps its
                    // place between separators.
                    writer.WriteLine(string.Join(separator, row.ItemArray.Select(v => Quote(Convert.ToString(v, CultureInfo.CurrentCulture), separator))));
                }
            }
        }

        private static string Quote(string value, string separator)
        {
            // A field holding the separator, a quote or a line feed is wrapped in quotes with its
            // inner quotes doubled; with ';', the value a"b;c becomes "a""b;c".
            if (value.Contains(separator) || value.Contains("\"") || value.Contains("\n"))
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        /// <summary>
        /// The records of the measurements in one table; null when there are none.
        /// </summary>
        private static DataTable GetRecords(List<Tuple<int, int>> selectedmeasurements)
        {
            // Without a provider or a selection there is nothing to export, and the caller gets
            // null.
            ISPCDataProviderInterface dataProvider = SPCModel.GetSPCDataProviderInterface();
            if (dataProvider == null || selectedmeasurements == null)
            {
                return null;
            }
            DataTable table = null;
            foreach (Tuple<int, int> key in selectedmeasurements)
            {
                // A pair whose records come back null adds nothing; if no pair has records, the
                // table stays null.
                foreach (DataRowView record in dataProvider.GetRecordsForSampleNrMeasurementNr(key.Item1, key.Item2) ?? new DataRowView[0])
                {
                    if (table == null)
                    {
                        // Clone copies only the columns of the first record's table; ImportRow
                        // then adds every record, the first one included, as a copy.
                        table = record.Row.Table.Clone();
                    }
                    table.ImportRow(record.Row);
                }
            }
            return table;
        }

        /// <summary>
        /// The history's setting when a history number is given, else the method's current one.
        /// </summary>
        public IMethod GetMethodSettingsForMethodNr(int? methodnr, int? historynr)
        {
            ISPCDataProviderInterface dataProvider = SPCModel.GetSPCDataProviderInterface();
            // When the history number yields no history, the method number below decides; without
            // a provider, both paths give null.
            ISPCMethodHistory history = historynr.HasValue ? dataProvider?.TryGetMethodHistoryFromHistorynr(historynr.Value) : null;
            if (history != null)
            {
                return dataProvider.GetMethodSetting(history);
            }
            // Null when neither number leads to settings.
            return methodnr.HasValue ? dataProvider?.GetMethodSettingFromMethodNr(methodnr.Value) : null;
        }

        public bool? ShowMethodSettingsControl(IMethod method, int? historynr)
        {
            return SPCModel.ShowMethodSettingsControl(method);
        }

        public void SyncQueryUnitsWithUserUnits(UnitSettings unitsettings)
        {
            // Changes the shared units for query results until RestoreUserUnits sets them back.
            TestResultUnitSettings.SetUnitSettings(unitsettings);
        }

        /// <summary>
        /// Back to the units of the user who is logged on.
        /// </summary>
        public void RestoreUserUnits()
        {
            // With no machine parameters or no logged-on user, null is passed on as the unit
            // settings.
            TestResultUnitSettings.SetUnitSettings(SPCModel.GetMachineParameters()?.CurrentUser?.UserUnitSettings);
        }

        public void EditReportQuery(IMethod method, List<object> allQueryData, List<Tuple<string, string>> GroupNamesAndTitles, UnitSettings unitsettings, string reportname) => throw NotOffered();
        public void ExportReportQuery(IMethod method, List<object> allQueryData, List<Tuple<string, string>> GroupNamesAndTitles, UnitSettings unitsettings, string reportname) => throw NotOffered();
        public void PrintReportQuery(IMethod method, List<object> allQueryData, List<Tuple<string, string>> GroupNamesAndTitles, UnitSettings unitsettings, string reportname) => throw NotOffered();
        public IMethod GetMethodSettingsForSensor(string sensorserialnr) => throw NotOffered();
        public bool ImportMeasurementsFromMeasurementFiles(string[] filenameswithpath, string resultspath) => throw NotOffered();
        public void TriggerExportForSelectedMeasurements(List<Tuple<int, int>> selectedmeasurements) => throw NotOffered();
        public void TriggerExportForSelectedSamples(List<int> selectedsamples, CancellationToken cancelationtoken) => throw NotOffered();
        public void ShowForceTimeGraphForSelectedMeasurements(List<Tuple<int, int>> selectedmeasurements) => throw NotOffered();
        public void ShowForceDistanceGraphForSelectedMeasurements(List<Tuple<int, int>> selectedmeasurements) => throw NotOffered();
        public void ShowGradingOverview(List<Tuple<int, int>> selectedmeasurements, IMethod method) => throw NotOffered();
        public void ShowMeasurementPictures(List<Tuple<int, int>> selectedmeasurements) => throw NotOffered();
        public void ShowTrendGraphs(IMethod method, List<object> allQueryData, List<Tuple<string, string>> GroupNamesAndTitles, UnitSettings unitsettings) => throw NotOffered();

        /// <summary>
        /// CallerMemberName fills in the calling member, so ShowTrendGraphs gives "ShowTrendGraphs
        /// is not offered on query results".
        /// </summary>
        private static NotSupportedException NotOffered([System.Runtime.CompilerServices.CallerMemberName] string service = null)
        {
            return new NotSupportedException($"{service} is not offered on query results");
        }

        private static string AskFileName(string filter, string defaultName)
        {
            var dialog = new SaveFileDialog { Filter = filter, FileName = defaultName };
            // ShowDialog returns true only when the user confirms; cancel gives false and both
            // that and null yield no file name. The current parent window owns the dialog.
            return dialog.ShowDialog(UtilsParentWindowTracking.GetCurrentParent()) == true ? dialog.FileName : null;
        }
    }
}
