/*
 * Maps one row of SPCDatabaseModel's RCGR_ResultcodeGroups entity, keyed by RCGR_ResultcodeGroupNr
 * with a required description, and links it to the RCOD_Resultcodes rows that refer to it. It also
 * implements ISPCResultcodeGroup through GroupNr and GroupName, whose setters write the column
 * properties and then raise PropertyChanged again under their own name. The column setters follow
 * the generated order: Changing hook, tracker report, store, tracker report, Changed hook.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="RCGR_ResultcodeGroups")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class RCGR_ResultcodeGroups : EntityObject, ISPCResultcodeGroup
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new RCGR_ResultcodeGroups object.
        /// </summary>
        public static RCGR_ResultcodeGroups CreateRCGR_ResultcodeGroups(global::System.Int32 rCGR_ResultcodeGroupNr, global::System.String rCGR_ResultcodeGroupDescription)
        {
            // The factory fills the key and the required description. No RCOD_Resultcodes are
            // related until some are added to the collection.
            RCGR_ResultcodeGroups rCGR_ResultcodeGroups = new RCGR_ResultcodeGroups();
            rCGR_ResultcodeGroups.RCGR_ResultcodeGroupNr = rCGR_ResultcodeGroupNr;
            rCGR_ResultcodeGroups.RCGR_ResultcodeGroupDescription = rCGR_ResultcodeGroupDescription;
            return rCGR_ResultcodeGroups;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 RCGR_ResultcodeGroupNr
        {
            get
            {
                return _RCGR_ResultcodeGroupNr;
            }
            set
            {
                // This guard skips unchanged values. A different group number on an attached
                // entity is rejected by the change tracker, because the number is the key.
                if (_RCGR_ResultcodeGroupNr != value)
                {
                    OnRCGR_ResultcodeGroupNrChanging(value);
                    ReportPropertyChanging("RCGR_ResultcodeGroupNr");
                    _RCGR_ResultcodeGroupNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("RCGR_ResultcodeGroupNr");
                    OnRCGR_ResultcodeGroupNrChanged();
                }
            }
        }
        private global::System.Int32 _RCGR_ResultcodeGroupNr;
        partial void OnRCGR_ResultcodeGroupNrChanging(global::System.Int32 value);
        partial void OnRCGR_ResultcodeGroupNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String RCGR_ResultcodeGroupDescription
        {
            get
            {
                return _RCGR_ResultcodeGroupDescription;
            }
            set
            {
                // The description setter has no equality guard; GroupName supplies one before
                // calling it.
                OnRCGR_ResultcodeGroupDescriptionChanging(value);
                ReportPropertyChanging("RCGR_ResultcodeGroupDescription");
                // The false argument marks the description as required, so null throws here after
                // the change has already been reported as starting.
                _RCGR_ResultcodeGroupDescription = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("RCGR_ResultcodeGroupDescription");
                OnRCGR_ResultcodeGroupDescriptionChanged();
            }
        }
        private global::System.String _RCGR_ResultcodeGroupDescription;
        partial void OnRCGR_ResultcodeGroupDescriptionChanging(global::System.String value);
        partial void OnRCGR_ResultcodeGroupDescriptionChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCOD_Resultcodes")]
        public EntityCollection<RCOD_Resultcodes> RCOD_Resultcodes
        {
            get
            {
                // The related collection comes from the RelationshipManager under the qualified
                // relationship name. Adding or removing items changes which result codes belong to
                // this group, and for a tracked entity it holds only what has been loaded or
                // attached.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<RCOD_Resultcodes>("SPCDatabaseModel.FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCOD_Resultcodes");
            }
            set
            {
                // A null assignment is ignored and the current collection stays in place. Only a
                // non-null collection is passed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<RCOD_Resultcodes>("SPCDatabaseModel.FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCOD_Resultcodes", value);
                }
            }
        }

        #endregion
        #region ISPCResultcodeGroupProperties
        /// <summary>
        /// [CallerMemberName] supplies "GroupNr" or "GroupName" from the calling setter, so
        /// listeners bound to the interface names get their own event alongside the column event.
        /// </summary>
        private void OnSPCResultcodeGroupPropertyChanged([CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }
        public int GroupNr 
        { 
            get { return RCGR_ResultcodeGroupNr; } 
            set
            {
                // A changed number raises "RCGR_ResultcodeGroupNr" from the column setter and then
                // "GroupNr"; an unchanged one raises nothing.
                if(RCGR_ResultcodeGroupNr != value)
                {
                    RCGR_ResultcodeGroupNr = value;
                    OnSPCResultcodeGroupPropertyChanged();
                }
            }
        }

        public string GroupName
        { 
            get { return RCGR_ResultcodeGroupDescription; }
            set
            {
                // The guard compares strings ordinally. Assigning null over an existing name
                // passes it, and the column setter then throws because the description is
                // required.
                if(RCGR_ResultcodeGroupDescription != value)
                {
                    RCGR_ResultcodeGroupDescription = value;
                    OnSPCResultcodeGroupPropertyChanged();
                }
            }
        }
        #endregion
    }
}
