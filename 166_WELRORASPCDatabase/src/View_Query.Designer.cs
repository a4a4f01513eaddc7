namespace WELRORA.SPCDatabase {
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="View_Query")]
    [global::System.Serializable()]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class View_Query : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject {
        /// <summary>
        /// Create a new View_Query object.
        /// </summary>
        /// <param name="mEAS_MeasurementNr">Initial value of the MEAS_MeasurementNr property.</param>
        /// <param name="mEAS_Disabled">Initial value of the MEAS_Disabled property.</param>
        /// <param name="mEAS_TesterHistoryNr">Initial value of the MEAS_TesterHistoryNr property.</param>
        /// <param name="mEAS_UserHistoryNr">Initial value of the MEAS_UserHistoryNr property.</param>
        /// <param name="mRES_Export">Initial value of the MRES_Export property.</param>
        /// <param name="mRES_Correlation">Initial value of the MRES_Correlation property.</param>
        /// <param name="mRES_Result">Initial value of the MRES_Result property.</param>
        /// <param name="mRES_SensorHistoryNr">Initial value of the MRES_SensorHistoryNr property.</param>
        /// <param name="mRES_ResultNr">Initial value of the MRES_ResultNr property.</param>
        /// <param name="mRES_MeasurementNr">Initial value of the MRES_MeasurementNr property.</param>
        /// <param name="mRES_SampleNr">Initial value of the MRES_SampleNr property.</param>
        /// <param name="cURU_CurrentUserUnit_UnitFactor">Initial value of the CURU_CurrentUserUnit_UnitFactor property.</param>
        /// <param name="cURU_CurrentUserUnit_UnitName">Initial value of the CURU_CurrentUserUnit_UnitName property.</param>
        /// <param name="cURU_CurrentUserUnit_Unit">Initial value of the CURU_CurrentUserUnit_Unit property.</param>
        /// <param name="calcResults">Initial value of the CalcResults property.</param>
        /// <param name="mRES_PrimaryKey">Initial value of the MRES_PrimaryKey property.</param>
        /// <param name="mRES_LFL">Initial value of the MRES_LFL property.</param>
        /// <param name="mRES_UFL">Initial value of the MRES_UFL property.</param>
        /// <param name="mRES_LSL">Initial value of the MRES_LSL property.</param>
        /// <param name="mRES_USL">Initial value of the MRES_USL property.</param>
        /// <param name="cURU_CurrentUserUnit_Decimals">Initial value of the CURU_CurrentUserUnit_Decimals property.</param>
        /// <param name="mEAS_Index">Initial value of the MEAS_Index property.</param>
        public static global::WELRORA.SPCDatabase.View_Query CreateView_Query(global::System.Int32 mEAS_MeasurementNr, global::System.Boolean mEAS_Disabled, global::System.Int32 mEAS_TesterHistoryNr, global::System.Int32 mEAS_UserHistoryNr, global::System.Boolean mRES_Export, global::System.Double mRES_Correlation, global::System.Double mRES_Result, global::System.Int32 mRES_SensorHistoryNr, global::System.Byte mRES_ResultNr, global::System.Int32 mRES_MeasurementNr, global::System.Int32 mRES_SampleNr, global::System.Double cURU_CurrentUserUnit_UnitFactor, global::System.String cURU_CurrentUserUnit_UnitName, global::System.String cURU_CurrentUserUnit_Unit, global::System.Double calcResults, global::System.Int64 mRES_PrimaryKey, global::System.Double mRES_LFL, global::System.Double mRES_UFL, global::System.Double mRES_LSL, global::System.Double mRES_USL, global::System.Byte cURU_CurrentUserUnit_Decimals, global::System.Int64 mEAS_Index) {
            View_Query view_Query = new View_Query();
            view_Query.MEAS_MeasurementNr = mEAS_MeasurementNr;
            view_Query.MEAS_Disabled = mEAS_Disabled;
            view_Query.MEAS_TesterHistoryNr = mEAS_TesterHistoryNr;
            view_Query.MEAS_UserHistoryNr = mEAS_UserHistoryNr;
            view_Query.MRES_Export = mRES_Export;
            view_Query.MRES_Correlation = mRES_Correlation;
            view_Query.MRES_Result = mRES_Result;
            view_Query.MRES_SensorHistoryNr = mRES_SensorHistoryNr;
            view_Query.MRES_ResultNr = mRES_ResultNr;
            view_Query.MRES_MeasurementNr = mRES_MeasurementNr;
            view_Query.MRES_SampleNr = mRES_SampleNr;
            view_Query.CURU_CurrentUserUnit_UnitFactor = cURU_CurrentUserUnit_UnitFactor;
            view_Query.CURU_CurrentUserUnit_UnitName = cURU_CurrentUserUnit_UnitName;
            view_Query.CURU_CurrentUserUnit_Unit = cURU_CurrentUserUnit_Unit;
            view_Query.CalcResults = calcResults;
            view_Query.MRES_PrimaryKey = mRES_PrimaryKey;
            view_Query.MRES_LFL = mRES_LFL;
            view_Query.MRES_UFL = mRES_UFL;
            view_Query.MRES_LSL = mRES_LSL;
            view_Query.MRES_USL = mRES_USL;
            view_Query.CURU_CurrentUserUnit_Decimals = cURU_CurrentUserUnit_Decimals;
            view_Query.MEAS_Index = mEAS_Index;
            return view_Query;
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SAMP_SampNr {
            get {
                return _SAMP_SampNr;
            }
            set {
                OnSAMP_SampNrChanging(value);
                ReportPropertyChanging("SAMP_SampNr");
                _SAMP_SampNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_SampNr");
                OnSAMP_SampNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SAMP_SampNr;
        partial void OnSAMP_SampNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSAMP_SampNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MEAS_MeasurementNr {
            get {
                return _MEAS_MeasurementNr;
            }
            set {
                if (_MEAS_MeasurementNr != value) {
                    OnMEAS_MeasurementNrChanging(value);
                    ReportPropertyChanging("MEAS_MeasurementNr");
                    _MEAS_MeasurementNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEAS_MeasurementNr");
                    OnMEAS_MeasurementNrChanged();
                }
            }
        }
        private global::System.Int32 _MEAS_MeasurementNr;
        partial void OnMEAS_MeasurementNrChanging(global::System.Int32 value);
        partial void OnMEAS_MeasurementNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MEAS_StartDate {
            get {
                return _MEAS_StartDate;
            }
            set {
                OnMEAS_StartDateChanging(value);
                ReportPropertyChanging("MEAS_StartDate");
                _MEAS_StartDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_StartDate");
                OnMEAS_StartDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MEAS_StartDate;
        partial void OnMEAS_StartDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMEAS_StartDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MEAS_StartTime {
            get {
                return _MEAS_StartTime;
            }
            set {
                OnMEAS_StartTimeChanging(value);
                ReportPropertyChanging("MEAS_StartTime");
                _MEAS_StartTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_StartTime");
                OnMEAS_StartTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MEAS_StartTime;
        partial void OnMEAS_StartTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMEAS_StartTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MEAS_EndDate {
            get {
                return _MEAS_EndDate;
            }
            set {
                OnMEAS_EndDateChanging(value);
                ReportPropertyChanging("MEAS_EndDate");
                _MEAS_EndDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_EndDate");
                OnMEAS_EndDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MEAS_EndDate;
        partial void OnMEAS_EndDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMEAS_EndDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MEAS_EndTime {
            get {
                return _MEAS_EndTime;
            }
            set {
                OnMEAS_EndTimeChanging(value);
                ReportPropertyChanging("MEAS_EndTime");
                _MEAS_EndTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_EndTime");
                OnMEAS_EndTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MEAS_EndTime;
        partial void OnMEAS_EndTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMEAS_EndTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String RCGR_ResultcodeGroupDescription {
            get {
                return _RCGR_ResultcodeGroupDescription;
            }
            set {
                OnRCGR_ResultcodeGroupDescriptionChanging(value);
                ReportPropertyChanging("RCGR_ResultcodeGroupDescription");
                _RCGR_ResultcodeGroupDescription = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RCGR_ResultcodeGroupDescription");
                OnRCGR_ResultcodeGroupDescriptionChanged();
            }
        }
        private global::System.String _RCGR_ResultcodeGroupDescription;
        partial void OnRCGR_ResultcodeGroupDescriptionChanging(global::System.String value);
        partial void OnRCGR_ResultcodeGroupDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String RCOD_ResultcodeDescription {
            get {
                return _RCOD_ResultcodeDescription;
            }
            set {
                OnRCOD_ResultcodeDescriptionChanging(value);
                ReportPropertyChanging("RCOD_ResultcodeDescription");
                _RCOD_ResultcodeDescription = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RCOD_ResultcodeDescription");
                OnRCOD_ResultcodeDescriptionChanged();
            }
        }
        private global::System.String _RCOD_ResultcodeDescription;
        partial void OnRCOD_ResultcodeDescriptionChanging(global::System.String value);
        partial void OnRCOD_ResultcodeDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Byte> MEAS_Percentage {
            get {
                return _MEAS_Percentage;
            }
            set {
                OnMEAS_PercentageChanging(value);
                ReportPropertyChanging("MEAS_Percentage");
                _MEAS_Percentage = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_Percentage");
                OnMEAS_PercentageChanged();
            }
        }
        private global::System.Nullable<global::System.Byte> _MEAS_Percentage;
        partial void OnMEAS_PercentageChanging(global::System.Nullable<global::System.Byte> value);
        partial void OnMEAS_PercentageChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MEAS_Remark {
            get {
                return _MEAS_Remark;
            }
            set {
                OnMEAS_RemarkChanging(value);
                ReportPropertyChanging("MEAS_Remark");
                _MEAS_Remark = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MEAS_Remark");
                OnMEAS_RemarkChanged();
            }
        }
        private global::System.String _MEAS_Remark;
        partial void OnMEAS_RemarkChanging(global::System.String value);
        partial void OnMEAS_RemarkChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean MEAS_Disabled {
            get {
                return _MEAS_Disabled;
            }
            set {
                if (_MEAS_Disabled != value) {
                    OnMEAS_DisabledChanging(value);
                    ReportPropertyChanging("MEAS_Disabled");
                    _MEAS_Disabled = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEAS_Disabled");
                    OnMEAS_DisabledChanged();
                }
            }
        }
        private global::System.Boolean _MEAS_Disabled;
        partial void OnMEAS_DisabledChanging(global::System.Boolean value);
        partial void OnMEAS_DisabledChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SAMP_StartDate {
            get {
                return _SAMP_StartDate;
            }
            set {
                OnSAMP_StartDateChanging(value);
                ReportPropertyChanging("SAMP_StartDate");
                _SAMP_StartDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_StartDate");
                OnSAMP_StartDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SAMP_StartDate;
        partial void OnSAMP_StartDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSAMP_StartDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SAMP_StartTime {
            get {
                return _SAMP_StartTime;
            }
            set {
                OnSAMP_StartTimeChanging(value);
                ReportPropertyChanging("SAMP_StartTime");
                _SAMP_StartTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_StartTime");
                OnSAMP_StartTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SAMP_StartTime;
        partial void OnSAMP_StartTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSAMP_StartTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SAMP_EndDate {
            get {
                return _SAMP_EndDate;
            }
            set {
                OnSAMP_EndDateChanging(value);
                ReportPropertyChanging("SAMP_EndDate");
                _SAMP_EndDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_EndDate");
                OnSAMP_EndDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SAMP_EndDate;
        partial void OnSAMP_EndDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSAMP_EndDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SAMP_EndTime {
            get {
                return _SAMP_EndTime;
            }
            set {
                OnSAMP_EndTimeChanging(value);
                ReportPropertyChanging("SAMP_EndTime");
                _SAMP_EndTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_EndTime");
                OnSAMP_EndTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SAMP_EndTime;
        partial void OnSAMP_EndTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSAMP_EndTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SAMP_Remark {
            get {
                return _SAMP_Remark;
            }
            set {
                OnSAMP_RemarkChanging(value);
                ReportPropertyChanging("SAMP_Remark");
                _SAMP_Remark = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SAMP_Remark");
                OnSAMP_RemarkChanged();
            }
        }
        private global::System.String _SAMP_Remark;
        partial void OnSAMP_RemarkChanging(global::System.String value);
        partial void OnSAMP_RemarkChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FORM_Name {
            get {
                return _FORM_Name;
            }
            set {
                OnFORM_NameChanging(value);
                ReportPropertyChanging("FORM_Name");
                _FORM_Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FORM_Name");
                OnFORM_NameChanged();
            }
        }
        private global::System.String _FORM_Name;
        partial void OnFORM_NameChanging(global::System.String value);
        partial void OnFORM_NameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FORM_Description {
            get {
                return _FORM_Description;
            }
            set {
                OnFORM_DescriptionChanging(value);
                ReportPropertyChanging("FORM_Description");
                _FORM_Description = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FORM_Description");
                OnFORM_DescriptionChanged();
            }
        }
        private global::System.String _FORM_Description;
        partial void OnFORM_DescriptionChanging(global::System.String value);
        partial void OnFORM_DescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MHIS_MethodName {
            get {
                return _MHIS_MethodName;
            }
            set {
                OnMHIS_MethodNameChanging(value);
                ReportPropertyChanging("MHIS_MethodName");
                _MHIS_MethodName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MHIS_MethodName");
                OnMHIS_MethodNameChanged();
            }
        }
        private global::System.String _MHIS_MethodName;
        partial void OnMHIS_MethodNameChanging(global::System.String value);
        partial void OnMHIS_MethodNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MHIS_ModificationDate {
            get {
                return _MHIS_ModificationDate;
            }
            set {
                OnMHIS_ModificationDateChanging(value);
                ReportPropertyChanging("MHIS_ModificationDate");
                _MHIS_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MHIS_ModificationDate");
                OnMHIS_ModificationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MHIS_ModificationDate;
        partial void OnMHIS_ModificationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMHIS_ModificationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MHIS_ModificationTime {
            get {
                return _MHIS_ModificationTime;
            }
            set {
                OnMHIS_ModificationTimeChanging(value);
                ReportPropertyChanging("MHIS_ModificationTime");
                _MHIS_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MHIS_ModificationTime");
                OnMHIS_ModificationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MHIS_ModificationTime;
        partial void OnMHIS_ModificationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMHIS_ModificationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MHIS_MethodType {
            get {
                return _MHIS_MethodType;
            }
            set {
                OnMHIS_MethodTypeChanging(value);
                ReportPropertyChanging("MHIS_MethodType");
                _MHIS_MethodType = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MHIS_MethodType");
                OnMHIS_MethodTypeChanged();
            }
        }
        private global::System.String _MHIS_MethodType;
        partial void OnMHIS_MethodTypeChanging(global::System.String value);
        partial void OnMHIS_MethodTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> MHIS_Destructive {
            get {
                return _MHIS_Destructive;
            }
            set {
                OnMHIS_DestructiveChanging(value);
                ReportPropertyChanging("MHIS_Destructive");
                _MHIS_Destructive = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MHIS_Destructive");
                OnMHIS_DestructiveChanged();
            }
        }
        private global::System.Nullable<global::System.Boolean> _MHIS_Destructive;
        partial void OnMHIS_DestructiveChanging(global::System.Nullable<global::System.Boolean> value);
        partial void OnMHIS_DestructiveChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UHIS_UserName {
            get {
                return _UHIS_UserName;
            }
            set {
                OnUHIS_UserNameChanging(value);
                ReportPropertyChanging("UHIS_UserName");
                _UHIS_UserName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UHIS_UserName");
                OnUHIS_UserNameChanged();
            }
        }
        private global::System.String _UHIS_UserName;
        partial void OnUHIS_UserNameChanging(global::System.String value);
        partial void OnUHIS_UserNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String UHIS_UserGroupName {
            get {
                return _UHIS_UserGroupName;
            }
            set {
                OnUHIS_UserGroupNameChanging(value);
                ReportPropertyChanging("UHIS_UserGroupName");
                _UHIS_UserGroupName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UHIS_UserGroupName");
                OnUHIS_UserGroupNameChanged();
            }
        }
        private global::System.String _UHIS_UserGroupName;
        partial void OnUHIS_UserGroupNameChanging(global::System.String value);
        partial void OnUHIS_UserGroupNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> UHIS_ModificationDate {
            get {
                return _UHIS_ModificationDate;
            }
            set {
                OnUHIS_ModificationDateChanging(value);
                ReportPropertyChanging("UHIS_ModificationDate");
                _UHIS_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_ModificationDate");
                OnUHIS_ModificationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _UHIS_ModificationDate;
        partial void OnUHIS_ModificationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnUHIS_ModificationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> UHIS_ModificationTime {
            get {
                return _UHIS_ModificationTime;
            }
            set {
                OnUHIS_ModificationTimeChanging(value);
                ReportPropertyChanging("UHIS_ModificationTime");
                _UHIS_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_ModificationTime");
                OnUHIS_ModificationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _UHIS_ModificationTime;
        partial void OnUHIS_ModificationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnUHIS_ModificationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String THIS_TesterSerialNr {
            get {
                return _THIS_TesterSerialNr;
            }
            set {
                OnTHIS_TesterSerialNrChanging(value);
                ReportPropertyChanging("THIS_TesterSerialNr");
                _THIS_TesterSerialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("THIS_TesterSerialNr");
                OnTHIS_TesterSerialNrChanged();
            }
        }
        private global::System.String _THIS_TesterSerialNr;
        partial void OnTHIS_TesterSerialNrChanging(global::System.String value);
        partial void OnTHIS_TesterSerialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> THIS_ModificationDate {
            get {
                return _THIS_ModificationDate;
            }
            set {
                OnTHIS_ModificationDateChanging(value);
                ReportPropertyChanging("THIS_ModificationDate");
                _THIS_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_ModificationDate");
                OnTHIS_ModificationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _THIS_ModificationDate;
        partial void OnTHIS_ModificationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnTHIS_ModificationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> THIS_ModificationTime {
            get {
                return _THIS_ModificationTime;
            }
            set {
                OnTHIS_ModificationTimeChanging(value);
                ReportPropertyChanging("THIS_ModificationTime");
                _THIS_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_ModificationTime");
                OnTHIS_ModificationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _THIS_ModificationTime;
        partial void OnTHIS_ModificationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnTHIS_ModificationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SHIS_SensorSerialNr {
            get {
                return _SHIS_SensorSerialNr;
            }
            set {
                OnSHIS_SensorSerialNrChanging(value);
                ReportPropertyChanging("SHIS_SensorSerialNr");
                _SHIS_SensorSerialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SHIS_SensorSerialNr");
                OnSHIS_SensorSerialNrChanged();
            }
        }
        private global::System.String _SHIS_SensorSerialNr;
        partial void OnSHIS_SensorSerialNrChanging(global::System.String value);
        partial void OnSHIS_SensorSerialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SHIS_ModificationDate {
            get {
                return _SHIS_ModificationDate;
            }
            set {
                OnSHIS_ModificationDateChanging(value);
                ReportPropertyChanging("SHIS_ModificationDate");
                _SHIS_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SHIS_ModificationDate");
                OnSHIS_ModificationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SHIS_ModificationDate;
        partial void OnSHIS_ModificationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSHIS_ModificationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SHIS_ModificationTime {
            get {
                return _SHIS_ModificationTime;
            }
            set {
                OnSHIS_ModificationTimeChanging(value);
                ReportPropertyChanging("SHIS_ModificationTime");
                _SHIS_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SHIS_ModificationTime");
                OnSHIS_ModificationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SHIS_ModificationTime;
        partial void OnSHIS_ModificationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSHIS_ModificationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MHIS_MethodNr {
            get {
                return _MHIS_MethodNr;
            }
            set {
                OnMHIS_MethodNrChanging(value);
                ReportPropertyChanging("MHIS_MethodNr");
                _MHIS_MethodNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MHIS_MethodNr");
                OnMHIS_MethodNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MHIS_MethodNr;
        partial void OnMHIS_MethodNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMHIS_MethodNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MHIS_MethodHistoryNr {
            get {
                return _MHIS_MethodHistoryNr;
            }
            set {
                OnMHIS_MethodHistoryNrChanging(value);
                ReportPropertyChanging("MHIS_MethodHistoryNr");
                _MHIS_MethodHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MHIS_MethodHistoryNr");
                OnMHIS_MethodHistoryNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MHIS_MethodHistoryNr;
        partial void OnMHIS_MethodHistoryNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMHIS_MethodHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> UHIS_UserNr {
            get {
                return _UHIS_UserNr;
            }
            set {
                OnUHIS_UserNrChanging(value);
                ReportPropertyChanging("UHIS_UserNr");
                _UHIS_UserNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_UserNr");
                OnUHIS_UserNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _UHIS_UserNr;
        partial void OnUHIS_UserNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnUHIS_UserNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> UHIS_UserHistoryNr {
            get {
                return _UHIS_UserHistoryNr;
            }
            set {
                OnUHIS_UserHistoryNrChanging(value);
                ReportPropertyChanging("UHIS_UserHistoryNr");
                _UHIS_UserHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_UserHistoryNr");
                OnUHIS_UserHistoryNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _UHIS_UserHistoryNr;
        partial void OnUHIS_UserHistoryNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnUHIS_UserHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> THIS_TesterHistoryNr {
            get {
                return _THIS_TesterHistoryNr;
            }
            set {
                OnTHIS_TesterHistoryNrChanging(value);
                ReportPropertyChanging("THIS_TesterHistoryNr");
                _THIS_TesterHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_TesterHistoryNr");
                OnTHIS_TesterHistoryNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _THIS_TesterHistoryNr;
        partial void OnTHIS_TesterHistoryNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnTHIS_TesterHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> THIS_TesterSettingNr {
            get {
                return _THIS_TesterSettingNr;
            }
            set {
                OnTHIS_TesterSettingNrChanging(value);
                ReportPropertyChanging("THIS_TesterSettingNr");
                _THIS_TesterSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_TesterSettingNr");
                OnTHIS_TesterSettingNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _THIS_TesterSettingNr;
        partial void OnTHIS_TesterSettingNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnTHIS_TesterSettingNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SHIS_SensorHistoryNr {
            get {
                return _SHIS_SensorHistoryNr;
            }
            set {
                OnSHIS_SensorHistoryNrChanging(value);
                ReportPropertyChanging("SHIS_SensorHistoryNr");
                _SHIS_SensorHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SHIS_SensorHistoryNr");
                OnSHIS_SensorHistoryNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SHIS_SensorHistoryNr;
        partial void OnSHIS_SensorHistoryNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSHIS_SensorHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SHIS_SensorSettingNr {
            get {
                return _SHIS_SensorSettingNr;
            }
            set {
                OnSHIS_SensorSettingNrChanging(value);
                ReportPropertyChanging("SHIS_SensorSettingNr");
                _SHIS_SensorSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SHIS_SensorSettingNr");
                OnSHIS_SensorSettingNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SHIS_SensorSettingNr;
        partial void OnSHIS_SensorSettingNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSHIS_SensorSettingNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Byte> RCOD_ResultcodeNr {
            get {
                return _RCOD_ResultcodeNr;
            }
            set {
                OnRCOD_ResultcodeNrChanging(value);
                ReportPropertyChanging("RCOD_ResultcodeNr");
                _RCOD_ResultcodeNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeNr");
                OnRCOD_ResultcodeNrChanged();
            }
        }
        private global::System.Nullable<global::System.Byte> _RCOD_ResultcodeNr;
        partial void OnRCOD_ResultcodeNrChanging(global::System.Nullable<global::System.Byte> value);
        partial void OnRCOD_ResultcodeNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> RCOD_ResultcodeGroupNr {
            get {
                return _RCOD_ResultcodeGroupNr;
            }
            set {
                OnRCOD_ResultcodeGroupNrChanging(value);
                ReportPropertyChanging("RCOD_ResultcodeGroupNr");
                _RCOD_ResultcodeGroupNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeGroupNr");
                OnRCOD_ResultcodeGroupNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _RCOD_ResultcodeGroupNr;
        partial void OnRCOD_ResultcodeGroupNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnRCOD_ResultcodeGroupNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> FORM_FormNr {
            get {
                return _FORM_FormNr;
            }
            set {
                OnFORM_FormNrChanging(value);
                ReportPropertyChanging("FORM_FormNr");
                _FORM_FormNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FORM_FormNr");
                OnFORM_FormNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _FORM_FormNr;
        partial void OnFORM_FormNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnFORM_FormNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> RCOD_ResultcodePercentage {
            get {
                return _RCOD_ResultcodePercentage;
            }
            set {
                OnRCOD_ResultcodePercentageChanging(value);
                ReportPropertyChanging("RCOD_ResultcodePercentage");
                _RCOD_ResultcodePercentage = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodePercentage");
                OnRCOD_ResultcodePercentageChanged();
            }
        }
        private global::System.Nullable<global::System.Boolean> _RCOD_ResultcodePercentage;
        partial void OnRCOD_ResultcodePercentageChanging(global::System.Nullable<global::System.Boolean> value);
        partial void OnRCOD_ResultcodePercentageChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Byte> RCOD_ResultcodeAction {
            get {
                return _RCOD_ResultcodeAction;
            }
            set {
                OnRCOD_ResultcodeActionChanging(value);
                ReportPropertyChanging("RCOD_ResultcodeAction");
                _RCOD_ResultcodeAction = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeAction");
                OnRCOD_ResultcodeActionChanged();
            }
        }
        private global::System.Nullable<global::System.Byte> _RCOD_ResultcodeAction;
        partial void OnRCOD_ResultcodeActionChanging(global::System.Nullable<global::System.Byte> value);
        partial void OnRCOD_ResultcodeActionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> SAMP_ComparisonValue {
            get {
                return _SAMP_ComparisonValue;
            }
            set {
                OnSAMP_ComparisonValueChanging(value);
                ReportPropertyChanging("SAMP_ComparisonValue");
                _SAMP_ComparisonValue = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_ComparisonValue");
                OnSAMP_ComparisonValueChanged();
            }
        }
        private global::System.Nullable<global::System.Double> _SAMP_ComparisonValue;
        partial void OnSAMP_ComparisonValueChanging(global::System.Nullable<global::System.Double> value);
        partial void OnSAMP_ComparisonValueChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MEAS_MethodHistoryNr {
            get {
                return _MEAS_MethodHistoryNr;
            }
            set {
                OnMEAS_MethodHistoryNrChanging(value);
                ReportPropertyChanging("MEAS_MethodHistoryNr");
                _MEAS_MethodHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_MethodHistoryNr");
                OnMEAS_MethodHistoryNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MEAS_MethodHistoryNr;
        partial void OnMEAS_MethodHistoryNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMEAS_MethodHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MEAS_SensorHistoryNr {
            get {
                return _MEAS_SensorHistoryNr;
            }
            set {
                OnMEAS_SensorHistoryNrChanging(value);
                ReportPropertyChanging("MEAS_SensorHistoryNr");
                _MEAS_SensorHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_SensorHistoryNr");
                OnMEAS_SensorHistoryNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MEAS_SensorHistoryNr;
        partial void OnMEAS_SensorHistoryNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMEAS_SensorHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MEAS_TesterHistoryNr {
            get {
                return _MEAS_TesterHistoryNr;
            }
            set {
                if (_MEAS_TesterHistoryNr != value) {
                    OnMEAS_TesterHistoryNrChanging(value);
                    ReportPropertyChanging("MEAS_TesterHistoryNr");
                    _MEAS_TesterHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEAS_TesterHistoryNr");
                    OnMEAS_TesterHistoryNrChanged();
                }
            }
        }
        private global::System.Int32 _MEAS_TesterHistoryNr;
        partial void OnMEAS_TesterHistoryNrChanging(global::System.Int32 value);
        partial void OnMEAS_TesterHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MEAS_UserHistoryNr {
            get {
                return _MEAS_UserHistoryNr;
            }
            set {
                if (_MEAS_UserHistoryNr != value) {
                    OnMEAS_UserHistoryNrChanging(value);
                    ReportPropertyChanging("MEAS_UserHistoryNr");
                    _MEAS_UserHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEAS_UserHistoryNr");
                    OnMEAS_UserHistoryNrChanged();
                }
            }
        }
        private global::System.Int32 _MEAS_UserHistoryNr;
        partial void OnMEAS_UserHistoryNrChanging(global::System.Int32 value);
        partial void OnMEAS_UserHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int64> MEAS_ResultcodeIndex {
            get {
                return _MEAS_ResultcodeIndex;
            }
            set {
                OnMEAS_ResultcodeIndexChanging(value);
                ReportPropertyChanging("MEAS_ResultcodeIndex");
                _MEAS_ResultcodeIndex = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_ResultcodeIndex");
                OnMEAS_ResultcodeIndexChanged();
            }
        }
        private global::System.Nullable<global::System.Int64> _MEAS_ResultcodeIndex;
        partial void OnMEAS_ResultcodeIndexChanging(global::System.Nullable<global::System.Int64> value);
        partial void OnMEAS_ResultcodeIndexChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> SAMP_Export {
            get {
                return _SAMP_Export;
            }
            set {
                OnSAMP_ExportChanging(value);
                ReportPropertyChanging("SAMP_Export");
                _SAMP_Export = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_Export");
                OnSAMP_ExportChanged();
            }
        }
        private global::System.Nullable<global::System.Boolean> _SAMP_Export;
        partial void OnSAMP_ExportChanging(global::System.Nullable<global::System.Boolean> value);
        partial void OnSAMP_ExportChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean MRES_Export {
            get {
                return _MRES_Export;
            }
            set {
                if (_MRES_Export != value) {
                    OnMRES_ExportChanging(value);
                    ReportPropertyChanging("MRES_Export");
                    _MRES_Export = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_Export");
                    OnMRES_ExportChanged();
                }
            }
        }
        private global::System.Boolean _MRES_Export;
        partial void OnMRES_ExportChanging(global::System.Boolean value);
        partial void OnMRES_ExportChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double MRES_Correlation {
            get {
                return _MRES_Correlation;
            }
            set {
                if (_MRES_Correlation != value) {
                    OnMRES_CorrelationChanging(value);
                    ReportPropertyChanging("MRES_Correlation");
                    _MRES_Correlation = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_Correlation");
                    OnMRES_CorrelationChanged();
                }
            }
        }
        private global::System.Double _MRES_Correlation;
        partial void OnMRES_CorrelationChanging(global::System.Double value);
        partial void OnMRES_CorrelationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double MRES_Result {
            get {
                return _MRES_Result;
            }
            set {
                if (_MRES_Result != value) {
                    OnMRES_ResultChanging(value);
                    ReportPropertyChanging("MRES_Result");
                    _MRES_Result = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_Result");
                    OnMRES_ResultChanged();
                }
            }
        }
        private global::System.Double _MRES_Result;
        partial void OnMRES_ResultChanging(global::System.Double value);
        partial void OnMRES_ResultChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MRES_SensorHistoryNr {
            get {
                return _MRES_SensorHistoryNr;
            }
            set {
                if (_MRES_SensorHistoryNr != value) {
                    OnMRES_SensorHistoryNrChanging(value);
                    ReportPropertyChanging("MRES_SensorHistoryNr");
                    _MRES_SensorHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_SensorHistoryNr");
                    OnMRES_SensorHistoryNrChanged();
                }
            }
        }
        private global::System.Int32 _MRES_SensorHistoryNr;
        partial void OnMRES_SensorHistoryNrChanging(global::System.Int32 value);
        partial void OnMRES_SensorHistoryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte MRES_ResultNr {
            get {
                return _MRES_ResultNr;
            }
            set {
                if (_MRES_ResultNr != value) {
                    OnMRES_ResultNrChanging(value);
                    ReportPropertyChanging("MRES_ResultNr");
                    _MRES_ResultNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_ResultNr");
                    OnMRES_ResultNrChanged();
                }
            }
        }
        private global::System.Byte _MRES_ResultNr;
        partial void OnMRES_ResultNrChanging(global::System.Byte value);
        partial void OnMRES_ResultNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MRES_MeasurementNr {
            get {
                return _MRES_MeasurementNr;
            }
            set {
                if (_MRES_MeasurementNr != value) {
                    OnMRES_MeasurementNrChanging(value);
                    ReportPropertyChanging("MRES_MeasurementNr");
                    _MRES_MeasurementNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_MeasurementNr");
                    OnMRES_MeasurementNrChanged();
                }
            }
        }
        private global::System.Int32 _MRES_MeasurementNr;
        partial void OnMRES_MeasurementNrChanging(global::System.Int32 value);
        partial void OnMRES_MeasurementNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MRES_SampleNr {
            get {
                return _MRES_SampleNr;
            }
            set {
                if (_MRES_SampleNr != value) {
                    OnMRES_SampleNrChanging(value);
                    ReportPropertyChanging("MRES_SampleNr");
                    _MRES_SampleNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_SampleNr");
                    OnMRES_SampleNrChanged();
                }
            }
        }
        private global::System.Int32 _MRES_SampleNr;
        partial void OnMRES_SampleNrChanging(global::System.Int32 value);
        partial void OnMRES_SampleNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double CURU_CurrentUserUnit_UnitFactor {
            get {
                return _CURU_CurrentUserUnit_UnitFactor;
            }
            set {
                if (_CURU_CurrentUserUnit_UnitFactor != value) {
                    OnCURU_CurrentUserUnit_UnitFactorChanging(value);
                    ReportPropertyChanging("CURU_CurrentUserUnit_UnitFactor");
                    _CURU_CurrentUserUnit_UnitFactor = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CURU_CurrentUserUnit_UnitFactor");
                    OnCURU_CurrentUserUnit_UnitFactorChanged();
                }
            }
        }
        private global::System.Double _CURU_CurrentUserUnit_UnitFactor;
        partial void OnCURU_CurrentUserUnit_UnitFactorChanging(global::System.Double value);
        partial void OnCURU_CurrentUserUnit_UnitFactorChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String CURU_CurrentUserUnit_UnitName {
            get {
                return _CURU_CurrentUserUnit_UnitName;
            }
            set {
                if (_CURU_CurrentUserUnit_UnitName != value) {
                    OnCURU_CurrentUserUnit_UnitNameChanging(value);
                    ReportPropertyChanging("CURU_CurrentUserUnit_UnitName");
                    _CURU_CurrentUserUnit_UnitName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CURU_CurrentUserUnit_UnitName");
                    OnCURU_CurrentUserUnit_UnitNameChanged();
                }
            }
        }
        private global::System.String _CURU_CurrentUserUnit_UnitName;
        partial void OnCURU_CurrentUserUnit_UnitNameChanging(global::System.String value);
        partial void OnCURU_CurrentUserUnit_UnitNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String CURU_CurrentUserUnit_Unit {
            get {
                return _CURU_CurrentUserUnit_Unit;
            }
            set {
                if (_CURU_CurrentUserUnit_Unit != value) {
                    OnCURU_CurrentUserUnit_UnitChanging(value);
                    ReportPropertyChanging("CURU_CurrentUserUnit_Unit");
                    _CURU_CurrentUserUnit_Unit = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CURU_CurrentUserUnit_Unit");
                    OnCURU_CurrentUserUnit_UnitChanged();
                }
            }
        }
        private global::System.String _CURU_CurrentUserUnit_Unit;
        partial void OnCURU_CurrentUserUnit_UnitChanging(global::System.String value);
        partial void OnCURU_CurrentUserUnit_UnitChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double CalcResults {
            get {
                return _CalcResults;
            }
            set {
                if (_CalcResults != value) {
                    OnCalcResultsChanging(value);
                    ReportPropertyChanging("CalcResults");
                    _CalcResults = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CalcResults");
                    OnCalcResultsChanged();
                }
            }
        }
        private global::System.Double _CalcResults;
        partial void OnCalcResultsChanging(global::System.Double value);
        partial void OnCalcResultsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 MRES_PrimaryKey {
            get {
                return _MRES_PrimaryKey;
            }
            set {
                if (_MRES_PrimaryKey != value) {
                    OnMRES_PrimaryKeyChanging(value);
                    ReportPropertyChanging("MRES_PrimaryKey");
                    _MRES_PrimaryKey = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_PrimaryKey");
                    OnMRES_PrimaryKeyChanged();
                }
            }
        }
        private global::System.Int64 _MRES_PrimaryKey;
        partial void OnMRES_PrimaryKeyChanging(global::System.Int64 value);
        partial void OnMRES_PrimaryKeyChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField01 {
            get {
                return _FormField01;
            }
            set {
                OnFormField01Changing(value);
                ReportPropertyChanging("FormField01");
                _FormField01 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField01");
                OnFormField01Changed();
            }
        }
        private global::System.String _FormField01;
        partial void OnFormField01Changing(global::System.String value);
        partial void OnFormField01Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField02 {
            get {
                return _FormField02;
            }
            set {
                OnFormField02Changing(value);
                ReportPropertyChanging("FormField02");
                _FormField02 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField02");
                OnFormField02Changed();
            }
        }
        private global::System.String _FormField02;
        partial void OnFormField02Changing(global::System.String value);
        partial void OnFormField02Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField03 {
            get {
                return _FormField03;
            }
            set {
                OnFormField03Changing(value);
                ReportPropertyChanging("FormField03");
                _FormField03 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField03");
                OnFormField03Changed();
            }
        }
        private global::System.String _FormField03;
        partial void OnFormField03Changing(global::System.String value);
        partial void OnFormField03Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField04 {
            get {
                return _FormField04;
            }
            set {
                OnFormField04Changing(value);
                ReportPropertyChanging("FormField04");
                _FormField04 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField04");
                OnFormField04Changed();
            }
        }
        private global::System.String _FormField04;
        partial void OnFormField04Changing(global::System.String value);
        partial void OnFormField04Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField05 {
            get {
                return _FormField05;
            }
            set {
                OnFormField05Changing(value);
                ReportPropertyChanging("FormField05");
                _FormField05 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField05");
                OnFormField05Changed();
            }
        }
        private global::System.String _FormField05;
        partial void OnFormField05Changing(global::System.String value);
        partial void OnFormField05Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField06 {
            get {
                return _FormField06;
            }
            set {
                OnFormField06Changing(value);
                ReportPropertyChanging("FormField06");
                _FormField06 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField06");
                OnFormField06Changed();
            }
        }
        private global::System.String _FormField06;
        partial void OnFormField06Changing(global::System.String value);
        partial void OnFormField06Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField07 {
            get {
                return _FormField07;
            }
            set {
                OnFormField07Changing(value);
                ReportPropertyChanging("FormField07");
                _FormField07 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField07");
                OnFormField07Changed();
            }
        }
        private global::System.String _FormField07;
        partial void OnFormField07Changing(global::System.String value);
        partial void OnFormField07Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField08 {
            get {
                return _FormField08;
            }
            set {
                OnFormField08Changing(value);
                ReportPropertyChanging("FormField08");
                _FormField08 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField08");
                OnFormField08Changed();
            }
        }
        private global::System.String _FormField08;
        partial void OnFormField08Changing(global::System.String value);
        partial void OnFormField08Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField09 {
            get {
                return _FormField09;
            }
            set {
                OnFormField09Changing(value);
                ReportPropertyChanging("FormField09");
                _FormField09 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField09");
                OnFormField09Changed();
            }
        }
        private global::System.String _FormField09;
        partial void OnFormField09Changing(global::System.String value);
        partial void OnFormField09Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField10 {
            get {
                return _FormField10;
            }
            set {
                OnFormField10Changing(value);
                ReportPropertyChanging("FormField10");
                _FormField10 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField10");
                OnFormField10Changed();
            }
        }
        private global::System.String _FormField10;
        partial void OnFormField10Changing(global::System.String value);
        partial void OnFormField10Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField11 {
            get {
                return _FormField11;
            }
            set {
                OnFormField11Changing(value);
                ReportPropertyChanging("FormField11");
                _FormField11 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField11");
                OnFormField11Changed();
            }
        }
        private global::System.String _FormField11;
        partial void OnFormField11Changing(global::System.String value);
        partial void OnFormField11Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField12 {
            get {
                return _FormField12;
            }
            set {
                OnFormField12Changing(value);
                ReportPropertyChanging("FormField12");
                _FormField12 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField12");
                OnFormField12Changed();
            }
        }
        private global::System.String _FormField12;
        partial void OnFormField12Changing(global::System.String value);
        partial void OnFormField12Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField13 {
            get {
                return _FormField13;
            }
            set {
                OnFormField13Changing(value);
                ReportPropertyChanging("FormField13");
                _FormField13 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField13");
                OnFormField13Changed();
            }
        }
        private global::System.String _FormField13;
        partial void OnFormField13Changing(global::System.String value);
        partial void OnFormField13Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField14 {
            get {
                return _FormField14;
            }
            set {
                OnFormField14Changing(value);
                ReportPropertyChanging("FormField14");
                _FormField14 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField14");
                OnFormField14Changed();
            }
        }
        private global::System.String _FormField14;
        partial void OnFormField14Changing(global::System.String value);
        partial void OnFormField14Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField15 {
            get {
                return _FormField15;
            }
            set {
                OnFormField15Changing(value);
                ReportPropertyChanging("FormField15");
                _FormField15 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField15");
                OnFormField15Changed();
            }
        }
        private global::System.String _FormField15;
        partial void OnFormField15Changing(global::System.String value);
        partial void OnFormField15Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField16 {
            get {
                return _FormField16;
            }
            set {
                OnFormField16Changing(value);
                ReportPropertyChanging("FormField16");
                _FormField16 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField16");
                OnFormField16Changed();
            }
        }
        private global::System.String _FormField16;
        partial void OnFormField16Changing(global::System.String value);
        partial void OnFormField16Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField17 {
            get {
                return _FormField17;
            }
            set {
                OnFormField17Changing(value);
                ReportPropertyChanging("FormField17");
                _FormField17 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField17");
                OnFormField17Changed();
            }
        }
        private global::System.String _FormField17;
        partial void OnFormField17Changing(global::System.String value);
        partial void OnFormField17Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField18 {
            get {
                return _FormField18;
            }
            set {
                OnFormField18Changing(value);
                ReportPropertyChanging("FormField18");
                _FormField18 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField18");
                OnFormField18Changed();
            }
        }
        private global::System.String _FormField18;
        partial void OnFormField18Changing(global::System.String value);
        partial void OnFormField18Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField19 {
            get {
                return _FormField19;
            }
            set {
                OnFormField19Changing(value);
                ReportPropertyChanging("FormField19");
                _FormField19 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField19");
                OnFormField19Changed();
            }
        }
        private global::System.String _FormField19;
        partial void OnFormField19Changing(global::System.String value);
        partial void OnFormField19Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField20 {
            get {
                return _FormField20;
            }
            set {
                OnFormField20Changing(value);
                ReportPropertyChanging("FormField20");
                _FormField20 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField20");
                OnFormField20Changed();
            }
        }
        private global::System.String _FormField20;
        partial void OnFormField20Changing(global::System.String value);
        partial void OnFormField20Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField21 {
            get {
                return _FormField21;
            }
            set {
                OnFormField21Changing(value);
                ReportPropertyChanging("FormField21");
                _FormField21 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField21");
                OnFormField21Changed();
            }
        }
        private global::System.String _FormField21;
        partial void OnFormField21Changing(global::System.String value);
        partial void OnFormField21Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField22 {
            get {
                return _FormField22;
            }
            set {
                OnFormField22Changing(value);
                ReportPropertyChanging("FormField22");
                _FormField22 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField22");
                OnFormField22Changed();
            }
        }
        private global::System.String _FormField22;
        partial void OnFormField22Changing(global::System.String value);
        partial void OnFormField22Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField23 {
            get {
                return _FormField23;
            }
            set {
                OnFormField23Changing(value);
                ReportPropertyChanging("FormField23");
                _FormField23 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField23");
                OnFormField23Changed();
            }
        }
        private global::System.String _FormField23;
        partial void OnFormField23Changing(global::System.String value);
        partial void OnFormField23Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField24 {
            get {
                return _FormField24;
            }
            set {
                OnFormField24Changing(value);
                ReportPropertyChanging("FormField24");
                _FormField24 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField24");
                OnFormField24Changed();
            }
        }
        private global::System.String _FormField24;
        partial void OnFormField24Changing(global::System.String value);
        partial void OnFormField24Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField25 {
            get {
                return _FormField25;
            }
            set {
                OnFormField25Changing(value);
                ReportPropertyChanging("FormField25");
                _FormField25 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField25");
                OnFormField25Changed();
            }
        }
        private global::System.String _FormField25;
        partial void OnFormField25Changing(global::System.String value);
        partial void OnFormField25Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField26 {
            get {
                return _FormField26;
            }
            set {
                OnFormField26Changing(value);
                ReportPropertyChanging("FormField26");
                _FormField26 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField26");
                OnFormField26Changed();
            }
        }
        private global::System.String _FormField26;
        partial void OnFormField26Changing(global::System.String value);
        partial void OnFormField26Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField27 {
            get {
                return _FormField27;
            }
            set {
                OnFormField27Changing(value);
                ReportPropertyChanging("FormField27");
                _FormField27 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField27");
                OnFormField27Changed();
            }
        }
        private global::System.String _FormField27;
        partial void OnFormField27Changing(global::System.String value);
        partial void OnFormField27Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField28 {
            get {
                return _FormField28;
            }
            set {
                OnFormField28Changing(value);
                ReportPropertyChanging("FormField28");
                _FormField28 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField28");
                OnFormField28Changed();
            }
        }
        private global::System.String _FormField28;
        partial void OnFormField28Changing(global::System.String value);
        partial void OnFormField28Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField29 {
            get {
                return _FormField29;
            }
            set {
                OnFormField29Changing(value);
                ReportPropertyChanging("FormField29");
                _FormField29 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField29");
                OnFormField29Changed();
            }
        }
        private global::System.String _FormField29;
        partial void OnFormField29Changing(global::System.String value);
        partial void OnFormField29Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField30 {
            get {
                return _FormField30;
            }
            set {
                OnFormField30Changing(value);
                ReportPropertyChanging("FormField30");
                _FormField30 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField30");
                OnFormField30Changed();
            }
        }
        private global::System.String _FormField30;
        partial void OnFormField30Changing(global::System.String value);
        partial void OnFormField30Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField31 {
            get {
                return _FormField31;
            }
            set {
                OnFormField31Changing(value);
                ReportPropertyChanging("FormField31");
                _FormField31 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField31");
                OnFormField31Changed();
            }
        }
        private global::System.String _FormField31;
        partial void OnFormField31Changing(global::System.String value);
        partial void OnFormField31Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField32 {
            get {
                return _FormField32;
            }
            set {
                OnFormField32Changing(value);
                ReportPropertyChanging("FormField32");
                _FormField32 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField32");
                OnFormField32Changed();
            }
        }
        private global::System.String _FormField32;
        partial void OnFormField32Changing(global::System.String value);
        partial void OnFormField32Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField33 {
            get {
                return _FormField33;
            }
            set {
                OnFormField33Changing(value);
                ReportPropertyChanging("FormField33");
                _FormField33 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField33");
                OnFormField33Changed();
            }
        }
        private global::System.String _FormField33;
        partial void OnFormField33Changing(global::System.String value);
        partial void OnFormField33Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField34 {
            get {
                return _FormField34;
            }
            set {
                OnFormField34Changing(value);
                ReportPropertyChanging("FormField34");
                _FormField34 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField34");
                OnFormField34Changed();
            }
        }
        private global::System.String _FormField34;
        partial void OnFormField34Changing(global::System.String value);
        partial void OnFormField34Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField35 {
            get {
                return _FormField35;
            }
            set {
                OnFormField35Changing(value);
                ReportPropertyChanging("FormField35");
                _FormField35 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField35");
                OnFormField35Changed();
            }
        }
        private global::System.String _FormField35;
        partial void OnFormField35Changing(global::System.String value);
        partial void OnFormField35Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField36 {
            get {
                return _FormField36;
            }
            set {
                OnFormField36Changing(value);
                ReportPropertyChanging("FormField36");
                _FormField36 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField36");
                OnFormField36Changed();
            }
        }
        private global::System.String _FormField36;
        partial void OnFormField36Changing(global::System.String value);
        partial void OnFormField36Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField37 {
            get {
                return _FormField37;
            }
            set {
                OnFormField37Changing(value);
                ReportPropertyChanging("FormField37");
                _FormField37 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField37");
                OnFormField37Changed();
            }
        }
        private global::System.String _FormField37;
        partial void OnFormField37Changing(global::System.String value);
        partial void OnFormField37Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField38 {
            get {
                return _FormField38;
            }
            set {
                OnFormField38Changing(value);
                ReportPropertyChanging("FormField38");
                _FormField38 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField38");
                OnFormField38Changed();
            }
        }
        private global::System.String _FormField38;
        partial void OnFormField38Changing(global::System.String value);
        partial void OnFormField38Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField39 {
            get {
                return _FormField39;
            }
            set {
                OnFormField39Changing(value);
                ReportPropertyChanging("FormField39");
                _FormField39 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField39");
                OnFormField39Changed();
            }
        }
        private global::System.String _FormField39;
        partial void OnFormField39Changing(global::System.String value);
        partial void OnFormField39Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField40 {
            get {
                return _FormField40;
            }
            set {
                OnFormField40Changing(value);
                ReportPropertyChanging("FormField40");
                _FormField40 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField40");
                OnFormField40Changed();
            }
        }
        private global::System.String _FormField40;
        partial void OnFormField40Changing(global::System.String value);
        partial void OnFormField40Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField41 {
            get {
                return _FormField41;
            }
            set {
                OnFormField41Changing(value);
                ReportPropertyChanging("FormField41");
                _FormField41 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField41");
                OnFormField41Changed();
            }
        }
        private global::System.String _FormField41;
        partial void OnFormField41Changing(global::System.String value);
        partial void OnFormField41Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField42 {
            get {
                return _FormField42;
            }
            set {
                OnFormField42Changing(value);
                ReportPropertyChanging("FormField42");
                _FormField42 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField42");
                OnFormField42Changed();
            }
        }
        private global::System.String _FormField42;
        partial void OnFormField42Changing(global::System.String value);
        partial void OnFormField42Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField43 {
            get {
                return _FormField43;
            }
            set {
                OnFormField43Changing(value);
                ReportPropertyChanging("FormField43");
                _FormField43 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField43");
                OnFormField43Changed();
            }
        }
        private global::System.String _FormField43;
        partial void OnFormField43Changing(global::System.String value);
        partial void OnFormField43Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField44 {
            get {
                return _FormField44;
            }
            set {
                OnFormField44Changing(value);
                ReportPropertyChanging("FormField44");
                _FormField44 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField44");
                OnFormField44Changed();
            }
        }
        private global::System.String _FormField44;
        partial void OnFormField44Changing(global::System.String value);
        partial void OnFormField44Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField45 {
            get {
                return _FormField45;
            }
            set {
                OnFormField45Changing(value);
                ReportPropertyChanging("FormField45");
                _FormField45 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField45");
                OnFormField45Changed();
            }
        }
        private global::System.String _FormField45;
        partial void OnFormField45Changing(global::System.String value);
        partial void OnFormField45Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField46 {
            get {
                return _FormField46;
            }
            set {
                OnFormField46Changing(value);
                ReportPropertyChanging("FormField46");
                _FormField46 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField46");
                OnFormField46Changed();
            }
        }
        private global::System.String _FormField46;
        partial void OnFormField46Changing(global::System.String value);
        partial void OnFormField46Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField47 {
            get {
                return _FormField47;
            }
            set {
                OnFormField47Changing(value);
                ReportPropertyChanging("FormField47");
                _FormField47 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField47");
                OnFormField47Changed();
            }
        }
        private global::System.String _FormField47;
        partial void OnFormField47Changing(global::System.String value);
        partial void OnFormField47Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField48 {
            get {
                return _FormField48;
            }
            set {
                OnFormField48Changing(value);
                ReportPropertyChanging("FormField48");
                _FormField48 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField48");
                OnFormField48Changed();
            }
        }
        private global::System.String _FormField48;
        partial void OnFormField48Changing(global::System.String value);
        partial void OnFormField48Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField49 {
            get {
                return _FormField49;
            }
            set {
                OnFormField49Changing(value);
                ReportPropertyChanging("FormField49");
                _FormField49 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField49");
                OnFormField49Changed();
            }
        }
        private global::System.String _FormField49;
        partial void OnFormField49Changing(global::System.String value);
        partial void OnFormField49Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField50 {
            get {
                return _FormField50;
            }
            set {
                OnFormField50Changing(value);
                ReportPropertyChanging("FormField50");
                _FormField50 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField50");
                OnFormField50Changed();
            }
        }
        private global::System.String _FormField50;
        partial void OnFormField50Changing(global::System.String value);
        partial void OnFormField50Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField51 {
            get {
                return _FormField51;
            }
            set {
                OnFormField51Changing(value);
                ReportPropertyChanging("FormField51");
                _FormField51 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField51");
                OnFormField51Changed();
            }
        }
        private global::System.String _FormField51;
        partial void OnFormField51Changing(global::System.String value);
        partial void OnFormField51Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField52 {
            get {
                return _FormField52;
            }
            set {
                OnFormField52Changing(value);
                ReportPropertyChanging("FormField52");
                _FormField52 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField52");
                OnFormField52Changed();
            }
        }
        private global::System.String _FormField52;
        partial void OnFormField52Changing(global::System.String value);
        partial void OnFormField52Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField53 {
            get {
                return _FormField53;
            }
            set {
                OnFormField53Changing(value);
                ReportPropertyChanging("FormField53");
                _FormField53 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField53");
                OnFormField53Changed();
            }
        }
        private global::System.String _FormField53;
        partial void OnFormField53Changing(global::System.String value);
        partial void OnFormField53Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField54 {
            get {
                return _FormField54;
            }
            set {
                OnFormField54Changing(value);
                ReportPropertyChanging("FormField54");
                _FormField54 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField54");
                OnFormField54Changed();
            }
        }
        private global::System.String _FormField54;
        partial void OnFormField54Changing(global::System.String value);
        partial void OnFormField54Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField55 {
            get {
                return _FormField55;
            }
            set {
                OnFormField55Changing(value);
                ReportPropertyChanging("FormField55");
                _FormField55 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField55");
                OnFormField55Changed();
            }
        }
        private global::System.String _FormField55;
        partial void OnFormField55Changing(global::System.String value);
        partial void OnFormField55Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField56 {
            get {
                return _FormField56;
            }
            set {
                OnFormField56Changing(value);
                ReportPropertyChanging("FormField56");
                _FormField56 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField56");
                OnFormField56Changed();
            }
        }
        private global::System.String _FormField56;
        partial void OnFormField56Changing(global::System.String value);
        partial void OnFormField56Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField57 {
            get {
                return _FormField57;
            }
            set {
                OnFormField57Changing(value);
                ReportPropertyChanging("FormField57");
                _FormField57 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField57");
                OnFormField57Changed();
            }
        }
        private global::System.String _FormField57;
        partial void OnFormField57Changing(global::System.String value);
        partial void OnFormField57Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField58 {
            get {
                return _FormField58;
            }
            set {
                OnFormField58Changing(value);
                ReportPropertyChanging("FormField58");
                _FormField58 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField58");
                OnFormField58Changed();
            }
        }
        private global::System.String _FormField58;
        partial void OnFormField58Changing(global::System.String value);
        partial void OnFormField58Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField59 {
            get {
                return _FormField59;
            }
            set {
                OnFormField59Changing(value);
                ReportPropertyChanging("FormField59");
                _FormField59 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField59");
                OnFormField59Changed();
            }
        }
        private global::System.String _FormField59;
        partial void OnFormField59Changing(global::System.String value);
        partial void OnFormField59Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField60 {
            get {
                return _FormField60;
            }
            set {
                OnFormField60Changing(value);
                ReportPropertyChanging("FormField60");
                _FormField60 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField60");
                OnFormField60Changed();
            }
        }
        private global::System.String _FormField60;
        partial void OnFormField60Changing(global::System.String value);
        partial void OnFormField60Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField61 {
            get {
                return _FormField61;
            }
            set {
                OnFormField61Changing(value);
                ReportPropertyChanging("FormField61");
                _FormField61 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField61");
                OnFormField61Changed();
            }
        }
        private global::System.String _FormField61;
        partial void OnFormField61Changing(global::System.String value);
        partial void OnFormField61Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField62 {
            get {
                return _FormField62;
            }
            set {
                OnFormField62Changing(value);
                ReportPropertyChanging("FormField62");
                _FormField62 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField62");
                OnFormField62Changed();
            }
        }
        private global::System.String _FormField62;
        partial void OnFormField62Changing(global::System.String value);
        partial void OnFormField62Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField63 {
            get {
                return _FormField63;
            }
            set {
                OnFormField63Changing(value);
                ReportPropertyChanging("FormField63");
                _FormField63 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField63");
                OnFormField63Changed();
            }
        }
        private global::System.String _FormField63;
        partial void OnFormField63Changing(global::System.String value);
        partial void OnFormField63Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField64 {
            get {
                return _FormField64;
            }
            set {
                OnFormField64Changing(value);
                ReportPropertyChanging("FormField64");
                _FormField64 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField64");
                OnFormField64Changed();
            }
        }
        private global::System.String _FormField64;
        partial void OnFormField64Changing(global::System.String value);
        partial void OnFormField64Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField65 {
            get {
                return _FormField65;
            }
            set {
                OnFormField65Changing(value);
                ReportPropertyChanging("FormField65");
                _FormField65 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField65");
                OnFormField65Changed();
            }
        }
        private global::System.String _FormField65;
        partial void OnFormField65Changing(global::System.String value);
        partial void OnFormField65Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField66 {
            get {
                return _FormField66;
            }
            set {
                OnFormField66Changing(value);
                ReportPropertyChanging("FormField66");
                _FormField66 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField66");
                OnFormField66Changed();
            }
        }
        private global::System.String _FormField66;
        partial void OnFormField66Changing(global::System.String value);
        partial void OnFormField66Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField67 {
            get {
                return _FormField67;
            }
            set {
                OnFormField67Changing(value);
                ReportPropertyChanging("FormField67");
                _FormField67 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField67");
                OnFormField67Changed();
            }
        }
        private global::System.String _FormField67;
        partial void OnFormField67Changing(global::System.String value);
        partial void OnFormField67Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField68 {
            get {
                return _FormField68;
            }
            set {
                OnFormField68Changing(value);
                ReportPropertyChanging("FormField68");
                _FormField68 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField68");
                OnFormField68Changed();
            }
        }
        private global::System.String _FormField68;
        partial void OnFormField68Changing(global::System.String value);
        partial void OnFormField68Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField69 {
            get {
                return _FormField69;
            }
            set {
                OnFormField69Changing(value);
                ReportPropertyChanging("FormField69");
                _FormField69 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField69");
                OnFormField69Changed();
            }
        }
        private global::System.String _FormField69;
        partial void OnFormField69Changing(global::System.String value);
        partial void OnFormField69Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField70 {
            get {
                return _FormField70;
            }
            set {
                OnFormField70Changing(value);
                ReportPropertyChanging("FormField70");
                _FormField70 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField70");
                OnFormField70Changed();
            }
        }
        private global::System.String _FormField70;
        partial void OnFormField70Changing(global::System.String value);
        partial void OnFormField70Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField71 {
            get {
                return _FormField71;
            }
            set {
                OnFormField71Changing(value);
                ReportPropertyChanging("FormField71");
                _FormField71 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField71");
                OnFormField71Changed();
            }
        }
        private global::System.String _FormField71;
        partial void OnFormField71Changing(global::System.String value);
        partial void OnFormField71Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField72 {
            get {
                return _FormField72;
            }
            set {
                OnFormField72Changing(value);
                ReportPropertyChanging("FormField72");
                _FormField72 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField72");
                OnFormField72Changed();
            }
        }
        private global::System.String _FormField72;
        partial void OnFormField72Changing(global::System.String value);
        partial void OnFormField72Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField73 {
            get {
                return _FormField73;
            }
            set {
                OnFormField73Changing(value);
                ReportPropertyChanging("FormField73");
                _FormField73 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField73");
                OnFormField73Changed();
            }
        }
        private global::System.String _FormField73;
        partial void OnFormField73Changing(global::System.String value);
        partial void OnFormField73Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField74 {
            get {
                return _FormField74;
            }
            set {
                OnFormField74Changing(value);
                ReportPropertyChanging("FormField74");
                _FormField74 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField74");
                OnFormField74Changed();
            }
        }
        private global::System.String _FormField74;
        partial void OnFormField74Changing(global::System.String value);
        partial void OnFormField74Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField75 {
            get {
                return _FormField75;
            }
            set {
                OnFormField75Changing(value);
                ReportPropertyChanging("FormField75");
                _FormField75 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField75");
                OnFormField75Changed();
            }
        }
        private global::System.String _FormField75;
        partial void OnFormField75Changing(global::System.String value);
        partial void OnFormField75Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField76 {
            get {
                return _FormField76;
            }
            set {
                OnFormField76Changing(value);
                ReportPropertyChanging("FormField76");
                _FormField76 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField76");
                OnFormField76Changed();
            }
        }
        private global::System.String _FormField76;
        partial void OnFormField76Changing(global::System.String value);
        partial void OnFormField76Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField77 {
            get {
                return _FormField77;
            }
            set {
                OnFormField77Changing(value);
                ReportPropertyChanging("FormField77");
                _FormField77 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField77");
                OnFormField77Changed();
            }
        }
        private global::System.String _FormField77;
        partial void OnFormField77Changing(global::System.String value);
        partial void OnFormField77Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField78 {
            get {
                return _FormField78;
            }
            set {
                OnFormField78Changing(value);
                ReportPropertyChanging("FormField78");
                _FormField78 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField78");
                OnFormField78Changed();
            }
        }
        private global::System.String _FormField78;
        partial void OnFormField78Changing(global::System.String value);
        partial void OnFormField78Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField79 {
            get {
                return _FormField79;
            }
            set {
                OnFormField79Changing(value);
                ReportPropertyChanging("FormField79");
                _FormField79 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField79");
                OnFormField79Changed();
            }
        }
        private global::System.String _FormField79;
        partial void OnFormField79Changing(global::System.String value);
        partial void OnFormField79Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField80 {
            get {
                return _FormField80;
            }
            set {
                OnFormField80Changing(value);
                ReportPropertyChanging("FormField80");
                _FormField80 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField80");
                OnFormField80Changed();
            }
        }
        private global::System.String _FormField80;
        partial void OnFormField80Changing(global::System.String value);
        partial void OnFormField80Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField81 {
            get {
                return _FormField81;
            }
            set {
                OnFormField81Changing(value);
                ReportPropertyChanging("FormField81");
                _FormField81 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField81");
                OnFormField81Changed();
            }
        }
        private global::System.String _FormField81;
        partial void OnFormField81Changing(global::System.String value);
        partial void OnFormField81Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField82 {
            get {
                return _FormField82;
            }
            set {
                OnFormField82Changing(value);
                ReportPropertyChanging("FormField82");
                _FormField82 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField82");
                OnFormField82Changed();
            }
        }
        private global::System.String _FormField82;
        partial void OnFormField82Changing(global::System.String value);
        partial void OnFormField82Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField83 {
            get {
                return _FormField83;
            }
            set {
                OnFormField83Changing(value);
                ReportPropertyChanging("FormField83");
                _FormField83 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField83");
                OnFormField83Changed();
            }
        }
        private global::System.String _FormField83;
        partial void OnFormField83Changing(global::System.String value);
        partial void OnFormField83Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField84 {
            get {
                return _FormField84;
            }
            set {
                OnFormField84Changing(value);
                ReportPropertyChanging("FormField84");
                _FormField84 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField84");
                OnFormField84Changed();
            }
        }
        private global::System.String _FormField84;
        partial void OnFormField84Changing(global::System.String value);
        partial void OnFormField84Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField85 {
            get {
                return _FormField85;
            }
            set {
                OnFormField85Changing(value);
                ReportPropertyChanging("FormField85");
                _FormField85 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField85");
                OnFormField85Changed();
            }
        }
        private global::System.String _FormField85;
        partial void OnFormField85Changing(global::System.String value);
        partial void OnFormField85Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField86 {
            get {
                return _FormField86;
            }
            set {
                OnFormField86Changing(value);
                ReportPropertyChanging("FormField86");
                _FormField86 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField86");
                OnFormField86Changed();
            }
        }
        private global::System.String _FormField86;
        partial void OnFormField86Changing(global::System.String value);
        partial void OnFormField86Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField87 {
            get {
                return _FormField87;
            }
            set {
                OnFormField87Changing(value);
                ReportPropertyChanging("FormField87");
                _FormField87 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField87");
                OnFormField87Changed();
            }
        }
        private global::System.String _FormField87;
        partial void OnFormField87Changing(global::System.String value);
        partial void OnFormField87Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField88 {
            get {
                return _FormField88;
            }
            set {
                OnFormField88Changing(value);
                ReportPropertyChanging("FormField88");
                _FormField88 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField88");
                OnFormField88Changed();
            }
        }
        private global::System.String _FormField88;
        partial void OnFormField88Changing(global::System.String value);
        partial void OnFormField88Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField89 {
            get {
                return _FormField89;
            }
            set {
                OnFormField89Changing(value);
                ReportPropertyChanging("FormField89");
                _FormField89 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField89");
                OnFormField89Changed();
            }
        }
        private global::System.String _FormField89;
        partial void OnFormField89Changing(global::System.String value);
        partial void OnFormField89Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField90 {
            get {
                return _FormField90;
            }
            set {
                OnFormField90Changing(value);
                ReportPropertyChanging("FormField90");
                _FormField90 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField90");
                OnFormField90Changed();
            }
        }
        private global::System.String _FormField90;
        partial void OnFormField90Changing(global::System.String value);
        partial void OnFormField90Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField91 {
            get {
                return _FormField91;
            }
            set {
                OnFormField91Changing(value);
                ReportPropertyChanging("FormField91");
                _FormField91 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField91");
                OnFormField91Changed();
            }
        }
        private global::System.String _FormField91;
        partial void OnFormField91Changing(global::System.String value);
        partial void OnFormField91Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField92 {
            get {
                return _FormField92;
            }
            set {
                OnFormField92Changing(value);
                ReportPropertyChanging("FormField92");
                _FormField92 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField92");
                OnFormField92Changed();
            }
        }
        private global::System.String _FormField92;
        partial void OnFormField92Changing(global::System.String value);
        partial void OnFormField92Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField93 {
            get {
                return _FormField93;
            }
            set {
                OnFormField93Changing(value);
                ReportPropertyChanging("FormField93");
                _FormField93 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField93");
                OnFormField93Changed();
            }
        }
        private global::System.String _FormField93;
        partial void OnFormField93Changing(global::System.String value);
        partial void OnFormField93Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField94 {
            get {
                return _FormField94;
            }
            set {
                OnFormField94Changing(value);
                ReportPropertyChanging("FormField94");
                _FormField94 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField94");
                OnFormField94Changed();
            }
        }
        private global::System.String _FormField94;
        partial void OnFormField94Changing(global::System.String value);
        partial void OnFormField94Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField95 {
            get {
                return _FormField95;
            }
            set {
                OnFormField95Changing(value);
                ReportPropertyChanging("FormField95");
                _FormField95 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField95");
                OnFormField95Changed();
            }
        }
        private global::System.String _FormField95;
        partial void OnFormField95Changing(global::System.String value);
        partial void OnFormField95Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField96 {
            get {
                return _FormField96;
            }
            set {
                OnFormField96Changing(value);
                ReportPropertyChanging("FormField96");
                _FormField96 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField96");
                OnFormField96Changed();
            }
        }
        private global::System.String _FormField96;
        partial void OnFormField96Changing(global::System.String value);
        partial void OnFormField96Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField97 {
            get {
                return _FormField97;
            }
            set {
                OnFormField97Changing(value);
                ReportPropertyChanging("FormField97");
                _FormField97 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField97");
                OnFormField97Changed();
            }
        }
        private global::System.String _FormField97;
        partial void OnFormField97Changing(global::System.String value);
        partial void OnFormField97Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField98 {
            get {
                return _FormField98;
            }
            set {
                OnFormField98Changing(value);
                ReportPropertyChanging("FormField98");
                _FormField98 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField98");
                OnFormField98Changed();
            }
        }
        private global::System.String _FormField98;
        partial void OnFormField98Changing(global::System.String value);
        partial void OnFormField98Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FormField99 {
            get {
                return _FormField99;
            }
            set {
                OnFormField99Changing(value);
                ReportPropertyChanging("FormField99");
                _FormField99 = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FormField99");
                OnFormField99Changed();
            }
        }
        private global::System.String _FormField99;
        partial void OnFormField99Changing(global::System.String value);
        partial void OnFormField99Changed();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MACR_AutomationName {
            get {
                return _MACR_AutomationName;
            }
            set {
                OnMACR_AutomationNameChanging(value);
                ReportPropertyChanging("MACR_AutomationName");
                _MACR_AutomationName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_AutomationName");
                OnMACR_AutomationNameChanged();
            }
        }
        private global::System.String _MACR_AutomationName;
        partial void OnMACR_AutomationNameChanging(global::System.String value);
        partial void OnMACR_AutomationNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double MRES_LFL {
            get {
                return _MRES_LFL;
            }
            set {
                if (_MRES_LFL != value) {
                    OnMRES_LFLChanging(value);
                    ReportPropertyChanging("MRES_LFL");
                    _MRES_LFL = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_LFL");
                    OnMRES_LFLChanged();
                }
            }
        }
        private global::System.Double _MRES_LFL;
        partial void OnMRES_LFLChanging(global::System.Double value);
        partial void OnMRES_LFLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double MRES_UFL {
            get {
                return _MRES_UFL;
            }
            set {
                if (_MRES_UFL != value) {
                    OnMRES_UFLChanging(value);
                    ReportPropertyChanging("MRES_UFL");
                    _MRES_UFL = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_UFL");
                    OnMRES_UFLChanged();
                }
            }
        }
        private global::System.Double _MRES_UFL;
        partial void OnMRES_UFLChanging(global::System.Double value);
        partial void OnMRES_UFLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double MRES_LSL {
            get {
                return _MRES_LSL;
            }
            set {
                if (_MRES_LSL != value) {
                    OnMRES_LSLChanging(value);
                    ReportPropertyChanging("MRES_LSL");
                    _MRES_LSL = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_LSL");
                    OnMRES_LSLChanged();
                }
            }
        }
        private global::System.Double _MRES_LSL;
        partial void OnMRES_LSLChanging(global::System.Double value);
        partial void OnMRES_LSLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Double MRES_USL {
            get {
                return _MRES_USL;
            }
            set {
                if (_MRES_USL != value) {
                    OnMRES_USLChanging(value);
                    ReportPropertyChanging("MRES_USL");
                    _MRES_USL = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_USL");
                    OnMRES_USLChanged();
                }
            }
        }
        private global::System.Double _MRES_USL;
        partial void OnMRES_USLChanging(global::System.Double value);
        partial void OnMRES_USLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte CURU_CurrentUserUnit_Decimals {
            get {
                return _CURU_CurrentUserUnit_Decimals;
            }
            set {
                if (_CURU_CurrentUserUnit_Decimals != value) {
                    OnCURU_CurrentUserUnit_DecimalsChanging(value);
                    ReportPropertyChanging("CURU_CurrentUserUnit_Decimals");
                    _CURU_CurrentUserUnit_Decimals = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CURU_CurrentUserUnit_Decimals");
                    OnCURU_CurrentUserUnit_DecimalsChanged();
                }
            }
        }
        private global::System.Byte _CURU_CurrentUserUnit_Decimals;
        partial void OnCURU_CurrentUserUnit_DecimalsChanging(global::System.Byte value);
        partial void OnCURU_CurrentUserUnit_DecimalsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int64 MEAS_Index {
            get {
                return _MEAS_Index;
            }
            set {
                if (_MEAS_Index != value) {
                    OnMEAS_IndexChanging(value);
                    ReportPropertyChanging("MEAS_Index");
                    _MEAS_Index = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEAS_Index");
                    OnMEAS_IndexChanged();
                }
            }
        }
        private global::System.Int64 _MEAS_Index;
        partial void OnMEAS_IndexChanging(global::System.Int64 value);
        partial void OnMEAS_IndexChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SAMP_TesterSettingNr {
            get {
                return _SAMP_TesterSettingNr;
            }
            set {
                OnSAMP_TesterSettingNrChanging(value);
                ReportPropertyChanging("SAMP_TesterSettingNr");
                _SAMP_TesterSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_TesterSettingNr");
                OnSAMP_TesterSettingNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SAMP_TesterSettingNr;
        partial void OnSAMP_TesterSettingNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSAMP_TesterSettingNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String TSET_TesterSerialNr {
            get {
                return _TSET_TesterSerialNr;
            }
            set {
                OnTSET_TesterSerialNrChanging(value);
                ReportPropertyChanging("TSET_TesterSerialNr");
                _TSET_TesterSerialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("TSET_TesterSerialNr");
                OnTSET_TesterSerialNrChanged();
            }
        }
        private global::System.String _TSET_TesterSerialNr;
        partial void OnTSET_TesterSerialNrChanging(global::System.String value);
        partial void OnTSET_TesterSerialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String TSET_TesterDescription {
            get {
                return _TSET_TesterDescription;
            }
            set {
                OnTSET_TesterDescriptionChanging(value);
                ReportPropertyChanging("TSET_TesterDescription");
                _TSET_TesterDescription = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("TSET_TesterDescription");
                OnTSET_TesterDescriptionChanged();
            }
        }
        private global::System.String _TSET_TesterDescription;
        partial void OnTSET_TesterDescriptionChanging(global::System.String value);
        partial void OnTSET_TesterDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String TSET_TesterLocation {
            get {
                return _TSET_TesterLocation;
            }
            set {
                OnTSET_TesterLocationChanging(value);
                ReportPropertyChanging("TSET_TesterLocation");
                _TSET_TesterLocation = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("TSET_TesterLocation");
                OnTSET_TesterLocationChanged();
            }
        }
        private global::System.String _TSET_TesterLocation;
        partial void OnTSET_TesterLocationChanging(global::System.String value);
        partial void OnTSET_TesterLocationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String TSET_TesterCode {
            get {
                return _TSET_TesterCode;
            }
            set {
                OnTSET_TesterCodeChanging(value);
                ReportPropertyChanging("TSET_TesterCode");
                _TSET_TesterCode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("TSET_TesterCode");
                OnTSET_TesterCodeChanged();
            }
        }
        private global::System.String _TSET_TesterCode;
        partial void OnTSET_TesterCodeChanging(global::System.String value);
        partial void OnTSET_TesterCodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> RCOD_Threshold {
            get {
                return _RCOD_Threshold;
            }
            set {
                OnRCOD_ThresholdChanging(value);
                ReportPropertyChanging("RCOD_Threshold");
                _RCOD_Threshold = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_Threshold");
                OnRCOD_ThresholdChanged();
            }
        }
        private global::System.Nullable<global::System.Double> _RCOD_Threshold;
        partial void OnRCOD_ThresholdChanging(global::System.Nullable<global::System.Double> value);
        partial void OnRCOD_ThresholdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MEAS_MatrixLocationsIdentifier {
            get {
                return _MEAS_MatrixLocationsIdentifier;
            }
            set {
                OnMEAS_MatrixLocationsIdentifierChanging(value);
                ReportPropertyChanging("MEAS_MatrixLocationsIdentifier");
                _MEAS_MatrixLocationsIdentifier = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MEAS_MatrixLocationsIdentifier");
                OnMEAS_MatrixLocationsIdentifierChanged();
            }
        }
        private global::System.String _MEAS_MatrixLocationsIdentifier;
        partial void OnMEAS_MatrixLocationsIdentifierChanging(global::System.String value);
        partial void OnMEAS_MatrixLocationsIdentifierChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MEAS_AutomationDesignation {
            get {
                return _MEAS_AutomationDesignation;
            }
            set {
                OnMEAS_AutomationDesignationChanging(value);
                ReportPropertyChanging("MEAS_AutomationDesignation");
                _MEAS_AutomationDesignation = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MEAS_AutomationDesignation");
                OnMEAS_AutomationDesignationChanged();
            }
        }
        private global::System.String _MEAS_AutomationDesignation;
        partial void OnMEAS_AutomationDesignationChanging(global::System.String value);
        partial void OnMEAS_AutomationDesignationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> MEAS_Comparer {
            get {
                return _MEAS_Comparer;
            }
            set {
                OnMEAS_ComparerChanging(value);
                ReportPropertyChanging("MEAS_Comparer");
                _MEAS_Comparer = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_Comparer");
                OnMEAS_ComparerChanged();
            }
        }
        private global::System.Nullable<global::System.Double> _MEAS_Comparer;
        partial void OnMEAS_ComparerChanging(global::System.Nullable<global::System.Double> value);
        partial void OnMEAS_ComparerChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> MRES_LCL {
            get {
                return _MRES_LCL;
            }
            set {
                OnMRES_LCLChanging(value);
                ReportPropertyChanging("MRES_LCL");
                _MRES_LCL = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_LCL");
                OnMRES_LCLChanged();
            }
        }
        private global::System.Nullable<global::System.Double> _MRES_LCL;
        partial void OnMRES_LCLChanging(global::System.Nullable<global::System.Double> value);
        partial void OnMRES_LCLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> MRES_UCL {
            get {
                return _MRES_UCL;
            }
            set {
                OnMRES_UCLChanging(value);
                ReportPropertyChanging("MRES_UCL");
                _MRES_UCL = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_UCL");
                OnMRES_UCLChanged();
            }
        }
        private global::System.Nullable<global::System.Double> _MRES_UCL;
        partial void OnMRES_UCLChanging(global::System.Nullable<global::System.Double> value);
        partial void OnMRES_UCLChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Double> MEAS_TestTime {
            get {
                return _MEAS_TestTime;
            }
            set {
                OnMEAS_TestTimeChanging(value);
                ReportPropertyChanging("MEAS_TestTime");
                _MEAS_TestTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEAS_TestTime");
                OnMEAS_TestTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Double> _MEAS_TestTime;
        partial void OnMEAS_TestTimeChanging(global::System.Nullable<global::System.Double> value);
        partial void OnMEAS_TestTimeChanged();
    }

    #endregion

}
