namespace WELRORA.SPCDatabase
{
    #region Entities

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_Fiducial")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class MACR_Fiducial : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MACR_Fiducial object.
        /// </summary>
        /// <param name="mACR_AutomationNr">Initial value of the MACR_AutomationNr property.</param>
        /// <param name="mACR_FiducialNr">Initial value of the MACR_FiducialNr property.</param>
        /// <param name="mACR_FiducialName">Initial value of the MACR_FiducialName property.</param>
        public static MACR_Fiducial CreateMACR_Fiducial(global::System.Int32 mACR_AutomationNr, global::System.Int32 mACR_FiducialNr, global::System.String mACR_FiducialName)
        {
            MACR_Fiducial mACR_Fiducial = new MACR_Fiducial();
            mACR_Fiducial.MACR_AutomationNr = mACR_AutomationNr;
            mACR_Fiducial.MACR_FiducialNr = mACR_FiducialNr;
            mACR_Fiducial.MACR_FiducialName = mACR_FiducialName;
            return mACR_Fiducial;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_AutomationNr
        {
            get
            {
                return _MACR_AutomationNr;
            }
            set
            {
                if (_MACR_AutomationNr != value)
                {
                    OnMACR_AutomationNrChanging(value);
                    ReportPropertyChanging("MACR_AutomationNr");
                    _MACR_AutomationNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_AutomationNr");
                    OnMACR_AutomationNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_AutomationNr;
        partial void OnMACR_AutomationNrChanging(global::System.Int32 value);
        partial void OnMACR_AutomationNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_FiducialNr
        {
            get
            {
                return _MACR_FiducialNr;
            }
            set
            {
                if (_MACR_FiducialNr != value)
                {
                    OnMACR_FiducialNrChanging(value);
                    ReportPropertyChanging("MACR_FiducialNr");
                    _MACR_FiducialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_FiducialNr");
                    OnMACR_FiducialNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_FiducialNr;
        partial void OnMACR_FiducialNrChanging(global::System.Int32 value);
        partial void OnMACR_FiducialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String MACR_FiducialName
        {
            get
            {
                return _MACR_FiducialName;
            }
            set
            {
                OnMACR_FiducialNameChanging(value);
                ReportPropertyChanging("MACR_FiducialName");
                _MACR_FiducialName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("MACR_FiducialName");
                OnMACR_FiducialNameChanged();
            }
        }
        private global::System.String _MACR_FiducialName;
        partial void OnMACR_FiducialNameChanging(global::System.String value);
        partial void OnMACR_FiducialNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] MACR_FiducialParameters
        {
            get
            {
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_MACR_FiducialParameters);
            }
            set
            {
                OnMACR_FiducialParametersChanging(value);
                ReportPropertyChanging("MACR_FiducialParameters");
                _MACR_FiducialParameters = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_FiducialParameters");
                OnMACR_FiducialParametersChanged();
            }
        }
        private global::System.Byte[] _MACR_FiducialParameters;
        partial void OnMACR_FiducialParametersChanging(global::System.Byte[] value);
        partial void OnMACR_FiducialParametersChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_Fiducial_MACR_Automations", "MACR_Automations")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public MACR_Automations MACR_Automations
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Fiducial_MACR_Automations", "MACR_Automations").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Fiducial_MACR_Automations", "MACR_Automations").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<MACR_Automations> MACR_AutomationsReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Fiducial_MACR_Automations", "MACR_Automations");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Fiducial_MACR_Automations", "MACR_Automations", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_FiducialEntries")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<MACR_FiducialEntries> MACR_FiducialEntries
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MACR_FiducialEntries>("SPCDatabaseModel.FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_FiducialEntries");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MACR_FiducialEntries>("SPCDatabaseModel.FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_FiducialEntries", value);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_FiducialEntries")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class MACR_FiducialEntries : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::WELRORA.SigmaInterfaces.IAutomationEntry
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MACR_FiducialEntries object.
        /// </summary>
        /// <param name="mACR_AutomationNr">Initial value of the MACR_AutomationNr property.</param>
        /// <param name="mACR_FiducialNr">Initial value of the MACR_FiducialNr property.</param>
        /// <param name="mACR_IndexNr">Initial value of the MACR_IndexNr property.</param>
        /// <param name="mACR_EntryNr">Initial value of the MACR_EntryNr property.</param>
        /// <param name="mACR_EntryParentNr">Initial value of the MACR_EntryParentNr property.</param>
        /// <param name="mACR_InstanceNr">Initial value of the MACR_InstanceNr property.</param>
        /// <param name="mACR_CommandType">Initial value of the MACR_CommandType property.</param>
        public static MACR_FiducialEntries CreateMACR_FiducialEntries(global::System.Int32 mACR_AutomationNr, global::System.Int32 mACR_FiducialNr, global::System.Int32 mACR_IndexNr, global::System.Int32 mACR_EntryNr, global::System.Int32 mACR_EntryParentNr, global::System.Int32 mACR_InstanceNr, global::System.Byte mACR_CommandType)
        {
            MACR_FiducialEntries mACR_FiducialEntries = new MACR_FiducialEntries();
            mACR_FiducialEntries.MACR_AutomationNr = mACR_AutomationNr;
            mACR_FiducialEntries.MACR_FiducialNr = mACR_FiducialNr;
            mACR_FiducialEntries.MACR_IndexNr = mACR_IndexNr;
            mACR_FiducialEntries.MACR_EntryNr = mACR_EntryNr;
            mACR_FiducialEntries.MACR_EntryParentNr = mACR_EntryParentNr;
            mACR_FiducialEntries.MACR_InstanceNr = mACR_InstanceNr;
            mACR_FiducialEntries.MACR_CommandType = mACR_CommandType;
            return mACR_FiducialEntries;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_AutomationNr
        {
            get
            {
                return _MACR_AutomationNr;
            }
            set
            {
                if (_MACR_AutomationNr != value)
                {
                    OnMACR_AutomationNrChanging(value);
                    ReportPropertyChanging("MACR_AutomationNr");
                    _MACR_AutomationNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_AutomationNr");
                    OnMACR_AutomationNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_AutomationNr;
        partial void OnMACR_AutomationNrChanging(global::System.Int32 value);
        partial void OnMACR_AutomationNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_FiducialNr
        {
            get
            {
                return _MACR_FiducialNr;
            }
            set
            {
                if (_MACR_FiducialNr != value)
                {
                    OnMACR_FiducialNrChanging(value);
                    ReportPropertyChanging("MACR_FiducialNr");
                    _MACR_FiducialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_FiducialNr");
                    OnMACR_FiducialNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_FiducialNr;
        partial void OnMACR_FiducialNrChanging(global::System.Int32 value);
        partial void OnMACR_FiducialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_IndexNr
        {
            get
            {
                return _MACR_IndexNr;
            }
            set
            {
                if (_MACR_IndexNr != value)
                {
                    OnMACR_IndexNrChanging(value);
                    ReportPropertyChanging("MACR_IndexNr");
                    _MACR_IndexNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_IndexNr");
                    OnMACR_IndexNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_IndexNr;
        partial void OnMACR_IndexNrChanging(global::System.Int32 value);
        partial void OnMACR_IndexNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_EntryNr
        {
            get
            {
                return _MACR_EntryNr;
            }
            set
            {
                OnMACR_EntryNrChanging(value);
                ReportPropertyChanging("MACR_EntryNr");
                _MACR_EntryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_EntryNr");
                OnMACR_EntryNrChanged();
            }
        }
        private global::System.Int32 _MACR_EntryNr;
        partial void OnMACR_EntryNrChanging(global::System.Int32 value);
        partial void OnMACR_EntryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_EntryParentNr
        {
            get
            {
                return _MACR_EntryParentNr;
            }
            set
            {
                OnMACR_EntryParentNrChanging(value);
                ReportPropertyChanging("MACR_EntryParentNr");
                _MACR_EntryParentNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_EntryParentNr");
                OnMACR_EntryParentNrChanged();
            }
        }
        private global::System.Int32 _MACR_EntryParentNr;
        partial void OnMACR_EntryParentNrChanging(global::System.Int32 value);
        partial void OnMACR_EntryParentNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_InstanceNr
        {
            get
            {
                return _MACR_InstanceNr;
            }
            set
            {
                OnMACR_InstanceNrChanging(value);
                ReportPropertyChanging("MACR_InstanceNr");
                _MACR_InstanceNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_InstanceNr");
                OnMACR_InstanceNrChanged();
            }
        }
        private global::System.Int32 _MACR_InstanceNr;
        partial void OnMACR_InstanceNrChanging(global::System.Int32 value);
        partial void OnMACR_InstanceNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_ToPatternNr
        {
            get
            {
                return _MACR_ToPatternNr;
            }
            set
            {
                OnMACR_ToPatternNrChanging(value);
                ReportPropertyChanging("MACR_ToPatternNr");
                _MACR_ToPatternNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToPatternNr");
                OnMACR_ToPatternNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_ToPatternNr;
        partial void OnMACR_ToPatternNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_ToPatternNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_ToFiducialNr
        {
            get
            {
                return _MACR_ToFiducialNr;
            }
            set
            {
                OnMACR_ToFiducialNrChanging(value);
                ReportPropertyChanging("MACR_ToFiducialNr");
                _MACR_ToFiducialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToFiducialNr");
                OnMACR_ToFiducialNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_ToFiducialNr;
        partial void OnMACR_ToFiducialNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_ToFiducialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_ToInstanceNr
        {
            get
            {
                return _MACR_ToInstanceNr;
            }
            set
            {
                OnMACR_ToInstanceNrChanging(value);
                ReportPropertyChanging("MACR_ToInstanceNr");
                _MACR_ToInstanceNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToInstanceNr");
                OnMACR_ToInstanceNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_ToInstanceNr;
        partial void OnMACR_ToInstanceNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_ToInstanceNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_DefinitionNr
        {
            get
            {
                return _MACR_DefinitionNr;
            }
            set
            {
                OnMACR_DefinitionNrChanging(value);
                ReportPropertyChanging("MACR_DefinitionNr");
                _MACR_DefinitionNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_DefinitionNr");
                OnMACR_DefinitionNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_DefinitionNr;
        partial void OnMACR_DefinitionNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_DefinitionNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte MACR_CommandType
        {
            get
            {
                return _MACR_CommandType;
            }
            set
            {
                OnMACR_CommandTypeChanging(value);
                ReportPropertyChanging("MACR_CommandType");
                _MACR_CommandType = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_CommandType");
                OnMACR_CommandTypeChanged();
            }
        }
        private global::System.Byte _MACR_CommandType;
        partial void OnMACR_CommandTypeChanging(global::System.Byte value);
        partial void OnMACR_CommandTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] MACR_CommandParameters
        {
            get
            {
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_MACR_CommandParameters);
            }
            set
            {
                OnMACR_CommandParametersChanging(value);
                ReportPropertyChanging("MACR_CommandParameters");
                _MACR_CommandParameters = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_CommandParameters");
                OnMACR_CommandParametersChanged();
            }
        }
        private global::System.Byte[] _MACR_CommandParameters;
        partial void OnMACR_CommandParametersChanging(global::System.Byte[] value);
        partial void OnMACR_CommandParametersChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_Fiducial")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public MACR_Fiducial MACR_Fiducial
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Fiducial>("SPCDatabaseModel.FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_Fiducial").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Fiducial>("SPCDatabaseModel.FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_Fiducial").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<MACR_Fiducial> MACR_FiducialReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Fiducial>("SPCDatabaseModel.FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_Fiducial");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MACR_Fiducial>("SPCDatabaseModel.FK_MACR_FiducialEntries_MACR_Fiducial", "MACR_Fiducial", value);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Serializable()]
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_PatternEntries")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    public partial class MACR_PatternEntries : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::WELRORA.SigmaInterfaces.IAutomationEntry
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MACR_PatternEntries object.
        /// </summary>
        /// <param name="mACR_AutomationNr">Initial value of the MACR_AutomationNr property.</param>
        /// <param name="mACR_PatternNr">Initial value of the MACR_PatternNr property.</param>
        /// <param name="mACR_IndexNr">Initial value of the MACR_IndexNr property.</param>
        /// <param name="mACR_EntryNr">Initial value of the MACR_EntryNr property.</param>
        /// <param name="mACR_EntryParentNr">Initial value of the MACR_EntryParentNr property.</param>
        /// <param name="mACR_CommandType">Initial value of the MACR_CommandType property.</param>
        public static MACR_PatternEntries CreateMACR_PatternEntries(global::System.Int32 mACR_AutomationNr, global::System.Int32 mACR_PatternNr, global::System.Int32 mACR_IndexNr, global::System.Int32 mACR_EntryNr, global::System.Int32 mACR_EntryParentNr, global::System.Byte mACR_CommandType)
        {
            MACR_PatternEntries mACR_PatternEntries = new MACR_PatternEntries();
            mACR_PatternEntries.MACR_AutomationNr = mACR_AutomationNr;
            mACR_PatternEntries.MACR_PatternNr = mACR_PatternNr;
            mACR_PatternEntries.MACR_IndexNr = mACR_IndexNr;
            mACR_PatternEntries.MACR_EntryNr = mACR_EntryNr;
            mACR_PatternEntries.MACR_EntryParentNr = mACR_EntryParentNr;
            mACR_PatternEntries.MACR_CommandType = mACR_CommandType;
            return mACR_PatternEntries;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_AutomationNr
        {
            get
            {
                return _MACR_AutomationNr;
            }
            set
            {
                if (_MACR_AutomationNr != value)
                {
                    OnMACR_AutomationNrChanging(value);
                    ReportPropertyChanging("MACR_AutomationNr");
                    _MACR_AutomationNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_AutomationNr");
                    OnMACR_AutomationNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_AutomationNr;
        partial void OnMACR_AutomationNrChanging(global::System.Int32 value);
        partial void OnMACR_AutomationNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_PatternNr
        {
            get
            {
                return _MACR_PatternNr;
            }
            set
            {
                if (_MACR_PatternNr != value)
                {
                    OnMACR_PatternNrChanging(value);
                    ReportPropertyChanging("MACR_PatternNr");
                    _MACR_PatternNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_PatternNr");
                    OnMACR_PatternNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_PatternNr;
        partial void OnMACR_PatternNrChanging(global::System.Int32 value);
        partial void OnMACR_PatternNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_IndexNr
        {
            get
            {
                return _MACR_IndexNr;
            }
            set
            {
                if (_MACR_IndexNr != value)
                {
                    OnMACR_IndexNrChanging(value);
                    ReportPropertyChanging("MACR_IndexNr");
                    _MACR_IndexNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_IndexNr");
                    OnMACR_IndexNrChanged();
                }
            }
        }
        private global::System.Int32 _MACR_IndexNr;
        partial void OnMACR_IndexNrChanging(global::System.Int32 value);
        partial void OnMACR_IndexNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_EntryNr
        {
            get
            {
                return _MACR_EntryNr;
            }
            set
            {
                OnMACR_EntryNrChanging(value);
                ReportPropertyChanging("MACR_EntryNr");
                _MACR_EntryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_EntryNr");
                OnMACR_EntryNrChanged();
            }
        }
        private global::System.Int32 _MACR_EntryNr;
        partial void OnMACR_EntryNrChanging(global::System.Int32 value);
        partial void OnMACR_EntryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 MACR_EntryParentNr
        {
            get
            {
                return _MACR_EntryParentNr;
            }
            set
            {
                OnMACR_EntryParentNrChanging(value);
                ReportPropertyChanging("MACR_EntryParentNr");
                _MACR_EntryParentNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_EntryParentNr");
                OnMACR_EntryParentNrChanged();
            }
        }
        private global::System.Int32 _MACR_EntryParentNr;
        partial void OnMACR_EntryParentNrChanging(global::System.Int32 value);
        partial void OnMACR_EntryParentNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_ToPatternNr
        {
            get
            {
                return _MACR_ToPatternNr;
            }
            set
            {
                OnMACR_ToPatternNrChanging(value);
                ReportPropertyChanging("MACR_ToPatternNr");
                _MACR_ToPatternNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToPatternNr");
                OnMACR_ToPatternNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_ToPatternNr;
        partial void OnMACR_ToPatternNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_ToPatternNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_ToFiducialNr
        {
            get
            {
                return _MACR_ToFiducialNr;
            }
            set
            {
                OnMACR_ToFiducialNrChanging(value);
                ReportPropertyChanging("MACR_ToFiducialNr");
                _MACR_ToFiducialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToFiducialNr");
                OnMACR_ToFiducialNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_ToFiducialNr;
        partial void OnMACR_ToFiducialNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_ToFiducialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_ToInstanceNr
        {
            get
            {
                return _MACR_ToInstanceNr;
            }
            set
            {
                OnMACR_ToInstanceNrChanging(value);
                ReportPropertyChanging("MACR_ToInstanceNr");
                _MACR_ToInstanceNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToInstanceNr");
                OnMACR_ToInstanceNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_ToInstanceNr;
        partial void OnMACR_ToInstanceNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_ToInstanceNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte MACR_CommandType
        {
            get
            {
                return _MACR_CommandType;
            }
            set
            {
                OnMACR_CommandTypeChanging(value);
                ReportPropertyChanging("MACR_CommandType");
                _MACR_CommandType = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_CommandType");
                OnMACR_CommandTypeChanged();
            }
        }
        private global::System.Byte _MACR_CommandType;
        partial void OnMACR_CommandTypeChanging(global::System.Byte value);
        partial void OnMACR_CommandTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] MACR_CommandParameters
        {
            get
            {
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_MACR_CommandParameters);
            }
            set
            {
                OnMACR_CommandParametersChanging(value);
                ReportPropertyChanging("MACR_CommandParameters");
                _MACR_CommandParameters = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_CommandParameters");
                OnMACR_CommandParametersChanged();
            }
        }
        private global::System.Byte[] _MACR_CommandParameters;
        partial void OnMACR_CommandParametersChanging(global::System.Byte[] value);
        partial void OnMACR_CommandParametersChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> MACR_DefinitionNr
        {
            get
            {
                return _MACR_DefinitionNr;
            }
            set
            {
                OnMACR_DefinitionNrChanging(value);
                ReportPropertyChanging("MACR_DefinitionNr");
                _MACR_DefinitionNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_DefinitionNr");
                OnMACR_DefinitionNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _MACR_DefinitionNr;
        partial void OnMACR_DefinitionNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnMACR_DefinitionNrChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_PatternEntries_MACR_Patterns", "MACR_Patterns")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public MACR_Patterns MACR_Patterns
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Patterns>("SPCDatabaseModel.FK_MACR_PatternEntries_MACR_Patterns", "MACR_Patterns").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Patterns>("SPCDatabaseModel.FK_MACR_PatternEntries_MACR_Patterns", "MACR_Patterns").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<MACR_Patterns> MACR_PatternsReference
        {
            get
            {
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Patterns>("SPCDatabaseModel.FK_MACR_PatternEntries_MACR_Patterns", "MACR_Patterns");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MACR_Patterns>("SPCDatabaseModel.FK_MACR_PatternEntries_MACR_Patterns", "MACR_Patterns", value);
                }
            }
        }

        #endregion
    }
    #endregion
}
