namespace WELRORA.SPCDatabase
{
    using SharedClasses;
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="SHIS_SensorSettingHistory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SHIS_SensorSettingHistory : EntityObject, ISPCSensorHistory
    {
        public static SHIS_SensorSettingHistory CreateSHIS_SensorSettingHistory(int sHIS_SensorHistoryNr, int sHIS_SensorSettingNr, string sHIS_SensorSerialNr, bool sHIS_CalibrationChange, bool sHIS_UseInitialPosition, bool sHIS_UseUnloadPosition)
        {
            return new SHIS_SensorSettingHistory
            {
                SHIS_SensorHistoryNr = sHIS_SensorHistoryNr,
                SHIS_SensorSettingNr = sHIS_SensorSettingNr,
                SHIS_SensorSerialNr = sHIS_SensorSerialNr,
                SHIS_CalibrationChange = sHIS_CalibrationChange,
                SHIS_UseInitialPosition = sHIS_UseInitialPosition,
                SHIS_UseUnloadPosition = sHIS_UseUnloadPosition
            };
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int SHIS_SensorHistoryNr
        {
            get
            {
                return this._SHIS_SensorHistoryNr;
            }
            set
            {
                if (_SHIS_SensorHistoryNr != value)
                {
                    ReportPropertyChanging("SHIS_SensorHistoryNr");
                    this._SHIS_SensorHistoryNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SHIS_SensorHistoryNr");
                }
            }
        }
        private int _SHIS_SensorHistoryNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int SHIS_SensorSettingNr
        {
            get
            {
                return this._SHIS_SensorSettingNr;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_SensorSettingNr");
                this._SHIS_SensorSettingNr = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_SensorSettingNr");
            }
        }
        private int _SHIS_SensorSettingNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string SHIS_SensorSerialNr
        {
            get
            {
                return this._SHIS_SensorSerialNr;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_SensorSerialNr");
                this._SHIS_SensorSerialNr = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("SHIS_SensorSerialNr");
            }
        }
        private string _SHIS_SensorSerialNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> SHIS_ModificationDate
        {
            get
            {
                return this._SHIS_ModificationDate;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_ModificationDate");
                this._SHIS_ModificationDate = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_ModificationDate");
            }
        }
        private Nullable<int> _SHIS_ModificationDate;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> SHIS_ModificationTime
        {
            get
            {
                return this._SHIS_ModificationTime;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_ModificationTime");
                this._SHIS_ModificationTime = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_ModificationTime");
            }
        }
        private Nullable<int> _SHIS_ModificationTime;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] SHIS_SensorObject
        {
            get
            {
                return StructuralObject.GetValidValue(this._SHIS_SensorObject);
            }
            set
            {
                this.ReportPropertyChanging("SHIS_SensorObject");
                this._SHIS_SensorObject = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SHIS_SensorObject");
            }
        }
        private byte[] _SHIS_SensorObject;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> SHIS_MethodNr
        {
            get
            {
                return this._SHIS_MethodNr;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_MethodNr");
                this._SHIS_MethodNr = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_MethodNr");
            }
        }
        private Nullable<int> _SHIS_MethodNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> SHIS_FormNr
        {
            get
            {
                return this._SHIS_FormNr;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_FormNr");
                this._SHIS_FormNr = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_FormNr");
            }
        }
        private Nullable<int> _SHIS_FormNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] SHIS_CalibrationMeasurementObject
        {
            get
            {
                return StructuralObject.GetValidValue(this._SHIS_CalibrationMeasurementObject);
            }
            set
            {
                this.ReportPropertyChanging("SHIS_CalibrationMeasurementObject");
                this._SHIS_CalibrationMeasurementObject = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SHIS_CalibrationMeasurementObject");
            }
        }
        private byte[] _SHIS_CalibrationMeasurementObject;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool SHIS_CalibrationChange
        {
            get
            {
                return this._SHIS_CalibrationChange;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_CalibrationChange");
                this._SHIS_CalibrationChange = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_CalibrationChange");
            }
        }
        private bool _SHIS_CalibrationChange;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool SHIS_UseInitialPosition
        {
            get
            {
                return this._SHIS_UseInitialPosition;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_UseInitialPosition");
                this._SHIS_UseInitialPosition = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_UseInitialPosition");
            }
        }
        private bool _SHIS_UseInitialPosition;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] SHIS_InitialPosition
        {
            get
            {
                return StructuralObject.GetValidValue(this._SHIS_InitialPosition);
            }
            set
            {
                this.ReportPropertyChanging("SHIS_InitialPosition");
                this._SHIS_InitialPosition = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SHIS_InitialPosition");
            }
        }
        private byte[] _SHIS_InitialPosition;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool SHIS_UseUnloadPosition
        {
            get
            {
                return this._SHIS_UseUnloadPosition;
            }
            set
            {
                this.ReportPropertyChanging("SHIS_UseUnloadPosition");
                this._SHIS_UseUnloadPosition = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SHIS_UseUnloadPosition");
            }
        }
        private bool _SHIS_UseUnloadPosition;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] SHIS_UnloadPosition
        {
            get
            {
                return StructuralObject.GetValidValue(this._SHIS_UnloadPosition);
            }
            set
            {
                this.ReportPropertyChanging("SHIS_UnloadPosition");
                this._SHIS_UnloadPosition = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("SHIS_UnloadPosition");
            }
        }
        private byte[] _SHIS_UnloadPosition;

        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_SHIS_SensorSettingHistory", "MEAS_Measurements")]
        public EntityCollection<MEAS_Measurements> MEAS_Measurements
        {
            get
            {
                return ((IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_SHIS_SensorSettingHistory", "MEAS_Measurements");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_SHIS_SensorSettingHistory", "MEAS_Measurements", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "MRES_MeasurementResults")]
        public EntityCollection<MRES_MeasurementResults> MRES_MeasurementResults
        {
            get
            {
                return ((IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<MRES_MeasurementResults>("SPCDatabaseModel.FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "MRES_MeasurementResults");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<MRES_MeasurementResults>("SPCDatabaseModel.FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "MRES_MeasurementResults", value);
                }
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_SHIS_SensorSettingHistory", "SAMP_Samples")]
        public EntityCollection<SAMP_Samples> SAMP_Samples
        {
            get
            {
                return ((IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_SHIS_SensorSettingHistory", "SAMP_Samples");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_SHIS_SensorSettingHistory", "SAMP_Samples", value);
                }
            }
        }

        public int HistoryNr
        {
            get { return this.SHIS_SensorHistoryNr; }
        }

        public int SensorSettingNr
        {
            get { return this.SHIS_SensorSettingNr; }
        }

        public string SensorSerialNr
        {
            get { return this.SHIS_SensorSerialNr; }
        }

        public DateTimeOffset ModificationDateTime
        {
            get
            {
                DateTimeOffset dateTime;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.SHIS_ModificationDate, this.SHIS_ModificationTime, out dateTime);
                return dateTime;
            }
        }

        public int? MethodNr
        {
            get { return this.SHIS_MethodNr; }
        }

        public int? FormNr
        {
            get { return this.SHIS_FormNr; }
        }

        public bool CalibrationChanged
        {
            get { return this.SHIS_CalibrationChange; }
        }

        public byte[] SensorObject
        {
            get { return this.SHIS_SensorObject; }
        }

        public byte[] CalibrationMeasurements
        {
            get { return this.SHIS_CalibrationMeasurementObject; }
        }
    }

    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="SITM_SampleFieldItems")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class SITM_SampleFieldItems : EntityObject, ISPCSampleFields
    {
        public static SITM_SampleFieldItems CreateSITM_SampleFieldItems(int sITM_SampleNr, int sITM_FieldNr, int sITM_ItemNr)
        {
            return new SITM_SampleFieldItems
            {
                SITM_SampleNr = sITM_SampleNr,
                SITM_FieldNr = sITM_FieldNr,
                SITM_ItemNr = sITM_ItemNr
            };
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int SITM_SampleNr
        {
            get
            {
                return this._SITM_SampleNr;
            }
            set
            {
                if (_SITM_SampleNr != value)
                {
                    ReportPropertyChanging("SITM_SampleNr");
                    this._SITM_SampleNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SITM_SampleNr");
                }
            }
        }
        private int _SITM_SampleNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int SITM_FieldNr
        {
            get
            {
                return this._SITM_FieldNr;
            }
            set
            {
                if (_SITM_FieldNr != value)
                {
                    ReportPropertyChanging("SITM_FieldNr");
                    this._SITM_FieldNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SITM_FieldNr");
                }
            }
        }
        private int _SITM_FieldNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int SITM_ItemNr
        {
            get
            {
                return this._SITM_ItemNr;
            }
            set
            {
                this.ReportPropertyChanging("SITM_ItemNr");
                this._SITM_ItemNr = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("SITM_ItemNr");
            }
        }
        private int _SITM_ItemNr;

        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SITM_SampleFieldItems_FITM_FieldItems", "FITM_FieldItems")]
        public FITM_FieldItems FITM_FieldItems
        {
            get
            {
                return ((IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<FITM_FieldItems>("SPCDatabaseModel.FK_SITM_SampleFieldItems_FITM_FieldItems", "FITM_FieldItems").Value;
            }
            set
            {
                ((IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<FITM_FieldItems>("SPCDatabaseModel.FK_SITM_SampleFieldItems_FITM_FieldItems", "FITM_FieldItems").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<FITM_FieldItems> FITM_FieldItemsReference
        {
            get
            {
                return ((IEntityWithRelationships)(this)).RelationshipManager.GetRelatedReference<FITM_FieldItems>("SPCDatabaseModel.FK_SITM_SampleFieldItems_FITM_FieldItems", "FITM_FieldItems");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedReference<FITM_FieldItems>("SPCDatabaseModel.FK_SITM_SampleFieldItems_FITM_FieldItems", "FITM_FieldItems", value);
                }
            }
        }

        public int SampleNr
        {
            get { return this.SITM_SampleNr; }
        }

        public int FieldNr
        {
            get { return this.SITM_FieldNr; }
        }

        public int ItemNr
        {
            get { return this.SITM_ItemNr; }
        }

        public ISPCFieldItems FieldItems
        {
            get { return this.FITM_FieldItems; }
        }
    }
}
