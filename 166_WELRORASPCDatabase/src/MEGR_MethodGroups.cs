/*
 * Maps one row of the MEGR_MethodGroups entity, which pairs a method number with a group number,
 * onto an Entity Framework EntityObject keyed by both numbers together. The two key setters notify
 * change tracking only when the value really changes, and the MGRP_MethodGroups members resolve
 * the related group through the entity's relationship manager.
 */
namespace WELRORA.SPCDatabase
{
using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Data.Entity;
    using System.Xml.Serialization;

using System.Runtime.Serialization;

[Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MEGR_MethodGroups")]
    public partial class MEGR_MethodGroups : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MEGR_MethodGroups object.
        /// </summary>
        /// <param name="mEGR_MethodNr">Initial value of the MEGR_MethodNr property.</param>
        /// <param name="mEGR_GroupNr">Initial value of the MEGR_GroupNr property.</param>
        public static MEGR_MethodGroups CreateMEGR_MethodGroups(int mEGR_MethodNr, int mEGR_GroupNr)
        {
            // Both arguments are required because together they form the key; the factory does not
            // set the related MGRP_MethodGroups object.
            MEGR_MethodGroups mEGR_MethodGroups = new MEGR_MethodGroups();
            mEGR_MethodGroups.MEGR_MethodNr = mEGR_MethodNr;
            mEGR_MethodGroups.MEGR_GroupNr = mEGR_GroupNr;
            return mEGR_MethodGroups;
        }

        #endregion
    
        #region Primitive Properties
    
        /// <summary>
        /// Key part; together with MEGR_GroupNr it identifies the row, so one method number can be
        /// paired with several group numbers, but each pairing appears only once in the model.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int MEGR_MethodNr
        {
            get
            {
                return _MEGR_MethodNr;
            }
            set
            {
                // Equal values are skipped, so assigning the current number, including 0 on a
                // fresh instance, raises no change events.
                if (_MEGR_MethodNr != value)
                {
                    OnMEGR_MethodNrChanging(value);
                    // Changing is reported before the field is written and Changed after it, so
                    // tracking sees the old value and then the new one.
                    ReportPropertyChanging("MEGR_MethodNr");
                    _MEGR_MethodNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEGR_MethodNr");
                    OnMEGR_MethodNrChanged();
                }
            }
        }
        private int _MEGR_MethodNr;
        /// <summary>
        /// These partial hooks do nothing unless another part of this partial class implements
        /// them.
        /// </summary>
        partial void OnMEGR_MethodNrChanging(int value);
        partial void OnMEGR_MethodNrChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int MEGR_GroupNr
        {
            get
            {
                return _MEGR_GroupNr;
            }
            set
            {
                if (_MEGR_GroupNr != value)
                {
                    OnMEGR_GroupNrChanging(value);
                    ReportPropertyChanging("MEGR_GroupNr");
                    _MEGR_GroupNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEGR_GroupNr");
                    OnMEGR_GroupNrChanged();
                }
            }
        }
        private int _MEGR_GroupNr;
        partial void OnMEGR_GroupNrChanging(int value);
        partial void OnMEGR_GroupNrChanged();

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// Hidden from XML and SOAP serialization but kept for data contracts, where
        /// IsReference=true on the class preserves shared object references.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEGR_MethodGroups_MGRP_MethodGroups", "MGRP_MethodGroups")]
        public MGRP_MethodGroups MGRP_MethodGroups
        {
            get
            {
                // Looks the reference up by relationship name and target role on every access;
                // Value is null while no group is attached or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MGRP_MethodGroups>("SPCDatabaseModel.FK_MEGR_MethodGroups_MGRP_MethodGroups", "MGRP_MethodGroups").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MGRP_MethodGroups>("SPCDatabaseModel.FK_MEGR_MethodGroups_MGRP_MethodGroups", "MGRP_MethodGroups").Value = value;
            }
        }
    
        /// <summary>
        /// Exposes the EntityReference object itself for relationship work; Browsable(false) keeps
        /// it out of property grids.
        /// </summary>
        [Browsable(false)]
        [DataMember()]
        public EntityReference<MGRP_MethodGroups> MGRP_MethodGroupsReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MGRP_MethodGroups>("SPCDatabaseModel.FK_MEGR_MethodGroups_MGRP_MethodGroups", "MGRP_MethodGroups");
            }
            set
            {
                // Null is ignored, so assigning null leaves the existing reference in place
                // instead of clearing it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MGRP_MethodGroups>("SPCDatabaseModel.FK_MEGR_MethodGroups_MGRP_MethodGroups", "MGRP_MethodGroups", value);
                }
            }
        }

        #endregion
    }
}
