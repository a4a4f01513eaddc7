/*
 * Maps one row of the SPCDatabaseModel entity MRPO_MeasurementPositions to an Entity Framework
 * EntityObject. The row is keyed by the pair MRPO_SampleNr and MRPO_MeasurementNr, holds eight
 * nullable double columns and links to one MEAS_Measurements row. Every column setter runs the
 * same sequence: a partial Changing hook, ReportPropertyChanging so the change tracker can record
 * the old value, the store through StructuralObject.SetValidValue, ReportPropertyChanged, and then
 * a partial Changed hook. The two key setters skip that sequence when the value is unchanged, but
 * the double setters run it on every assignment. Both navigation properties reach the related row
 * through the RelationshipManager under one shared relationship name.
 */
using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MRPO_MeasurementPositions")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class MRPO_MeasurementPositions : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MRPO_MeasurementPositions object.
        /// </summary>
        public static MRPO_MeasurementPositions CreateMRPO_MeasurementPositions(global::System.Int32 mRPO_SampleNr, global::System.Int32 mRPO_MeasurementNr)
        {
            // The factory sets only the two key columns, so the eight double columns stay null and
            // the MEAS_Measurements link stays empty until assigned. It assigns through the
            // properties rather than the fields, so the hooks and change reports fire for the keys
            // as well.
            MRPO_MeasurementPositions mRPO_MeasurementPositions = new MRPO_MeasurementPositions();
            mRPO_MeasurementPositions.MRPO_SampleNr = mRPO_SampleNr;
            mRPO_MeasurementPositions.MRPO_MeasurementNr = mRPO_MeasurementNr;
            return mRPO_MeasurementPositions;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MRPO_SampleNr
        {
            get
            {
                return _MRPO_SampleNr;
            }
            set
            {
                // With this equality guard, assigning the current key again raises no hooks and no
                // change reports. A different value goes through ReportPropertyChanging, and
                // Entity Framework's change tracker rejects key changes on an entity already
                // attached to a context.
                if (_MRPO_SampleNr != value)
                {
                    // The order matters. The Changing hook sees the new value while the field
                    // still holds the old one, and ReportPropertyChanging must run before the
                    // field is written so the tracker can capture the original value.
                    OnMRPO_SampleNrChanging(value);
                    ReportPropertyChanging("MRPO_SampleNr");
                    // For an Int32, SetValidValue returns the value as given. The call keeps this
                    // setter in the same shape as the nullable and string setters.
                    _MRPO_SampleNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRPO_SampleNr");
                    OnMRPO_SampleNrChanged();
                }
            }
        }
        /// <summary>
        /// The backing field for the first key half stays 0 until the factory or the setter assigns
        /// it.
        /// </summary>
        private global::System.Int32 _MRPO_SampleNr;
        /// <summary>
        /// These are partial hooks. If no other part of this partial class implements them, the
        /// compiler removes the calls, so the setters pay nothing for them.
        /// </summary>
        partial void OnMRPO_SampleNrChanging(global::System.Int32 value);
        partial void OnMRPO_SampleNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MRPO_MeasurementNr
        {
            get
            {
                return _MRPO_MeasurementNr;
            }
            set
            {
                // This uses the same guard as MRPO_SampleNr. The two keys together identify the
                // row, so changing either one gives the entity a different identity.
                if (_MRPO_MeasurementNr != value)
                {
                    OnMRPO_MeasurementNrChanging(value);
                    ReportPropertyChanging("MRPO_MeasurementNr");
                    _MRPO_MeasurementNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRPO_MeasurementNr");
                    OnMRPO_MeasurementNrChanged();
                }
            }
        }
        /// <summary>
        /// The second key half defaults to 0, like _MRPO_SampleNr.
        /// </summary>
        private global::System.Int32 _MRPO_MeasurementNr;
        partial void OnMRPO_MeasurementNrChanging(global::System.Int32 value);
        partial void OnMRPO_MeasurementNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_X
        {
            get
            {
                return _MRPO_X;
            }
            set
            {
                // This setter has no equality guard. Assigning the same value, including null over
                // null, still runs both hooks and both change reports and marks the column as
                // modified.
                OnMRPO_XChanging(value);
                ReportPropertyChanging("MRPO_X");
                // Null is accepted because the attribute declares the column nullable; a null here
                // means the database column is empty.
                _MRPO_X = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_X");
                OnMRPO_XChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_X;
        partial void OnMRPO_XChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_XChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_Y
        {
            get
            {
                return _MRPO_Y;
            }
            set
            {
                // MRPO_Y runs the same unconditional hook-and-report sequence as MRPO_X, so a
                // repeated assignment still counts as a change.
                OnMRPO_YChanging(value);
                ReportPropertyChanging("MRPO_Y");
                _MRPO_Y = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_Y");
                OnMRPO_YChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_Y;
        partial void OnMRPO_YChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_YChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_Z
        {
            get
            {
                return _MRPO_Z;
            }
            set
            {
                // MRPO_Z has the same unguarded sequence as the other double columns, and null is
                // a legal stored value.
                OnMRPO_ZChanging(value);
                ReportPropertyChanging("MRPO_Z");
                _MRPO_Z = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_Z");
                OnMRPO_ZChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_Z;
        partial void OnMRPO_ZChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_ZChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_P
        {
            get
            {
                return _MRPO_P;
            }
            set
            {
                // MRPO_P is unguarded like the coordinates before it. Any assignment, even of the
                // current value, reaches the change tracker.
                OnMRPO_PChanging(value);
                ReportPropertyChanging("MRPO_P");
                _MRPO_P = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_P");
                OnMRPO_PChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_P;
        partial void OnMRPO_PChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_PChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_SX
        {
            get
            {
                return _MRPO_SX;
            }
            set
            {
                // The S-prefixed columns repeat the pattern of the first four doubles. Each is
                // separately nullable, so one can be set while its partner stays null.
                OnMRPO_SXChanging(value);
                ReportPropertyChanging("MRPO_SX");
                _MRPO_SX = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_SX");
                OnMRPO_SXChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_SX;
        partial void OnMRPO_SXChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_SXChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_SY
        {
            get
            {
                return _MRPO_SY;
            }
            set
            {
                // MRPO_SY has the same unguarded sequence and nullable storage as MRPO_SX.
                OnMRPO_SYChanging(value);
                ReportPropertyChanging("MRPO_SY");
                _MRPO_SY = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_SY");
                OnMRPO_SYChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_SY;
        partial void OnMRPO_SYChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_SYChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_SZ
        {
            get
            {
                return _MRPO_SZ;
            }
            set
            {
                // MRPO_SZ has the same unguarded sequence and nullable storage as MRPO_SX.
                OnMRPO_SZChanging(value);
                ReportPropertyChanging("MRPO_SZ");
                _MRPO_SZ = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_SZ");
                OnMRPO_SZChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_SZ;
        partial void OnMRPO_SZChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_SZChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> MRPO_SP
        {
            get
            {
                return _MRPO_SP;
            }
            set
            {
                // MRPO_SP, the last double column, follows the same rules: no guard, null allowed,
                // and both hooks run on each assignment.
                OnMRPO_SPChanging(value);
                ReportPropertyChanging("MRPO_SP");
                _MRPO_SP = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRPO_SP");
                OnMRPO_SPChanged();
            }
        }
        private Nullable<global::System.Double> _MRPO_SP;
        partial void OnMRPO_SPChanging(Nullable<global::System.Double> value);
        partial void OnMRPO_SPChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MEAS_Measurements")]
        public MEAS_Measurements MEAS_Measurements
        {
            get
            {
                // The getter looks up the EntityReference by the qualified relationship name on
                // every read and returns its Value. Value is null when no related
                // MEAS_Measurements row is attached or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MEAS_Measurements").Value;
            }
            // Setting Value changes the relationship held by the RelationshipManager, and
            // assigning null removes the link. The relationship string must match the getter's
            // exactly, or the two accessors would address different ends.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MEAS_Measurements").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<MEAS_Measurements> MEAS_MeasurementsReference
        {
            get
            {
                // This returns the EntityReference itself rather than the related entity, so
                // callers get its Load and IsLoaded members as well as Value.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MEAS_Measurements");
            }
            set
            {
                // A null assignment is ignored and the existing reference stays in place. Only a
                // non-null reference is passed to InitializeRelatedReference under the same
                // relationship name as the other navigation property.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MEAS_Measurements", value);
                }
            }
        }

        #endregion

    }
}
