/*
 * Maps one row of the SAMP_Samples table to an entity tracked by the Entity Framework
 * ObjectContext and exposes it to the rest of the program through the ISPCSample and
 * ISPCSampleData interfaces. The SAMP_-prefixed scalar properties hold the stored columns: their
 * setters call a partial Changing hook, report the change to the change tracker, store the value
 * and then call a partial Changed hook. The navigation properties reach related form, method,
 * sensor, tester and user rows, and the measurement rows, through the entity's
 * RelationshipManager. A second layer of plainer properties wraps those columns, raises an extra
 * change notification under its own name, and turns the integer date and time columns into
 * DateTimeOffset values. Callers that open or close a sample afterwards call
 * UpdateAfterOpenOrCloseSample, because the computed end properties raise no notification of their
 * own.
 */
#pragma warning disable 1591

namespace WELRORA.SPCDatabase
{
    using System;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
	using WELRORA.SharedClasses;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Dynamic;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="SAMP_Samples")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class SAMP_Samples : EntityObject, ISPCSample, ISPCSampleData
    {
        #region Private Fields
        /// <summary>
        /// Entity key column and the only scalar field the factory method must set; ToString and
        /// SampleNr both read it.
        /// </summary>
        private int _SAMP_SampNr;
        /// <summary>
        /// Start date and time, and end date and time below, are stored as separate nullable
        /// integers; StartDateTime and EndDateTime pass each pair to DatabaseDateTimeSupport to
        /// build a DateTimeOffset.
        /// </summary>
        private Nullable<int> _SAMP_StartDate;
        private Nullable<int> _SAMP_StartTime;
        private Nullable<int> _SAMP_EndDate;
        private Nullable<int> _SAMP_EndTime;
        private Nullable<int> _SAMP_UserHistoryNr;
        private Nullable<int> _SAMP_MethodHistoryNr;
        private Nullable<int> _SAMP_SensorHistoryNr;
        private Nullable<int> _SAMP_TesterSettingNr;
        /// <summary>
        /// Only reference-typed column; its setter passes true to SetValidValue so null is
        /// accepted, matching IsNullable=true on the property.
        /// </summary>
        private string _SAMP_Remark;
        private Nullable<int> _SAMP_FormNr;
        /// <summary>
        /// Backs both SAMP_ComparisonValue and the GRRWeight wrapper, so a change through either
        /// name changes the same stored number.
        /// </summary>
        private double _SAMP_ComparisonValue;
        private bool _SAMP_Export;
        private bool _SAMP_AutoPrint;
        private bool _SAMP_Confirmation;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SAMP_Samples" /> class.
        /// </summary>
        public SAMP_Samples()
        {
        }
        /// <summary>
        /// Shows the entity as its key alone, for example a sample with SAMP_SampNr 42 displays as
        /// "42"; no date, remark or other column is included.
        /// </summary>
        public override string ToString()
        {
            return _SAMP_SampNr.ToString();
        }

        #region Factory Method

        /// <summary>
        /// Create a new SAMP_Samples object.
        /// </summary>
        /// <param name="sAMP_SampNr">Initial value of the SAMP_SampNr property.</param>
        /// <param name="sAMP_ComparisonValue">Initial value of the SAMP_ComparisonValue property.</param>
        /// <param name="sAMP_Export">Initial value of the SAMP_Export property.</param>
        /// <param name="sAMP_AutoPrint">Initial value of the SAMP_AutoPrint property.</param>
        /// <param name="sAMP_Confirmation">Initial value of the SAMP_Confirmation property.</param>
        public static SAMP_Samples CreateSAMP_Samples(global::System.Int32 sAMP_SampNr, global::System.Double sAMP_ComparisonValue, global::System.Boolean sAMP_Export, global::System.Boolean sAMP_AutoPrint, global::System.Boolean sAMP_Confirmation)
        {
            // Sets only the key and the four non-nullable columns; every nullable column stays
            // null and no relationship is attached until the caller sets it.
            SAMP_Samples sAMP_Samples = new SAMP_Samples();
            sAMP_Samples.SAMP_SampNr = sAMP_SampNr;
            sAMP_Samples.SAMP_ComparisonValue = sAMP_ComparisonValue;
            sAMP_Samples.SAMP_Export = sAMP_Export;
            sAMP_Samples.SAMP_AutoPrint = sAMP_AutoPrint;
            sAMP_Samples.SAMP_Confirmation = sAMP_Confirmation;
            return sAMP_Samples;
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 SAMP_SampNr
        {
            // Key property: the entity key attribute marks this as the column that identifies the
            // row to the ObjectContext.
            get
            {
                return _SAMP_SampNr;
            }
            set
            {
                // Unlike every other generated setter, this one does nothing when the value is
                // unchanged, so assigning the same key to a tracked entity raises no Changing or
                // Changed report for the key.
                if (_SAMP_SampNr != value)
                {
                    OnSAMP_SampNrChanging(value);
                    ReportPropertyChanging("SAMP_SampNr");
                    // The order hook, ReportPropertyChanging, store, ReportPropertyChanged, hook
                    // is the same in every scalar setter; the tracker sees the pending change
                    // before the field is overwritten and the new value after.
                    _SAMP_SampNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SAMP_SampNr");
                    OnSAMP_SampNrChanged();
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_StartDate
        {
            get
            {
                return _SAMP_StartDate;
            }
            // No equality check here or in the other non-key setters, so assigning the current
            // value still runs both hooks and both reports.
            set
            {
                OnSAMP_StartDateChanging(value);
                ReportPropertyChanging("SAMP_StartDate");
                // For a Nullable<int> column SetValidValue takes the value unchanged, null
                // included.
                _SAMP_StartDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_StartDate");
                OnSAMP_StartDateChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_StartTime
        {
            get
            {
                return _SAMP_StartTime;
            }
            set
            {
                OnSAMP_StartTimeChanging(value);
                ReportPropertyChanging("SAMP_StartTime");
                _SAMP_StartTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_StartTime");
                OnSAMP_StartTimeChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_EndDate
        {
            get
            {
                return _SAMP_EndDate;
            }
            set
            {
                OnSAMP_EndDateChanging(value);
                ReportPropertyChanging("SAMP_EndDate");
                _SAMP_EndDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_EndDate");
                OnSAMP_EndDateChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_EndTime
        {
            get
            {
                return _SAMP_EndTime;
            }
            set
            {
                OnSAMP_EndTimeChanging(value);
                ReportPropertyChanging("SAMP_EndTime");
                _SAMP_EndTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_EndTime");
                OnSAMP_EndTimeChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_UserHistoryNr
        {
            get
            {
                return _SAMP_UserHistoryNr;
            }
            set
            {
                OnSAMP_UserHistoryNrChanging(value);
                ReportPropertyChanging("SAMP_UserHistoryNr");
                _SAMP_UserHistoryNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_UserHistoryNr");
                OnSAMP_UserHistoryNrChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_MethodHistoryNr
        {
            get
            {
                return _SAMP_MethodHistoryNr;
            }
            set
            {
                OnSAMP_MethodHistoryNrChanging(value);
                ReportPropertyChanging("SAMP_MethodHistoryNr");
                _SAMP_MethodHistoryNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_MethodHistoryNr");
                OnSAMP_MethodHistoryNrChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_SensorHistoryNr
        {
            get
            {
                return _SAMP_SensorHistoryNr;
            }
            set
            {
                OnSAMP_SensorHistoryNrChanging(value);
                ReportPropertyChanging("SAMP_SensorHistoryNr");
                _SAMP_SensorHistoryNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_SensorHistoryNr");
                OnSAMP_SensorHistoryNrChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_TesterSettingNr
        {
            get
            {
                return _SAMP_TesterSettingNr;
            }
            set
            {
                OnSAMP_TesterSettingNrChanging(value);
                ReportPropertyChanging("SAMP_TesterSettingNr");
                _SAMP_TesterSettingNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_TesterSettingNr");
                OnSAMP_TesterSettingNrChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SAMP_Remark
        {
            get
            {
                return _SAMP_Remark;
            }
            set
            {
                OnSAMP_RemarkChanging(value);
                ReportPropertyChanging("SAMP_Remark");
                // The second argument allows null; a null remark is stored and read back as null,
                // not as an empty string.
                _SAMP_Remark = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SAMP_Remark");
                OnSAMP_RemarkChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> SAMP_FormNr
        {
            get
            {
                return _SAMP_FormNr;
            }
            set
            {
                OnSAMP_FormNrChanging(value);
                ReportPropertyChanging("SAMP_FormNr");
                _SAMP_FormNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_FormNr");
                OnSAMP_FormNrChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double SAMP_ComparisonValue
        {
            get
            {
                return _SAMP_ComparisonValue;
            }
            // Setting GRRWeight ends up here, so a GRRWeight change produces a
            // SAMP_ComparisonValue report and then a GRRWeight notification.
            set
            {
                OnSAMP_ComparisonValueChanging(value);
                ReportPropertyChanging("SAMP_ComparisonValue");
                _SAMP_ComparisonValue = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_ComparisonValue");
                OnSAMP_ComparisonValueChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean SAMP_Export
        {
            get
            {
                return _SAMP_Export;
            }
            set
            {
                OnSAMP_ExportChanging(value);
                ReportPropertyChanging("SAMP_Export");
                _SAMP_Export = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_Export");
                OnSAMP_ExportChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean SAMP_AutoPrint
        {
            get
            {
                return _SAMP_AutoPrint;
            }
            set
            {
                OnSAMP_AutoPrintChanging(value);
                ReportPropertyChanging("SAMP_AutoPrint");
                _SAMP_AutoPrint = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_AutoPrint");
                OnSAMP_AutoPrintChanged();
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean SAMP_Confirmation
        {
            get
            {
                return _SAMP_Confirmation;
            }
            set
            {
                OnSAMP_ConfirmationChanging(value);
                ReportPropertyChanging("SAMP_Confirmation");
                _SAMP_Confirmation = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SAMP_Confirmation");
                OnSAMP_ConfirmationChanged();
            }
        }

        #endregion

        #region Navigation Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_FORM_Forms", "FORM_Forms")]
        public FORM_Forms FORM_Forms
        {
            // Returns the Value of the FK_SAMP_Samples_FORM_Forms reference, which is null while
            // no form entity is attached to this sample.
            get
            {
                // The relationship name and role string must match the
                // EdmRelationshipNavigationPropertyAttribute above; the same pair is repeated in
                // the Reference property and its setter.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FORM_Forms>("SPCDatabaseModel.FK_SAMP_Samples_FORM_Forms", "FORM_Forms").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FORM_Forms>("SPCDatabaseModel.FK_SAMP_Samples_FORM_Forms", "FORM_Forms").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<FORM_Forms> FORM_FormsReference
        {
            get
            {
                // Gives direct access to the EntityReference itself, for example to load the
                // related form explicitly, rather than only its current Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FORM_Forms>("SPCDatabaseModel.FK_SAMP_Samples_FORM_Forms", "FORM_Forms");
            }
            set
            {
                // A null assignment is ignored and leaves the existing reference in place; only a
                // non-null reference is handed to InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FORM_Forms>("SPCDatabaseModel.FK_SAMP_Samples_FORM_Forms", "FORM_Forms", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_SampNr_SAMP_SampleNr", "MEAS_Measurements")]
        public EntityCollection<MEAS_Measurements> MEAS_Measurements
        {
            // One sample to many measurements: the getter returns the live EntityCollection held
            // by the RelationshipManager, not a copy, so adding to it changes the relationship.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_SampNr_SAMP_SampleNr", "MEAS_Measurements");
            }
            set
            {
                // As with the reference setters, null is ignored and only a non-null collection is
                // passed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_SampNr_SAMP_SampleNr", "MEAS_Measurements", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_MHIS_MethodHistory", "MHIS_MethodHistory")]
        public MHIS_MethodHistory MHIS_MethodHistory
        {
            // Backs the MethodHistory interface property further down; null when no method history
            // entity is attached.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_SAMP_Samples_MHIS_MethodHistory", "MHIS_MethodHistory").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_SAMP_Samples_MHIS_MethodHistory", "MHIS_MethodHistory").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<MHIS_MethodHistory> MHIS_MethodHistoryReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_SAMP_Samples_MHIS_MethodHistory", "MHIS_MethodHistory");
            }
            set
            {
                // Null is skipped here just as in the other Reference setters.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_SAMP_Samples_MHIS_MethodHistory", "MHIS_MethodHistory", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory")]
        public SHIS_SensorSettingHistory SHIS_SensorSettingHistory
        {
            // Backs the SensorHistory interface property; the role name is
            // SHIS_SensorSettingHistory while the scalar column for the same link is
            // SAMP_SensorHistoryNr.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_SAMP_Samples_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_SAMP_Samples_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<SHIS_SensorSettingHistory> SHIS_SensorSettingHistoryReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_SAMP_Samples_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_SAMP_Samples_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_TSET_TesterSetting", "TSET_TesterSetting")]
        public TSET_TesterSetting TSET_TesterSetting
        {
            // Backs the TesterSettings interface property; null when no tester setting entity is
            // attached.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TSET_TesterSetting>("SPCDatabaseModel.FK_SAMP_Samples_TSET_TesterSetting", "TSET_TesterSetting").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TSET_TesterSetting>("SPCDatabaseModel.FK_SAMP_Samples_TSET_TesterSetting", "TSET_TesterSetting").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<TSET_TesterSetting> TSET_TesterSettingReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<TSET_TesterSetting>("SPCDatabaseModel.FK_SAMP_Samples_TSET_TesterSetting", "TSET_TesterSetting");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<TSET_TesterSetting>("SPCDatabaseModel.FK_SAMP_Samples_TSET_TesterSetting", "TSET_TesterSetting", value);
                }
            }
        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_UHIS_UserHistory", "UHIS_UserHistory")]
        public UHIS_UserHistory UHIS_UserHistory
        {
            // Backs the UserHistory interface property; null when no user history entity is
            // attached.
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_SAMP_Samples_UHIS_UserHistory", "UHIS_UserHistory").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_SAMP_Samples_UHIS_UserHistory", "UHIS_UserHistory").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<UHIS_UserHistory> UHIS_UserHistoryReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_SAMP_Samples_UHIS_UserHistory", "UHIS_UserHistory");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_SAMP_Samples_UHIS_UserHistory", "UHIS_UserHistory", value);
                }
            }
        }

        #endregion

		#region Partial Method for Property Changes
		/// <summary>
		/// Partial hooks called by the scalar setters; when no other part of the class gives one a
		/// body, the compiler removes its calls, so each setter then only reports and stores.
		/// </summary>
		partial void OnSAMP_SampNrChanging(int value);
        partial void OnSAMP_SampNrChanged();
        partial void OnSAMP_StartDateChanging(Nullable<int> value);
        partial void OnSAMP_StartDateChanged();
        partial void OnSAMP_StartTimeChanging(Nullable<int> value);
        partial void OnSAMP_StartTimeChanged();
        partial void OnSAMP_EndDateChanging(Nullable<int> value);
        partial void OnSAMP_EndDateChanged();
        partial void OnSAMP_EndTimeChanging(Nullable<int> value);
        partial void OnSAMP_EndTimeChanged();
        partial void OnSAMP_UserHistoryNrChanging(Nullable<int> value);
        partial void OnSAMP_UserHistoryNrChanged();
        partial void OnSAMP_MethodHistoryNrChanging(Nullable<int> value);
        partial void OnSAMP_MethodHistoryNrChanged();
        partial void OnSAMP_SensorHistoryNrChanging(Nullable<int> value);
        partial void OnSAMP_SensorHistoryNrChanged();
        partial void OnSAMP_TesterSettingNrChanging(Nullable<int> value);
        partial void OnSAMP_TesterSettingNrChanged();
        partial void OnSAMP_RemarkChanging(string value);
        partial void OnSAMP_RemarkChanged();
        partial void OnSAMP_FormNrChanging(Nullable<int> value);
        partial void OnSAMP_FormNrChanged();
        partial void OnSAMP_ComparisonValueChanging(double value);
        partial void OnSAMP_ComparisonValueChanged();
        partial void OnSAMP_ExportChanging(bool value);
        partial void OnSAMP_ExportChanged();
        partial void OnSAMP_AutoPrintChanging(bool value);
        partial void OnSAMP_AutoPrintChanged();
        partial void OnSAMP_ConfirmationChanging(bool value);
        partial void OnSAMP_ConfirmationChanged();
		#endregion

		/// <summary>
		/// Gets the sample nr.
		/// </summary>
		/// <value>The sample nr.</value>
		public int SampleNr
		{
			// Interface-facing name for the key; reads and writes go through SAMP_SampNr so the
			// key's own change report still happens.
			get { return SAMP_SampNr; }
			set
			{
				// Guards the whole assignment, so an unchanged value produces neither the
				// SAMP_SampNr report nor the SampleNr notification.
				if (SAMP_SampNr != value)
				{
					SAMP_SampNr = value;
					// CallerMemberName fills in "SampleNr" here, so listeners get a notification
					// under the wrapper name after the SAMP_SampNr one raised by the inner setter.
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the start date, ignoring the time
		/// </summary>
		/// <value>The start date.</value>
		public DateTime StartDate => StartDateTime.Date;

		/// <summary>
		/// Gets the start time.
		/// </summary>
		/// <value>The start time.</value>
		public TimeSpan StartTime => StartDateTime.TimeOfDay;

		/// <summary>
		/// Gets the start date time.
		/// </summary>
		/// <value>The start date time.</value>
		public DateTimeOffset StartDateTime
		{
			// Start is always built, even when the stored start columns are null; whatever
			// DatabaseDateTimeSupport writes to the out value is returned as is.
			get
			{
				// The return value of the conversion is not checked; StartDate and StartTime both
				// take their parts from this result.
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(SAMP_StartDate, SAMP_StartTime, out var dt);
				return dt;
			}
		}

		/// <summary>
		/// Gets the end date.
		/// </summary>
		/// <value>The end date.</value>
		public DateTime? EndDate => EndDateTime?.Date;

		/// <summary>
		/// Gets the end time.
		/// </summary>
		/// <value>The end time.</value>
		public TimeSpan? EndTime => EndDateTime?.TimeOfDay;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SAMP_Samples"/> is confirmed.
		/// </summary>
		/// <value><c>true</c> if confirmation; otherwise, <c>false</c>.</value>
		public bool Confirmation
		{
			// Setting Confirmation to its current value changes nothing and raises nothing; a real
			// change raises SAMP_Confirmation and then Confirmation.
			get { return SAMP_Confirmation; }
			set
			{
				if (SAMP_Confirmation != value)
				{
					SAMP_Confirmation = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the end date time.
		/// </summary>
		/// <value>The end date time.</value>
		public DateTimeOffset? EndDateTime
		{
			// Unlike StartDateTime this returns null for an open sample, and EndDate and EndTime
			// follow through their null-conditional operators.
			get
			{
				// Both parts are required: for example a stored end date with a null end time
				// still gives null, so a half-written end never yields a value.
				if (!SAMP_EndDate.HasValue || !SAMP_EndTime.HasValue)
				{
					return null;
				}

				// Reached only when both end columns have values.
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(SAMP_EndDate, SAMP_EndTime, out var dt);

				return dt;
			}
		}

		/// <summary>
		/// Gets or sets the remark.
		/// </summary>
		/// <value>The remark.</value>
		public string Remark
		{
			// String != compares contents, so assigning an equal string held in a different
			// instance raises no notification.
			get { return SAMP_Remark; }
			set
			{
				// Null counts as a value here: changing from null to "x" or from "x" to null
				// passes the check and notifies.
				if (SAMP_Remark != value)
				{
					SAMP_Remark = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the form nr.
		/// </summary>
		/// <value>The form nr.</value>
		public int? FormNr
		{
			// Lifted comparison on int?: null to 5 or 5 to null counts as a change, null to null
			// does not.
			get { return SAMP_FormNr; }
			set
			{
				// Writes the FormNr column only; the FORM_Forms navigation property is separate
				// and is not changed by this setter.
				if (SAMP_FormNr != value)
				{
					SAMP_FormNr = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the GRR weight.
		/// </summary>
		/// <value>The GRR weight.</value>
		public double GRRWeight
		{
			// GRRWeight has no column of its own and reads the comparison value column.
			get { return SAMP_ComparisonValue; }
			set
			{
				// Exact double comparison, so any change in the stored bits passes the check and
				// raises a notification.
				if (SAMP_ComparisonValue != value)
				{
					SAMP_ComparisonValue = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SAMP_Samples"/> is export.
		/// </summary>
		/// <value><c>true</c> if export; otherwise, <c>false</c>.</value>
		public bool Export
		{
			// Same guarded pattern as the other wrappers: inner column report first, then an
			// Export notification.
			get { return SAMP_Export; }
			set
			{
				if (SAMP_Export != value)
				{
					SAMP_Export = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [automatic print].
		/// </summary>
		/// <value><c>true</c> if [automatic print]; otherwise, <c>false</c>.</value>
		public bool AutoPrint
		{
			// A real change raises SAMP_AutoPrint from the inner setter, then AutoPrint from
			// OnSPCSamplePropertyChanged.
			get { return SAMP_AutoPrint; }
			set
			{
				if (SAMP_AutoPrint != value)
				{
					SAMP_AutoPrint = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the cached sample form fields.
		/// </summary>
		/// <value>The cached sample form fields.</value>
		public ExpandoObject SampleFormFields { get; private set; }

		/// <summary>
		/// Sets the sample form fields.
		/// </summary>
		public void SetSampleFormFields()
		{
			// Rebuilds the cached ExpandoObject from the current contents of SPCSampleFormFields;
			// fill that list first, because later edits to it do not reach SampleFormFields until
			// this is called again.
			SampleFormFields = DynamicSPCResultProperties.SPCSampleFieldsToExpandoObject(SPCSampleFormFields);
		}

		/// <summary>
		/// Gets the sample form fields.
		/// </summary>
		/// <value>The sample form fields.</value>
		public IList<ISPCSampleFields> SPCSampleFormFields { get; } = new List<ISPCSampleFields>();

		/// <summary>
		/// Gets the method history.
		/// </summary>
		/// <value>The method history.</value>
		public ISPCMethodHistory MethodHistory => MHIS_MethodHistory;

		/// <summary>
		/// Gets the tester settings.
		/// </summary>
		/// <value>The tester settings.</value>
		public ISPCTesterSettings TesterSettings => TSET_TesterSetting;

		/// <summary>
		/// Gets the user history.
		/// </summary>
		/// <value>The user history.</value>
		public ISPCUserHistory UserHistory => UHIS_UserHistory;

		/// <summary>
		/// Gets the sensor history.
		/// </summary>
		/// <value>The sensor history.</value>
		public ISPCSensorHistory SensorHistory => SHIS_SensorSettingHistory;

		/// <summary>
		/// Gets or sets the sample end date int.
		/// </summary>
		/// <value>The sample end date int.</value>
		public int? SampleEndDateInt
		{
			// Reads and writes the stored end date column directly as an integer, with no
			// conversion to a date.
			get => SAMP_EndDate;

			set
			{
				// Guarded like the other wrappers; this setter raises SAMP_EndDate and
				// SampleEndDateInt but not EndDateTime, EndDate or EndTime, which is left to
				// UpdateAfterOpenOrCloseSample.
				if (SAMP_EndDate != value)
				{
					SAMP_EndDate = value;
					OnSPCSamplePropertyChanged();
				}
			}
		}

		/// <summary>
		/// Updates the after open or close sample.
		/// </summary>
		public void UpdateAfterOpenOrCloseSample()
		{
			// EndDateTime, EndDate and EndTime are computed and have no setter of their own, so
			// this is the only place in the class that tells listeners they may have changed.
			OnPropertyChanged(nameof(EndDateTime));
			OnPropertyChanged(nameof(EndDate));
			OnPropertyChanged(nameof(EndTime));
			// Also raised again even when SampleEndDateInt already sent its own notification, so
			// listeners that missed it see the new end date integer.
			OnPropertyChanged(nameof(SampleEndDateInt));
		}

		/// <summary>
		/// Called when [SPC sample property changed].
		/// </summary>
		/// <param name="name">The name.</param>
		private void OnSPCSamplePropertyChanged([CallerMemberName] string name = "")
		{
			// Forwards the caller's member name, filled in by CallerMemberName, so each wrapper
			// setter raises a notification under its own property name without passing a string.
			OnPropertyChanged(name);
		}
    }
}
#pragma warning restore 1591
