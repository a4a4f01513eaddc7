using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    /// Services on a selection of measurements (sample nr, measurement nr) as the query results
    /// and the test screen offer them: export of their database records to a CSV or XML file the
    /// user chooses.
    /// </summary>
    public sealed class SPCServicesForQuery
    {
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
            string fileName = AskFileName("CSV (*.csv)|*.csv", "measurements.csv");
            if (table == null || fileName == null)
            {
                return;
            }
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
            table.TableName = "Measurement";
            table.WriteXml(fileName, XmlWriteMode.WriteSchema);
            Utils.ReportProgress($"Exported {table.Rows.Count} measurement(s) to '{fileName}'");
        }

        internal static void WriteCsv(DataTable table, string fileName, string separator)
        {
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine(string.Join(separator, table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName, separator))));
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteLine(string.Join(separator, row.ItemArray.Select(v => Quote(Convert.ToString(v, CultureInfo.CurrentCulture), separator))));
                }
            }
        }

        private static string Quote(string value, string separator)
        {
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
            ISPCDataProviderInterface dataProvider = SPCModel.GetSPCDataProviderInterface();
            if (dataProvider == null || selectedmeasurements == null)
            {
                return null;
            }
            DataTable table = null;
            foreach (Tuple<int, int> key in selectedmeasurements)
            {
                foreach (DataRowView record in dataProvider.GetRecordsForSampleNrMeasurementNr(key.Item1, key.Item2) ?? new DataRowView[0])
                {
                    if (table == null)
                    {
                        table = record.Row.Table.Clone();
                    }
                    table.ImportRow(record.Row);
                }
            }
            return table;
        }

        private static string AskFileName(string filter, string defaultName)
        {
            var dialog = new SaveFileDialog { Filter = filter, FileName = defaultName };
            return dialog.ShowDialog(UtilsParentWindowTracking.GetCurrentParent()) == true ? dialog.FileName : null;
        }
    }
}
