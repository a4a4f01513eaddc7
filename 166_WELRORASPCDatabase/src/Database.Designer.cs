namespace WELRORA.SPCDatabase
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="FITM_FieldItems")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class FITM_FieldItems : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, WELRORA.SharedClasses.ISPCFieldItems, WELRORA.SharedClasses.ISPCContainsFilteredForTester
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FITM_FieldItems object.
        /// </summary>
        /// <param name="fITM_FieldNr">Initial value of the FITM_FieldNr property.</param>
        /// <param name="fITM_ItemNr">Initial value of the FITM_ItemNr property.</param>
        /// <param name="fITM_Value">Initial value of the FITM_Value property.</param>
        /// <param name="fITM_IndexNr">Initial value of the FITM_IndexNr property.</param>
        public static FITM_FieldItems CreateFITM_FieldItems(global::System.Int32 fITM_FieldNr, global::System.Int32 fITM_ItemNr, global::System.String fITM_Value, global::System.Int32 fITM_IndexNr)
        {
            FITM_FieldItems fITM_FieldItems = new FITM_FieldItems();
            fITM_FieldItems.FITM_FieldNr = fITM_FieldNr;
            fITM_FieldItems.FITM_ItemNr = fITM_ItemNr;
            fITM_FieldItems.FITM_Value = fITM_Value;
            fITM_FieldItems.FITM_IndexNr = fITM_IndexNr;
            return fITM_FieldItems;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FITM_FieldNr
        {
            get
            {
                return _FITM_FieldNr;
            }
            set
            {
                if (_FITM_FieldNr != value)
                {
                    OnFITM_FieldNrChanging(value);
                    ReportPropertyChanging("FITM_FieldNr");
                    _FITM_FieldNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITM_FieldNr");
                    OnFITM_FieldNrChanged();
                }
            }
        }
        private global::System.Int32 _FITM_FieldNr;
        partial void OnFITM_FieldNrChanging(global::System.Int32 value);
        partial void OnFITM_FieldNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FITM_ItemNr
        {
            get
            {
                return _FITM_ItemNr;
            }
            set
            {
                if (_FITM_ItemNr != value)
                {
                    OnFITM_ItemNrChanging(value);
                    ReportPropertyChanging("FITM_ItemNr");
                    _FITM_ItemNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITM_ItemNr");
                    OnFITM_ItemNrChanged();
                }
            }
        }
        private global::System.Int32 _FITM_ItemNr;
        partial void OnFITM_ItemNrChanging(global::System.Int32 value);
        partial void OnFITM_ItemNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FITM_Value
        {
            get
            {
                return _FITM_Value;
            }
            set
            {
                OnFITM_ValueChanging(value);
                ReportPropertyChanging("FITM_Value");
                _FITM_Value = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("FITM_Value");
                OnFITM_ValueChanged();
            }
        }
        private global::System.String _FITM_Value;
        partial void OnFITM_ValueChanging(global::System.String value);
        partial void OnFITM_ValueChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FITM_IndexNr
        {
            get
            {
                return _FITM_IndexNr;
            }
            set
            {
                OnFITM_IndexNrChanging(value);
                ReportPropertyChanging("FITM_IndexNr");
                _FITM_IndexNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FITM_IndexNr");
                OnFITM_IndexNrChanged();
            }
        }
        private global::System.Int32 _FITM_IndexNr;
        partial void OnFITM_IndexNrChanging(global::System.Int32 value);
        partial void OnFITM_IndexNrChanged();

        private void OnSPCFieldItemPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        public WELRORA.SharedClasses.ISPCFields FieldReference
        {
            get { return FIELD_Fields; }
        }

        public int FieldNr
        {
            get { return FITM_FieldNr; }
            set { if (FITM_FieldNr != value) { FITM_FieldNr = value; OnSPCFieldItemPropertyChanged(); } }
        }

        public int ItemNr
        {
            get { return FITM_ItemNr; }
            set { if (FITM_ItemNr != value) { FITM_ItemNr = value; OnSPCFieldItemPropertyChanged(); } }
        }

        public string ItemValue
        {
            get { return FITM_Value; }
            set { if (ItemValue != value) { FITM_Value = value; OnSPCFieldItemPropertyChanged(); } }
        }

        public int IndexNr
        {
            get { return FITM_IndexNr; }
            set { if (FITM_IndexNr != value) { FITM_IndexNr = value; OnSPCFieldItemPropertyChanged(); } }
        }

        private bool _filteredForTester;
        /// <summary>
        /// Not saved on database. Should be used as temporary storage of information when contacting with the Tester.
        /// </summary>
        public bool FilteredForTester
        {
            get { return _filteredForTester; }
            set { if (_filteredForTester != value) { _filteredForTester = value; OnSPCFieldItemPropertyChanged(); } }
        }
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_FITM_FieldItems_FIELD_Fields", "FIELD_Fields")]
        public WELRORA.SPCDatabase.FIELD_Fields FIELD_Fields
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WELRORA.SPCDatabase.FIELD_Fields>("SPCDatabaseModel.FK_FITM_FieldItems_FIELD_Fields", "FIELD_Fields").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WELRORA.SPCDatabase.FIELD_Fields>("SPCDatabaseModel.FK_FITM_FieldItems_FIELD_Fields", "FIELD_Fields").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<WELRORA.SPCDatabase.FIELD_Fields> FIELD_FieldsReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<WELRORA.SPCDatabase.FIELD_Fields>("SPCDatabaseModel.FK_FITM_FieldItems_FIELD_Fields", "FIELD_Fields");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<WELRORA.SPCDatabase.FIELD_Fields>("SPCDatabaseModel.FK_FITM_FieldItems_FIELD_Fields", "FIELD_Fields", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SITM_SampleFieldItems_FITM_FieldItems", "SITM_SampleFieldItems")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<WELRORA.SPCDatabase.SITM_SampleFieldItems> SITM_SampleFieldItems
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WELRORA.SPCDatabase.SITM_SampleFieldItems>("SPCDatabaseModel.FK_SITM_SampleFieldItems_FITM_FieldItems", "SITM_SampleFieldItems");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WELRORA.SPCDatabase.SITM_SampleFieldItems>("SPCDatabaseModel.FK_SITM_SampleFieldItems_FITM_FieldItems", "SITM_SampleFieldItems", value);
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="FITS_FieldItemsNotForTester")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class FITS_FieldItemsNotForTester : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FITS_FieldItemsNotForTester object.
        /// </summary>
        /// <param name="fITS_FieldNr">Initial value of the FITS_FieldNr property.</param>
        /// <param name="fITS_ItemNr">Initial value of the FITS_ItemNr property.</param>
        /// <param name="fITS_TesterSettingNr">Initial value of the FITS_TesterSettingNr property.</param>
        public static FITS_FieldItemsNotForTester CreateFITS_FieldItemsNotForTester(global::System.Int32 fITS_FieldNr, global::System.Int32 fITS_ItemNr, global::System.Int32 fITS_TesterSettingNr)
        {
            FITS_FieldItemsNotForTester fITS_FieldItemsNotForTester = new FITS_FieldItemsNotForTester();
            fITS_FieldItemsNotForTester.FITS_FieldNr = fITS_FieldNr;
            fITS_FieldItemsNotForTester.FITS_ItemNr = fITS_ItemNr;
            fITS_FieldItemsNotForTester.FITS_TesterSettingNr = fITS_TesterSettingNr;
            return fITS_FieldItemsNotForTester;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FITS_FieldNr
        {
            get
            {
                return _FITS_FieldNr;
            }
            set
            {
                if (_FITS_FieldNr != value)
                {
                    OnFITS_FieldNrChanging(value);
                    ReportPropertyChanging("FITS_FieldNr");
                    _FITS_FieldNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITS_FieldNr");
                    OnFITS_FieldNrChanged();
                }
            }
        }
        private global::System.Int32 _FITS_FieldNr;
        partial void OnFITS_FieldNrChanging(global::System.Int32 value);
        partial void OnFITS_FieldNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FITS_ItemNr
        {
            get
            {
                return _FITS_ItemNr;
            }
            set
            {
                if (_FITS_ItemNr != value)
                {
                    OnFITS_ItemNrChanging(value);
                    ReportPropertyChanging("FITS_ItemNr");
                    _FITS_ItemNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITS_ItemNr");
                    OnFITS_ItemNrChanged();
                }
            }
        }
        private global::System.Int32 _FITS_ItemNr;
        partial void OnFITS_ItemNrChanging(global::System.Int32 value);
        partial void OnFITS_ItemNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FITS_TesterSettingNr
        {
            get
            {
                return _FITS_TesterSettingNr;
            }
            set
            {
                if (_FITS_TesterSettingNr != value)
                {
                    OnFITS_TesterSettingNrChanging(value);
                    ReportPropertyChanging("FITS_TesterSettingNr");
                    _FITS_TesterSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITS_TesterSettingNr");
                    OnFITS_TesterSettingNrChanged();
                }
            }
        }
        private global::System.Int32 _FITS_TesterSettingNr;
        partial void OnFITS_TesterSettingNrChanging(global::System.Int32 value);
        partial void OnFITS_TesterSettingNrChanged();
        #endregion
    
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="FORM_Forms")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class FORM_Forms : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, WELRORA.SharedClasses.ISPCForms, WELRORA.SharedClasses.ISPCContainsFilteredForTester, WELRORA.SharedClasses.IContainsParseString, global::System.ComponentModel.INotifyPropertyChanged
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FORM_Forms object.
        /// </summary>
        /// <param name="fORM_FormNr">Initial value of the FORM_FormNr property.</param>
        /// <param name="fORM_Name">Initial value of the FORM_Name property.</param>
        /// <param name="fORM_LimitSamples">Initial value of the FORM_LimitSamples property.</param>
        /// <param name="fORM_AutoPrint">Initial value of the FORM_AutoPrint property.</param>
        public static FORM_Forms CreateFORM_Forms(global::System.Int32 fORM_FormNr, global::System.String fORM_Name, global::System.Boolean fORM_LimitSamples, global::System.Boolean fORM_AutoPrint)
        {
            FORM_Forms fORM_Forms = new FORM_Forms();
            fORM_Forms.FORM_FormNr = fORM_FormNr;
            fORM_Forms.FORM_Name = fORM_Name;
            fORM_Forms.FORM_LimitSamples = fORM_LimitSamples;
            fORM_Forms.FORM_AutoPrint = fORM_AutoPrint;
            return fORM_Forms;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FORM_FormNr
        {
            get
            {
                return _FORM_FormNr;
            }
            set
            {
                if (_FORM_FormNr != value)
                {
                    OnFORM_FormNrChanging(value);
                    ReportPropertyChanging("FORM_FormNr");
                    _FORM_FormNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FORM_FormNr");
                    OnFORM_FormNrChanged();
                }
            }
        }
        private global::System.Int32 _FORM_FormNr;
        partial void OnFORM_FormNrChanging(global::System.Int32 value);
        partial void OnFORM_FormNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String FORM_Name
        {
            get
            {
                return _FORM_Name;
            }
            set
            {
                OnFORM_NameChanging(value);
                ReportPropertyChanging("FORM_Name");
                _FORM_Name = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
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
        public global::System.String FORM_Description
        {
            get
            {
                return _FORM_Description;
            }
            set
            {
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
        public global::System.String FORM_Barcode
        {
            get
            {
                return _FORM_Barcode;
            }
            set
            {
                OnFORM_BarcodeChanging(value);
                ReportPropertyChanging("FORM_Barcode");
                _FORM_Barcode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FORM_Barcode");
                OnFORM_BarcodeChanged();
            }
        }
        private global::System.String _FORM_Barcode;
        partial void OnFORM_BarcodeChanging(global::System.String value);
        partial void OnFORM_BarcodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean FORM_LimitSamples
        {
            get
            {
                return _FORM_LimitSamples;
            }
            set
            {
                OnFORM_LimitSamplesChanging(value);
                ReportPropertyChanging("FORM_LimitSamples");
                _FORM_LimitSamples = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FORM_LimitSamples");
                OnFORM_LimitSamplesChanged();
            }
        }
        private global::System.Boolean _FORM_LimitSamples;
        partial void OnFORM_LimitSamplesChanging(global::System.Boolean value);
        partial void OnFORM_LimitSamplesChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> FORM_NrSamples
        {
            get
            {
                return _FORM_NrSamples;
            }
            set
            {
                OnFORM_NrSamplesChanging(value);
                ReportPropertyChanging("FORM_NrSamples");
                _FORM_NrSamples = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FORM_NrSamples");
                OnFORM_NrSamplesChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _FORM_NrSamples;
        partial void OnFORM_NrSamplesChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnFORM_NrSamplesChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean FORM_AutoPrint
        {
            get
            {
                return _FORM_AutoPrint;
            }
            set
            {
                OnFORM_AutoPrintChanging(value);
                ReportPropertyChanging("FORM_AutoPrint");
                _FORM_AutoPrint = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FORM_AutoPrint");
                OnFORM_AutoPrintChanged();
            }
        }
        private global::System.Boolean _FORM_AutoPrint;
        partial void OnFORM_AutoPrintChanging(global::System.Boolean value);
        partial void OnFORM_AutoPrintChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> FORM_MethodNr
        {
            get
            {
                return _FORM_MethodNr;
            }
            set
            {
                OnFORM_MethodNrChanging(value);
                ReportPropertyChanging("FORM_MethodNr");
                _FORM_MethodNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("FORM_MethodNr");
                OnFORM_MethodNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _FORM_MethodNr;
        partial void OnFORM_MethodNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnFORM_MethodNrChanged();

        private void OnSPCFormPropertyChanged([global::System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        public int FormNr
        {
            get { return FORM_FormNr; }
            set { if (FORM_FormNr != value) { FORM_FormNr = value; OnSPCFormPropertyChanged(); } }
        }

        public string Name
        {
            get { return FORM_Name; }
            set { if (FORM_Name != value) { FORM_Name = value; OnSPCFormPropertyChanged(); } }
        }

        public string Description
        {
            get { return FORM_Description; }
            set { if (FORM_Description != value) { FORM_Description = value; OnSPCFormPropertyChanged(); } }
        }

        public string ParseString
        {
            get { return FORM_Barcode; }
            set { if (FORM_Barcode != value) { FORM_Barcode = value; OnSPCFormPropertyChanged(); } }
        }

        public bool LimitSamples
        {
            get { return FORM_LimitSamples; }
            set { if (FORM_LimitSamples != value) { FORM_LimitSamples = value; OnSPCFormPropertyChanged(); } }
        }

        public int? NrSamples
        {
            get { return FORM_NrSamples; }
            set { if (FORM_NrSamples != value) { FORM_NrSamples = value; OnSPCFormPropertyChanged(); } }
        }

        public bool AutoPrint
        {
            get { return FORM_AutoPrint; }
            set { if (FORM_AutoPrint != value) { FORM_AutoPrint = value; OnSPCFormPropertyChanged(); } }
        }

        private bool _filteredForTester;
        /// <summary>
        /// Not saved on database. Should be used as temporary storage of information when contacting with the Tester.
        /// </summary>
        public bool FilteredForTester
        {
            get { return _filteredForTester; }
            set { if (_filteredForTester != value) { _filteredForTester = value; OnSPCFormPropertyChanged(); } }
        }

        public int? MethodNr
        {
            get { return FORM_MethodNr; }
            set { if (FORM_MethodNr != value) { FORM_MethodNr = value; OnSPCFormPropertyChanged(); } }
        }
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_FORM_Forms", "SAMP_Samples")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<WELRORA.SPCDatabase.SAMP_Samples> SAMP_Samples
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<WELRORA.SPCDatabase.SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_FORM_Forms", "SAMP_Samples");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<WELRORA.SPCDatabase.SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_FORM_Forms", "SAMP_Samples", value);
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="FOTS_FormsNotForTester")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class FOTS_FormsNotForTester : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FOTS_FormsNotForTester object.
        /// </summary>
        /// <param name="fOTS_TesterSettingNr">Initial value of the FOTS_TesterSettingNr property.</param>
        /// <param name="fOTS_FormNr">Initial value of the FOTS_FormNr property.</param>
        public static FOTS_FormsNotForTester CreateFOTS_FormsNotForTester(global::System.Int32 fOTS_TesterSettingNr, global::System.Int32 fOTS_FormNr)
        {
            FOTS_FormsNotForTester fOTS_FormsNotForTester = new FOTS_FormsNotForTester();
            fOTS_FormsNotForTester.FOTS_TesterSettingNr = fOTS_TesterSettingNr;
            fOTS_FormsNotForTester.FOTS_FormNr = fOTS_FormNr;
            return fOTS_FormsNotForTester;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FOTS_TesterSettingNr
        {
            get
            {
                return _FOTS_TesterSettingNr;
            }
            set
            {
                if (_FOTS_TesterSettingNr != value)
                {
                    OnFOTS_TesterSettingNrChanging(value);
                    ReportPropertyChanging("FOTS_TesterSettingNr");
                    _FOTS_TesterSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FOTS_TesterSettingNr");
                    OnFOTS_TesterSettingNrChanged();
                }
            }
        }
        private global::System.Int32 _FOTS_TesterSettingNr;
        partial void OnFOTS_TesterSettingNrChanging(global::System.Int32 value);
        partial void OnFOTS_TesterSettingNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 FOTS_FormNr
        {
            get
            {
                return _FOTS_FormNr;
            }
            set
            {
                if (_FOTS_FormNr != value)
                {
                    OnFOTS_FormNrChanging(value);
                    ReportPropertyChanging("FOTS_FormNr");
                    _FOTS_FormNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FOTS_FormNr");
                    OnFOTS_FormNrChanged();
                }
            }
        }
        private global::System.Int32 _FOTS_FormNr;
        partial void OnFOTS_FormNrChanging(global::System.Int32 value);
        partial void OnFOTS_FormNrChanged();
        #endregion
    
    }

    #endregion

    
}
