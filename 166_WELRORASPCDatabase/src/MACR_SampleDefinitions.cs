/*
 * Maps one MACR_SampleDefinitions row, keyed by automation number and definition number, to an
 * Entity Framework entity, and also exposes it as a WELRORA.SharedClasses.ISPCSampleDefinition.
 * Setters notify the change tracker around each write and use SetValidValue to enforce
 * nullability. The parent MACR_Automations is reached through the RelationshipManager rather than
 * a field. The interface region adds read-only, unprefixed getters that read straight through the
 * mapped properties. Code holding the interface therefore sees current values but cannot change
 * them through it.
 */
namespace WELRORA.SPCDatabase
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_SampleDefinitions")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class MACR_SampleDefinitions : EntityObject, WELRORA.SharedClasses.ISPCSampleDefinition
    {
        private int _MACR_AutomationNr;
        private int _MACR_DefinitionNr;
        private string _MACR_DefinitionDescription;
        /// <summary>
        /// FormNr and MethodNr are optional columns, hence Nullable&lt;int&gt;; the factory leaves
        /// both null.
        /// </summary>
        private Nullable<int> _MACR_FormNr;
        private Nullable<int> _MACR_MethodNr;

        /// <summary>
        /// Sets the key pair and the required description. Because it uses the setters, a null
        /// mACR_DefinitionDescription throws ConstraintException.
        /// </summary>
        public static MACR_SampleDefinitions CreateMACR_SampleDefinitions(int mACR_AutomationNr, int mACR_DefinitionNr, string mACR_DefinitionDescription)
        {
            return new MACR_SampleDefinitions() { MACR_AutomationNr = mACR_AutomationNr, MACR_DefinitionNr = mACR_DefinitionNr, MACR_DefinitionDescription = mACR_DefinitionDescription };
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int MACR_AutomationNr
        {
            get
            {
                return _MACR_AutomationNr;
            }
            set
            {
                // Assigning the same value skips the notifications. Changing the key of an entity
                // the context already tracks is refused by the change tracker.
                if (_MACR_AutomationNr != value)
                {
                    ReportPropertyChanging("MACR_AutomationNr");
                    _MACR_AutomationNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_AutomationNr");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int MACR_DefinitionNr
        {
            get
            {
                return _MACR_DefinitionNr;
            }
            set
            {
                // Together with MACR_AutomationNr this forms the key: automation 3 with definition
                // 2 and automation 5 with definition 2 are separate rows.
                if (_MACR_DefinitionNr != value)
                {
                    ReportPropertyChanging("MACR_DefinitionNr");
                    _MACR_DefinitionNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_DefinitionNr");
                }
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string MACR_DefinitionDescription
        {
            get
            {
                return _MACR_DefinitionDescription;
            }
            set
            {
                ReportPropertyChanging("MACR_DefinitionDescription");
                // isNullable false: null throws ConstraintException after ReportPropertyChanging
                // has already been raised.
                _MACR_DefinitionDescription = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("MACR_DefinitionDescription");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> MACR_FormNr
        {
            get
            {
                return _MACR_FormNr;
            }
            set
            {
                ReportPropertyChanging("MACR_FormNr");
                // Null is accepted here and stored as a NULL column value.
                _MACR_FormNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_FormNr");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> MACR_MethodNr
        {
            get
            {
                return _MACR_MethodNr;
            }
            set
            {
                ReportPropertyChanging("MACR_MethodNr");
                _MACR_MethodNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_MethodNr");
            }
        }

        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_SampleDefinitions_MACR_Automations", "MACR_Automations")]
        public MACR_Automations MACR_Automations
        {
            get
            {
                // Value is null when no parent is currently related. The association name must
                // match the model exactly in each accessor.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_SampleDefinitions_MACR_Automations", "MACR_Automations").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_SampleDefinitions_MACR_Automations", "MACR_Automations").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<MACR_Automations> MACR_AutomationsReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_SampleDefinitions_MACR_Automations", "MACR_Automations");
            }
            set
            {
                // A null assignment is ignored, so the existing reference stays in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_SampleDefinitions_MACR_Automations", "MACR_Automations", value);
                }
            }
        }

        #region ISPCSampleDefinition Members
        
        /// <summary>
        /// Pass-through getter with no cached copy, so it reflects later changes to
        /// MACR_AutomationNr.
        /// </summary>
        public int AutomationNr { get { return MACR_AutomationNr; } }
        public int DefinitionNr { get { return MACR_DefinitionNr; } }
        /// <summary>
        /// Nullability carries through: a row with no form gives null, not 0.
        /// </summary>
        public int? FormNr { get { return MACR_FormNr; } }
        public int? MethodNr { get { return MACR_MethodNr; } }

 	    #endregion
    }
}
