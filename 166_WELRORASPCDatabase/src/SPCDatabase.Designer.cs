namespace WELRORA.SPCDatabase {
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_AutomationEntries")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class MACR_AutomationEntries : EntityObject, global::WELRORA.SigmaInterfaces.IAutomationEntry {

        /// <summary>
        /// Create a new MACR_AutomationEntries object.
        /// </summary>
        /// <param name="mACR_AutomationNr">Initial value of the MACR_AutomationNr property.</param>
        /// <param name="mACR_IndexNr">Initial value of the MACR_IndexNr property.</param>
        /// <param name="mACR_EntryNr">Initial value of the MACR_EntryNr property.</param>
        /// <param name="mACR_EntryParentNr">Initial value of the MACR_EntryParentNr property.</param>
        /// <param name="mACR_CommandType">Initial value of the MACR_CommandType property.</param>
        public static MACR_AutomationEntries CreateMACR_AutomationEntries(global::System.Int32 mACR_AutomationNr, global::System.Int32 mACR_IndexNr, global::System.Int32 mACR_EntryNr, global::System.Int32 mACR_EntryParentNr, global::System.Byte mACR_CommandType) {
            MACR_AutomationEntries mACR_AutomationEntries = new MACR_AutomationEntries();
            mACR_AutomationEntries.MACR_AutomationNr = mACR_AutomationNr;
            mACR_AutomationEntries.MACR_IndexNr = mACR_IndexNr;
            mACR_AutomationEntries.MACR_EntryNr = mACR_EntryNr;
            mACR_AutomationEntries.MACR_EntryParentNr = mACR_EntryParentNr;
            mACR_AutomationEntries.MACR_CommandType = mACR_CommandType;
            return mACR_AutomationEntries;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MACR_AutomationNr {
            get {
                return _MACR_AutomationNr;
            }
            set {
                if (_MACR_AutomationNr != value) {
                    OnMACR_AutomationNrChanging(value);
                    ReportPropertyChanging("MACR_AutomationNr");
                    _MACR_AutomationNr = StructuralObject.SetValidValue(value);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MACR_IndexNr {
            get {
                return _MACR_IndexNr;
            }
            set {
                if (_MACR_IndexNr != value) {
                    OnMACR_IndexNrChanging(value);
                    ReportPropertyChanging("MACR_IndexNr");
                    _MACR_IndexNr = StructuralObject.SetValidValue(value);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MACR_EntryNr {
            get {
                return _MACR_EntryNr;
            }
            set {
                OnMACR_EntryNrChanging(value);
                ReportPropertyChanging("MACR_EntryNr");
                _MACR_EntryNr = StructuralObject.SetValidValue(value);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MACR_EntryParentNr {
            get {
                return _MACR_EntryParentNr;
            }
            set {
                OnMACR_EntryParentNrChanging(value);
                ReportPropertyChanging("MACR_EntryParentNr");
                _MACR_EntryParentNr = StructuralObject.SetValidValue(value);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MACR_ToPatternNr {
            get {
                return _MACR_ToPatternNr;
            }
            set {
                OnMACR_ToPatternNrChanging(value);
                ReportPropertyChanging("MACR_ToPatternNr");
                _MACR_ToPatternNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToPatternNr");
                OnMACR_ToPatternNrChanged();
            }
        }
        private Nullable<global::System.Int32> _MACR_ToPatternNr;
        partial void OnMACR_ToPatternNrChanging(Nullable<global::System.Int32> value);
        partial void OnMACR_ToPatternNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MACR_ToFiducialNr {
            get {
                return _MACR_ToFiducialNr;
            }
            set {
                OnMACR_ToFiducialNrChanging(value);
                ReportPropertyChanging("MACR_ToFiducialNr");
                _MACR_ToFiducialNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToFiducialNr");
                OnMACR_ToFiducialNrChanged();
            }
        }
        private Nullable<global::System.Int32> _MACR_ToFiducialNr;
        partial void OnMACR_ToFiducialNrChanging(Nullable<global::System.Int32> value);
        partial void OnMACR_ToFiducialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MACR_ToInstanceNr {
            get {
                return _MACR_ToInstanceNr;
            }
            set {
                OnMACR_ToInstanceNrChanging(value);
                ReportPropertyChanging("MACR_ToInstanceNr");
                _MACR_ToInstanceNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_ToInstanceNr");
                OnMACR_ToInstanceNrChanged();
            }
        }
        private Nullable<global::System.Int32> _MACR_ToInstanceNr;
        partial void OnMACR_ToInstanceNrChanging(Nullable<global::System.Int32> value);
        partial void OnMACR_ToInstanceNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte MACR_CommandType {
            get {
                return _MACR_CommandType;
            }
            set {
                OnMACR_CommandTypeChanging(value);
                ReportPropertyChanging("MACR_CommandType");
                _MACR_CommandType = StructuralObject.SetValidValue(value);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] MACR_CommandParameters {
            get {
                return StructuralObject.GetValidValue(_MACR_CommandParameters);
            }
            set {
                OnMACR_CommandParametersChanging(value);
                ReportPropertyChanging("MACR_CommandParameters");
                _MACR_CommandParameters = StructuralObject.SetValidValue(value, true);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> MACR_DefinitionNr {
            get {
                return _MACR_DefinitionNr;
            }
            set {
                OnMACR_DefinitionNrChanging(value);
                ReportPropertyChanging("MACR_DefinitionNr");
                _MACR_DefinitionNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_DefinitionNr");
                OnMACR_DefinitionNrChanged();
            }
        }
        private Nullable<global::System.Int32> _MACR_DefinitionNr;
        partial void OnMACR_DefinitionNrChanging(Nullable<global::System.Int32> value);
        partial void OnMACR_DefinitionNrChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_AutomationEntries_MACR_Automations", "MACR_Automations")]
        public MACR_Automations MACR_Automations {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_AutomationEntries_MACR_Automations", "MACR_Automations").Value;
            }
            set {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_AutomationEntries_MACR_Automations", "MACR_Automations").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<MACR_Automations> MACR_AutomationsReference {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_AutomationEntries_MACR_Automations", "MACR_Automations");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_AutomationEntries_MACR_Automations", "MACR_Automations", value);
                }
            }
        }

        #endregion

    }
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_Automations")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class MACR_Automations : EntityObject {

        /// <summary>
        /// Create a new MACR_Automations object.
        /// </summary>
        /// <param name="mACR_AutomationNr">Initial value of the MACR_AutomationNr property.</param>
        /// <param name="mACR_AutomationName">Initial value of the MACR_AutomationName property.</param>
        /// <param name="mACR_Continuous">Initial value of the MACR_Continuous property.</param>
        /// <param name="mACR_SaveZHeight">Initial value of the MACR_SaveZHeight property.</param>
        public static MACR_Automations CreateMACR_Automations(global::System.Int32 mACR_AutomationNr, global::System.String mACR_AutomationName, global::System.Boolean mACR_Continuous, global::System.Double mACR_SaveZHeight) {
            MACR_Automations mACR_Automations = new MACR_Automations();
            mACR_Automations.MACR_AutomationNr = mACR_AutomationNr;
            mACR_Automations.MACR_AutomationName = mACR_AutomationName;
            mACR_Automations.MACR_Continuous = mACR_Continuous;
            mACR_Automations.MACR_SaveZHeight = mACR_SaveZHeight;
            return mACR_Automations;
        }
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MACR_AutomationNr {
            get {
                return _MACR_AutomationNr;
            }
            set {
                if (_MACR_AutomationNr != value) {
                    OnMACR_AutomationNrChanging(value);
                    ReportPropertyChanging("MACR_AutomationNr");
                    _MACR_AutomationNr = StructuralObject.SetValidValue(value);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String MACR_AutomationName {
            get {
                return _MACR_AutomationName;
            }
            set {
                OnMACR_AutomationNameChanging(value);
                ReportPropertyChanging("MACR_AutomationName");
                _MACR_AutomationName = StructuralObject.SetValidValue(value, false);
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
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String MACR_Automationremark {
            get {
                return _MACR_Automationremark;
            }
            set {
                OnMACR_AutomationremarkChanging(value);
                ReportPropertyChanging("MACR_Automationremark");
                _MACR_Automationremark = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_Automationremark");
                OnMACR_AutomationremarkChanged();
            }
        }
        private global::System.String _MACR_Automationremark;
        partial void OnMACR_AutomationremarkChanging(global::System.String value);
        partial void OnMACR_AutomationremarkChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String MACR_ApplicationName {
            get {
                return _MACR_ApplicationName;
            }
            set {
                OnMACR_ApplicationNameChanging(value);
                ReportPropertyChanging("MACR_ApplicationName");
                _MACR_ApplicationName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_ApplicationName");
                OnMACR_ApplicationNameChanged();
            }
        }
        private global::System.String _MACR_ApplicationName;
        partial void OnMACR_ApplicationNameChanging(global::System.String value);
        partial void OnMACR_ApplicationNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean MACR_Continuous {
            get {
                return _MACR_Continuous;
            }
            set {
                OnMACR_ContinuousChanging(value);
                ReportPropertyChanging("MACR_Continuous");
                _MACR_Continuous = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_Continuous");
                OnMACR_ContinuousChanged();
            }
        }
        private global::System.Boolean _MACR_Continuous;
        partial void OnMACR_ContinuousChanging(global::System.Boolean value);
        partial void OnMACR_ContinuousChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String MACR_BarCode {
            get {
                return _MACR_BarCode;
            }
            set {
                OnMACR_BarCodeChanging(value);
                ReportPropertyChanging("MACR_BarCode");
                _MACR_BarCode = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_BarCode");
                OnMACR_BarCodeChanged();
            }
        }
        private global::System.String _MACR_BarCode;
        partial void OnMACR_BarCodeChanging(global::System.String value);
        partial void OnMACR_BarCodeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] MACR_MaxSpeed {
            get {
                return StructuralObject.GetValidValue(_MACR_MaxSpeed);
            }
            set {
                OnMACR_MaxSpeedChanging(value);
                ReportPropertyChanging("MACR_MaxSpeed");
                _MACR_MaxSpeed = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_MaxSpeed");
                OnMACR_MaxSpeedChanged();
            }
        }
        private global::System.Byte[] _MACR_MaxSpeed;
        partial void OnMACR_MaxSpeedChanging(global::System.Byte[] value);
        partial void OnMACR_MaxSpeedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] MACR_LowSpeed {
            get {
                return StructuralObject.GetValidValue(_MACR_LowSpeed);
            }
            set {
                OnMACR_LowSpeedChanging(value);
                ReportPropertyChanging("MACR_LowSpeed");
                _MACR_LowSpeed = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_LowSpeed");
                OnMACR_LowSpeedChanged();
            }
        }
        private global::System.Byte[] _MACR_LowSpeed;
        partial void OnMACR_LowSpeedChanging(global::System.Byte[] value);
        partial void OnMACR_LowSpeedChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Double MACR_SaveZHeight {
            get {
                return _MACR_SaveZHeight;
            }
            set {
                OnMACR_SaveZHeightChanging(value);
                ReportPropertyChanging("MACR_SaveZHeight");
                _MACR_SaveZHeight = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_SaveZHeight");
                OnMACR_SaveZHeightChanged();
            }
        }
        private global::System.Double _MACR_SaveZHeight;
        partial void OnMACR_SaveZHeightChanging(global::System.Double value);
        partial void OnMACR_SaveZHeightChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] MACR_RunAutomationParameters {
            get {
                return StructuralObject.GetValidValue(_MACR_RunAutomationParameters);
            }
            set {
                OnMACR_RunAutomationParametersChanging(value);
                ReportPropertyChanging("MACR_RunAutomationParameters");
                _MACR_RunAutomationParameters = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_RunAutomationParameters");
                OnMACR_RunAutomationParametersChanged();
            }
        }
        private global::System.Byte[] _MACR_RunAutomationParameters;
        partial void OnMACR_RunAutomationParametersChanging(global::System.Byte[] value);
        partial void OnMACR_RunAutomationParametersChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] MACR_Automation {
            get {
                return StructuralObject.GetValidValue(_MACR_Automation);
            }
            set {
                OnMACR_AutomationChanging(value);
                ReportPropertyChanging("MACR_Automation");
                _MACR_Automation = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_Automation");
                OnMACR_AutomationChanged();
            }
        }
        private global::System.Byte[] _MACR_Automation;
        partial void OnMACR_AutomationChanging(global::System.Byte[] value);
        partial void OnMACR_AutomationChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_AutomationEntries_MACR_Automations", "MACR_AutomationEntries")]
        public EntityCollection<MACR_AutomationEntries> MACR_AutomationEntries {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MACR_AutomationEntries>("SPCDatabaseModel.FK_MACR_AutomationEntries_MACR_Automations", "MACR_AutomationEntries");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MACR_AutomationEntries>("SPCDatabaseModel.FK_MACR_AutomationEntries_MACR_Automations", "MACR_AutomationEntries", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_Fiducial_MACR_Automations", "MACR_Fiducial")]
        public EntityCollection<MACR_Fiducial> MACR_Fiducial {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MACR_Fiducial>("SPCDatabaseModel.FK_MACR_Fiducial_MACR_Automations", "MACR_Fiducial");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MACR_Fiducial>("SPCDatabaseModel.FK_MACR_Fiducial_MACR_Automations", "MACR_Fiducial", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_Patterns_MACR_Automations", "MACR_Patterns")]
        public EntityCollection<MACR_Patterns> MACR_Patterns {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MACR_Patterns>("SPCDatabaseModel.FK_MACR_Patterns_MACR_Automations", "MACR_Patterns");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MACR_Patterns>("SPCDatabaseModel.FK_MACR_Patterns_MACR_Automations", "MACR_Patterns", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_SampleDefinitions_MACR_Automations", "MACR_SampleDefinitions")]
        public EntityCollection<MACR_SampleDefinitions> MACR_SampleDefinitions {
            get {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MACR_SampleDefinitions>("SPCDatabaseModel.FK_MACR_SampleDefinitions_MACR_Automations", "MACR_SampleDefinitions");
            }
            set {
                if ((value != null)) {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MACR_SampleDefinitions>("SPCDatabaseModel.FK_MACR_SampleDefinitions_MACR_Automations", "MACR_SampleDefinitions", value);
                }
            }
        }

        #endregion

    }
}
