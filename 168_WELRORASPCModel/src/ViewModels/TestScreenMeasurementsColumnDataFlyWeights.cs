using System.Collections.Generic;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SPCModel.ViewModels.Converters;
using WELRORA.UtilsManaged;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The columns of the test screen's measurement grid that do not depend on a form: one per
    /// test result type (bound to SPCResults.(type), the dynamic result columns of a measurement),
    /// the correlation factor, the GR&amp;R comparer and the result code name and percentage. One
    /// column object per kind is kept and handed out again, so a grid that shows it keeps its
    /// width; titles follow the unit of the current user.
    /// </summary>
    public static class TestScreenMeasurementsColumnDataFlyWeights
    {
        private static readonly Dictionary<TestResultType, XceedColumnData> _resultColumns = new Dictionary<TestResultType, XceedColumnData>();
        private static DataTemplate _templateColumnNumerical;
        private static DataTemplate _templateColumnMeasurementResult;
        private static DataTemplate _templateColumnResultCode;

        public static XceedColumnData MeasurementCorrelationFactor { get; } = new XceedColumnData
        {
            FieldName = "CorrelationFactor",
            Title = "Correlation factor"
        };

        public static XceedColumnData MeasurementGRRComparer { get; } = new XceedColumnData
        {
            FieldName = "Comparer",
            Title = "GR&R comparer"
        };

        private static readonly XceedColumnData _resultcodeNameColumn = new XceedColumnData { FieldName = "SPCResultcode.CodeName" };
        private static readonly XceedColumnData _resultcodePercentageColumn = new XceedColumnData { FieldName = "ResultcodePercentage" };

        /// <summary>
        /// The cell templates from the column template resources of the test screen.
        /// </summary>
        public static void SetDataTemplates(DataTemplate templateColumnNumerical, DataTemplate templateColumnMeasurementResult, DataTemplate templateColumnResultCode)
        {
            _templateColumnNumerical = templateColumnNumerical;
            _templateColumnMeasurementResult = templateColumnMeasurementResult;
            _templateColumnResultCode = templateColumnResultCode;

            MeasurementCorrelationFactor.CellContentTemplate = _templateColumnNumerical;
            MeasurementGRRComparer.CellContentTemplate = _templateColumnNumerical;
            _resultcodeNameColumn.CellContentTemplate = _templateColumnResultCode;
            _resultcodePercentageColumn.CellContentTemplate = _templateColumnNumerical;
            foreach (XceedColumnData column in _resultColumns.Values)
            {
                column.CellContentTemplate = _templateColumnMeasurementResult;
            }
        }

        public static XceedColumnData GetColumnForTestType(TestResultType type)
        {
            if (!_resultColumns.TryGetValue(type, out XceedColumnData column))
            {
                column = new XceedColumnData
                {
                    FieldName = "SPCResults." + type,
                    CellContentTemplate = _templateColumnMeasurementResult
                };
                _resultColumns[type] = column;
            }
            column.Title = TitleForTestType(type);
            return column;
        }

        public static XceedColumnData GetResultcodeNameColumn(string groupName)
        {
            _resultcodeNameColumn.Title = groupName;
            return _resultcodeNameColumn;
        }

        public static XceedColumnData GetResultcodePercentageColumn(string groupName)
        {
            _resultcodePercentageColumn.Title = groupName + " [%]";
            return _resultcodePercentageColumn;
        }

        /// <summary>
        /// Titles of the result columns in the unit now chosen for each type. The unit of the
        /// current result type is put back afterwards.
        /// </summary>
        public static void UpdateColumnTitlesAndConverters()
        {
            TestResultType current = TestResultUnitSettings.GetCurrentTestresultType();
            foreach (KeyValuePair<TestResultType, XceedColumnData> kvp in _resultColumns)
            {
                kvp.Value.Title = TitleForTestType(kvp.Key);
            }
            TestResultUnitSettings.SetUserUnitforTestResult(current);
        }

        /// <summary>
        /// Description of the type with its unit, for example "Peak force [cN]".
        /// </summary>
        private static string TitleForTestType(TestResultType type)
        {
            TestResultUnitSettings.SetUserUnitforTestResult(type);
            return CustomEnumTypeConverter<TestResultType>.GetDescription(type) + " " + UnitCurrentTestResultPreset.UnitInBrackets;
        }
    }
}
