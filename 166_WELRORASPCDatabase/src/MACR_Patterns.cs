/*
 * Maps one row of the MACR_Patterns entity set of the SPCDatabaseModel onto an Entity Framework
 * ObjectContext entity. The row is identified by the pair of automation number and pattern number.
 * Each scalar setter wraps its write in ReportPropertyChanging and ReportPropertyChanged so the
 * context's change tracker sees it, and passes the value through StructuralObject.SetValidValue to
 * enforce the model's nullability. Related entities are not held in fields. Both navigation
 * properties go through the entity's RelationshipManager: one leads to a single parent
 * MACR_Automations and one to a collection of MACR_PatternEntries.
 */
namespace WELRORA.SPCDatabase
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    /// <summary>
    /// IsReference=true makes data-contract serialization keep object identity, so an entity
    /// reached twice through navigation properties is written once and cycles do not recurse.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MACR_Patterns")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class MACR_Patterns : EntityObject
    {
        /// <summary>
        /// Only scalar columns have backing fields; relationships live in the RelationshipManager
        /// that EntityObject provides.
        /// </summary>
        private int _MACR_AutomationNr;
        private int _MACR_PatternNr;
        private string _MACR_PatternName;
        private string _MACR_PatternDescription;
        private byte _MACR_PatternType;

        /// <summary>
        /// Sets only the non-nullable columns and leaves MACR_PatternDescription null. Because it
        /// goes through the property setters, a null mACR_PatternName throws ConstraintException.
        /// The new object is not attached to any context until the caller adds it.
        /// </summary>
        public static MACR_Patterns CreateMACR_Patterns(int mACR_AutomationNr, int mACR_PatternNr, string mACR_PatternName, byte mACR_PatternType)
        {
            return new MACR_Patterns() { MACR_AutomationNr = mACR_AutomationNr, MACR_PatternNr = mACR_PatternNr, MACR_PatternName = mACR_PatternName, MACR_PatternType = mACR_PatternType };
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
                // The equality guard means assigning the current key value raises no
                // notifications. A real change to the key of an entity the context already tracks
                // is refused by the change tracker, so keys are set before the entity is added or
                // attached.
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
        public int MACR_PatternNr
        {
            get
            {
                return _MACR_PatternNr;
            }
            set
            {
                // Second half of the key, so only the pair is unique: automation 3 with pattern 1
                // and automation 4 with pattern 1 are two different rows.
                if (_MACR_PatternNr != value)
                {
                    ReportPropertyChanging("MACR_PatternNr");
                    _MACR_PatternNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MACR_PatternNr");
                }
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string MACR_PatternName
        {
            get
            {
                return _MACR_PatternName;
            }
            set
            {
                // Non-key setters have no equality check, so even assigning the current value
                // raises both notifications.
                ReportPropertyChanging("MACR_PatternName");
                // isNullable false: a null throws ConstraintException here, after
                // ReportPropertyChanging has already been raised.
                _MACR_PatternName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("MACR_PatternName");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string MACR_PatternDescription
        {
            get
            {
                return _MACR_PatternDescription;
            }
            set
            {
                ReportPropertyChanging("MACR_PatternDescription");
                // isNullable true, so null is accepted and stored as a NULL column value.
                _MACR_PatternDescription = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MACR_PatternDescription");
            }
        }
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public byte MACR_PatternType
        {
            get
            {
                return _MACR_PatternType;
            }
            set
            {
                // The byte type alone limits the value to 0 through 255.
                ReportPropertyChanging("MACR_PatternType");
                _MACR_PatternType = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MACR_PatternType");
            }
        }

        /// <summary>
        /// XmlIgnore and SoapIgnore leave the parent out of XML and SOAP serialization, while
        /// DataMember still includes it in data-contract output.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_Patterns_MACR_Automations", "MACR_Automations")]
        public MACR_Automations MACR_Automations
        {
            get
            {
                // Value is null when no parent is currently related. The association name string
                // must match the model exactly and is repeated in every accessor below.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Patterns_MACR_Automations", "MACR_Automations").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Patterns_MACR_Automations", "MACR_Automations").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<MACR_Automations> MACR_AutomationsReference
        {
            get
            {
                // Exposes the EntityReference itself, so callers can work with the relationship as
                // an object rather than only through its Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Patterns_MACR_Automations", "MACR_Automations");
            }
            set
            {
                // A null assignment is ignored and leaves the existing reference in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MACR_Automations>("SPCDatabaseModel.FK_MACR_Patterns_MACR_Automations", "MACR_Automations", value);
                }
            }
        }
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MACR_PatternEntries_MACR_Patterns", "MACR_PatternEntries")]
        public EntityCollection<MACR_PatternEntries> MACR_PatternEntries
        {
            get
            {
                // Returns the live collection: adding or removing items changes the relationship
                // tracked by the context.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MACR_PatternEntries>("SPCDatabaseModel.FK_MACR_PatternEntries_MACR_Patterns", "MACR_PatternEntries");
            }
            set
            {
                // As with the reference, a null collection is ignored rather than clearing the
                // relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MACR_PatternEntries>("SPCDatabaseModel.FK_MACR_PatternEntries_MACR_Patterns", "MACR_PatternEntries", value);
                }
            }
        }
    }
}
