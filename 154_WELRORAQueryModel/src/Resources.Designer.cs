namespace WELRORA.QueryModel
{
    /// <summary>
    /// The texts of Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new System.Resources.ResourceManager("WELRORA.QueryModel.Resources", typeof(Resources).Assembly));

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static string Edit_Query_Title => ResourceManager.GetString("Edit_Query_Title", Culture);
        internal static string GroupName_All => ResourceManager.GetString("GroupName_All", Culture);
        internal static string GroupName_Fields => ResourceManager.GetString("GroupName_Fields", Culture);
        internal static string GroupName_Measurement => ResourceManager.GetString("GroupName_Measurement", Culture);
        internal static string GroupName_Results => ResourceManager.GetString("GroupName_Results", Culture);
        internal static string GroupName_Sample => ResourceManager.GetString("GroupName_Sample", Culture);
        internal static string QueryScreenAuthorisations_ControlName => ResourceManager.GetString("QueryScreenAuthorisations_ControlName", Culture);
        internal static string QueryScreenAuthorisations_ChangePrefilter => ResourceManager.GetString("QueryScreenAuthorisations_ChangePrefilter", Culture);
        internal static string QueryScreenAuthorisations_ChangeQuery => ResourceManager.GetString("QueryScreenAuthorisations_ChangeQuery", Culture);
        internal static string QueryScreenAuthorisations_DeleteMeasurement => ResourceManager.GetString("QueryScreenAuthorisations_DeleteMeasurement", Culture);
        internal static string QueryScreenAuthorisations_DeleteQuery => ResourceManager.GetString("QueryScreenAuthorisations_DeleteQuery", Culture);
        internal static string QueryScreenAuthorisations_ExportQuery => ResourceManager.GetString("QueryScreenAuthorisations_ExportQuery", Culture);
        internal static string QueryScreenAuthorisations_ImportMeasurements => ResourceManager.GetString("QueryScreenAuthorisations_ImportMeasurements", Culture);
        internal static string QueryScreenAuthorisations_ImportQuery => ResourceManager.GetString("QueryScreenAuthorisations_ImportQuery", Culture);
        internal static string QueryScreenAuthorisations_InsertQuery => ResourceManager.GetString("QueryScreenAuthorisations_InsertQuery", Culture);
        internal static string ResultsColumn_Automation => ResourceManager.GetString("ResultsColumn_Automation", Culture);
        internal static string ResultsColumn_Designation => ResourceManager.GetString("ResultsColumn_Designation", Culture);
        internal static string ResultsColumn_FormDescription => ResourceManager.GetString("ResultsColumn_FormDescription", Culture);
        internal static string ResultsColumn_FormName => ResourceManager.GetString("ResultsColumn_FormName", Culture);
        internal static string ResultsColumn_MatrixLocation => ResourceManager.GetString("ResultsColumn_MatrixLocation", Culture);
        internal static string ResultsColumn_MeasCorrelation => ResourceManager.GetString("ResultsColumn_MeasCorrelation", Culture);
        internal static string ResultsColumn_MeasDisabled => ResourceManager.GetString("ResultsColumn_MeasDisabled", Culture);
        internal static string ResultsColumn_MeasEndDate => ResourceManager.GetString("ResultsColumn_MeasEndDate", Culture);
        internal static string ResultsColumn_MeasEndTime => ResourceManager.GetString("ResultsColumn_MeasEndTime", Culture);
        internal static string ResultsColumn_MeasExport => ResourceManager.GetString("ResultsColumn_MeasExport", Culture);
        internal static string ResultsColumn_MeasRemark => ResourceManager.GetString("ResultsColumn_MeasRemark", Culture);
        internal static string ResultsColumn_MeasResult => ResourceManager.GetString("ResultsColumn_MeasResult", Culture);
        internal static string ResultsColumn_MeasResultType => ResourceManager.GetString("ResultsColumn_MeasResultType", Culture);
        internal static string ResultsColumn_MeasResultUnit => ResourceManager.GetString("ResultsColumn_MeasResultUnit", Culture);
        internal static string ResultsColumn_MeasStartDate => ResourceManager.GetString("ResultsColumn_MeasStartDate", Culture);
        internal static string ResultsColumn_MeasStartTime => ResourceManager.GetString("ResultsColumn_MeasStartTime", Culture);
        internal static string ResultsColumn_MeasurementIndex => ResourceManager.GetString("ResultsColumn_MeasurementIndex", Culture);
        internal static string ResultsColumn_MeasurementNr => ResourceManager.GetString("ResultsColumn_MeasurementNr", Culture);
        internal static string ResultsColumn_MeasurementTestTime => ResourceManager.GetString("ResultsColumn_MeasurementTestTime", Culture);
        internal static string ResultsColumn_MethodDestructive => ResourceManager.GetString("ResultsColumn_MethodDestructive", Culture);
        internal static string ResultsColumn_MethodName => ResourceManager.GetString("ResultsColumn_MethodName", Culture);
        internal static string ResultsColumn_MethodNr => ResourceManager.GetString("ResultsColumn_MethodNr", Culture);
        internal static string ResultsColumn_MethodType => ResourceManager.GetString("ResultsColumn_MethodType", Culture);
        internal static string ResultsColumn_Picture => ResourceManager.GetString("ResultsColumn_Picture", Culture);
        internal static string ResultsColumn_ResultNr => ResourceManager.GetString("ResultsColumn_ResultNr", Culture);
        internal static string ResultsColumn_ResultUnitFactor => ResourceManager.GetString("ResultsColumn_ResultUnitFactor", Culture);
        internal static string ResultsColumn_ResultcodeGroupname => ResourceManager.GetString("ResultsColumn_ResultcodeGroupname", Culture);
        internal static string ResultsColumn_ResultcodeName => ResourceManager.GetString("ResultsColumn_ResultcodeName", Culture);
        internal static string ResultsColumn_ResultcodePercentage => ResourceManager.GetString("ResultsColumn_ResultcodePercentage", Culture);
        internal static string ResultsColumn_RowNr => ResourceManager.GetString("ResultsColumn_RowNr", Culture);
        internal static string ResultsColumn_SampleEndDate => ResourceManager.GetString("ResultsColumn_SampleEndDate", Culture);
        internal static string ResultsColumn_SampleEndTime => ResourceManager.GetString("ResultsColumn_SampleEndTime", Culture);
        internal static string ResultsColumn_SampleNr => ResourceManager.GetString("ResultsColumn_SampleNr", Culture);
        internal static string ResultsColumn_SampleRemark => ResourceManager.GetString("ResultsColumn_SampleRemark", Culture);
        internal static string ResultsColumn_SampleStartDate => ResourceManager.GetString("ResultsColumn_SampleStartDate", Culture);
        internal static string ResultsColumn_SampleStartTime => ResourceManager.GetString("ResultsColumn_SampleStartTime", Culture);
        internal static string ResultsColumn_SensorSerialNr => ResourceManager.GetString("ResultsColumn_SensorSerialNr", Culture);
        internal static string ResultsColumn_TesterSerialNr => ResourceManager.GetString("ResultsColumn_TesterSerialNr", Culture);
        internal static string ResultsColumn_UserName => ResourceManager.GetString("ResultsColumn_UserName", Culture);
    }
}
