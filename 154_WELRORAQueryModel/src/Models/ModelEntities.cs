namespace WELRORA.QueryModel.Models
{
    using WELRORA.NuGet.UtilsManaged;

    // The rows the query rules select for the editors' pick lists. Dapper maps each column alias
    // of SpcQueryRules to the property of the same name.

    /// <summary>A method (newest history) that has measurements.</summary>
    public class ModelMethodEntity : MethodItem
    {
    }

    /// <summary>A sample field (FIELD_Fields).</summary>
    public class ModelFieldEntity
    {
        public int FieldNr { get; set; }
        public string FieldName { get; set; }
    }

    /// <summary>A value of a sample field (FITM_FieldItems).</summary>
    public class ModelFieldItemEntity : FIELDItem
    {
    }

    /// <summary>A form (FORM_Forms); the queries select Name or Description.</summary>
    public class ModelFormEntity
    {
        public int FormNr { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A result code group (RCGR_ResultcodeGroups).</summary>
    public class ModelResultcodeGroupEntity
    {
        public int ResultcodeGroupNr { get; set; }
        public string Description { get; set; }
    }

    /// <summary>A result code (RCOD_Resultcodes) with the description of its group.</summary>
    public class ModelResultcodeEntity
    {
        public byte ResultcodeNr { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }
        public long ResultcodeIndex { get; set; }
    }

    /// <summary>A user that made measurements (UHIS_UserHistory).</summary>
    public class ModelUserEntity
    {
        public int UserNr { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>A sensor (SSET_SensorSetting).</summary>
    public class ModelSensorEntity
    {
        public string SensorSerialNr { get; set; }
    }

    /// <summary>A tester (TSET_TesterSetting).</summary>
    public class ModelTesterEntity
    {
        public int TesterSettingNr { get; set; }
        public string TesterSerialNr { get; set; }
    }

    /// <summary>An automation (MACR_Automations).</summary>
    public class ModelAutomationEntity
    {
        public int AutomationNr { get; set; }
        public string AutomationName { get; set; }
        public string ApplicationName { get; set; }
        public string Barcode { get; set; }
    }

    /// <summary>One distinct value of a measurement column.</summary>
    public class ModelMeasurementValue
    {
        public object MeasurementFieldValue { get; set; }
    }

    /// <summary>A current user unit (CURU_CurrentUserUnits); the columns keep their names.</summary>
    public class ModelUserUnitEntity
    {
        public byte CURU_CurrentUserUnits_ResultNr { get; set; }
        public string CURU_CurrentUserUnit_UnitName { get; set; }
        public double CURU_CurrentUserUnit_UnitFactor { get; set; }
        public string CURU_CurrentUserUnit_UnitPicture { get; set; }
        public string CURU_CurrentUserUnit_Unit { get; set; }
        public byte CURU_CurrentUserUnit_Decimals { get; set; }
    }

    /// <summary>A group of the fields offered to the filter (all, measurement, sample, results, fields).</summary>
    public class ModelAvailableFieldsGroupingForFilter
    {
        public string GroupName { get; set; }
        public string GroupDescription { get; set; }
    }

    /// <summary>The page and the sorting of a result query.</summary>
    public class ModelResultEntityFilter
    {
        /// <summary>Rows after this row number are returned.</summary>
        public int StartIndex { get; set; }
        /// <summary>The number of rows returned.</summary>
        public int EndIndex { get; set; }
        public string SortingFieldName { get; set; }
        /// <summary>ASC or DESC.</summary>
        public string SortingFieldValue { get; set; }
    }

    /// <summary>The SQL pieces that FilterQueryConditions builds from the prefilter items.</summary>
    public class ModelFilterResult
    {
        public string QueryCriteria { get; set; }
        public string FieldNames { get; set; }
        public string FieldNamesSelectQuery { get; set; }
        public string FieldNamesWhereCondition { get; set; }
        public string FieldsPivotTable { get; set; }
        public string FieldPromptNames { get; set; }
    }
}
