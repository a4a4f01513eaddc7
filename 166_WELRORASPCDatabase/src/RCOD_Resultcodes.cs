/*
 * Maps one row of a result-code table in the SPCDatabaseModel entity model onto an Entity
 * Framework EntityObject and exposes it through the ISPCResultcode interface. Each mapped column
 * lives in a private backing field behind an RCOD_ property. That property's setter wraps the
 * assignment in ReportPropertyChanging and ReportPropertyChanged, so the object context's change
 * tracker sees each write. The interface properties read and write only through those RCOD_
 * properties, not the fields, and raise an extra PropertyChanged under their own names. The owning
 * group is reached through the entity's relationship manager rather than a stored field, and two
 * CompareTo overloads order codes by description.
 */
using System;
using System.Runtime.Serialization;
using System.Data.Entity.Core.Objects.DataClasses;
using System.ComponentModel;
using System.Xml.Serialization;
using WELRORA.SharedClasses;


namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// The entity type name and namespace here are what Entity Framework uses to bind this class to
    /// the conceptual model. DataContract with IsReference keeps shared object references intact
    /// when entity graphs are serialized.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "SPCDatabaseModel", Name = "RCOD_Resultcodes")]
    [Serializable()]
    [DataContract(IsReference = true)]
    public class RCOD_Resultcodes : EntityObject, ISPCResultcode, IComparable
    {
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public int RCOD_ResultcodeGroupNr
        {
            get
            {
                return _RCOD_ResultcodeGroupNr;
            }
            set
            {
                // Calling ReportPropertyChanging before the write and ReportPropertyChanged after
                // it is what lets the tracker mark the column modified, and calling Changed
                // without Changing throws. These column setters report even when the value is
                // unchanged; the interface wrappers below filter that out.
                ReportPropertyChanging("RCOD_ResultcodeGroupNr");
                _RCOD_ResultcodeGroupNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeGroupNr");
            }
        }
        private int _RCOD_ResultcodeGroupNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public byte RCOD_ResultcodeNr
        {
            get
            {
                return _RCOD_ResultcodeNr;
            }
            set
            {
                ReportPropertyChanging("RCOD_ResultcodeNr");
                _RCOD_ResultcodeNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeNr");
            }
        }
        private byte _RCOD_ResultcodeNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public string RCOD_ResultcodeDescription
        {
            get
            {
                return _RCOD_ResultcodeDescription;
            }
            set
            {
                ReportPropertyChanging("RCOD_ResultcodeDescription");
                // Passing false for isNullable makes SetValidValue throw a ConstraintException on
                // null, so an assigned description is never null; CodeName, ToString and both
                // CompareTo overloads read this value.
                _RCOD_ResultcodeDescription = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("RCOD_ResultcodeDescription");
            }
        }
        private string _RCOD_ResultcodeDescription;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool RCOD_ResultcodePercentage
        {
            get
            {
                return _RCOD_ResultcodePercentage;
            }
            set
            {
                ReportPropertyChanging("RCOD_ResultcodePercentage");
                _RCOD_ResultcodePercentage = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodePercentage");
            }
        }
        private bool _RCOD_ResultcodePercentage;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public byte RCOD_ResultcodeAction
        {
            get
            {
                return _RCOD_ResultcodeAction;
            }
            set
            {
                ReportPropertyChanging("RCOD_ResultcodeAction");
                _RCOD_ResultcodeAction = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeAction");
            }
        }
        private byte _RCOD_ResultcodeAction;

        /// <summary>
        /// This is the entity key, and unlike the other column setters it returns early on an
        /// unchanged value, so reassigning the same key never reaches ReportPropertyChanging; the
        /// change tracker rejects real changes to key members of an attached entity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public long RCOD_Index
        {
            get
            {
                return _RCOD_Index;
            }
            set
            {
                if (_RCOD_Index != value)
                {
                    ReportPropertyChanging("RCOD_Index");
                    _RCOD_Index = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("RCOD_Index");
                }
            }
        }
        private long _RCOD_Index;

        /// <summary>
        /// Read and written through the interface as UseAutoGrade.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public bool RCOD_AutogradePercentage
        {
            get
            {
                return _RCOD_AutogradePercentage;
            }
            set
            {
                ReportPropertyChanging("RCOD_AutogradePercentage");
                _RCOD_AutogradePercentage = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_AutogradePercentage");
            }
        }
        private bool _RCOD_AutogradePercentage;

        /// <summary>
        /// Nullable binary column: passing true lets SetValidValue accept null, which is what
        /// CreateRCOD_Resultcodes leaves here. Interface callers use AutoGradeScript.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public byte[] RCOD_AutogradeScript
        {
            get
            {
                return StructuralObject.GetValidValue(_RCOD_AutogradeScript);
            }
            set
            {
                ReportPropertyChanging("RCOD_AutogradeScript");
                _RCOD_AutogradeScript = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RCOD_AutogradeScript");
            }
        }
        private byte[] _RCOD_AutogradeScript;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<int> RCOD_StagePosition
        {
            get
            {
                return _RCOD_StagePosition;
            }
            set
            {
                ReportPropertyChanging("RCOD_StagePosition");
                _RCOD_StagePosition = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_StagePosition");
            }
        }
        private Nullable<int> _RCOD_StagePosition;

        /// <summary>
        /// Also a nullable binary column, reached by interface callers as ExposureParameters.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public byte[] RCOD_CameraParameters
        {
            get
            {
                return StructuralObject.GetValidValue(_RCOD_CameraParameters);
            }
            set
            {
                ReportPropertyChanging("RCOD_CameraParameters");
                _RCOD_CameraParameters = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RCOD_CameraParameters");
            }
        }
        private byte[] _RCOD_CameraParameters;

        /// <summary>
        /// No interface property in this class wraps this column; only CreateRCOD_Resultcodes and
        /// direct callers set it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public byte RCOD_ResultcodeIndex
        {
            get
            {
                return _RCOD_ResultcodeIndex;
            }
            set
            {
                ReportPropertyChanging("RCOD_ResultcodeIndex");
                _RCOD_ResultcodeIndex = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_ResultcodeIndex");
            }
        }
        private byte _RCOD_ResultcodeIndex;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMemberAttribute()]
        public double RCOD_Threshold
        {
            get
            {
                return _RCOD_Threshold;
            }
            set
            {
                ReportPropertyChanging("RCOD_Threshold");
                _RCOD_Threshold = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_Threshold");
            }
        }
        private double _RCOD_Threshold;

        /// <summary>
        /// Optional override for Key; when null, Key falls back to RCOD_ResultcodeNr.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<int> RCOD_KeyIndex
        {
            get
            {
                return _RCOD_KeyIndex;
            }
            set
            {
                ReportPropertyChanging("RCOD_KeyIndex");
                _RCOD_KeyIndex = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_KeyIndex");
            }
        }
        private Nullable<int> _RCOD_KeyIndex;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// Resolved on each access through the relationship manager under the named association;
        /// Value is null when the related group has not been loaded or attached. XmlIgnore and
        /// SoapIgnore keep it out of XML and SOAP output.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCGR_ResultcodeGroups")]
        public RCGR_ResultcodeGroups RCGR_ResultcodeGroups
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.
                       GetRelatedReference<RCGR_ResultcodeGroups>
                        ("SPCDatabaseModel.FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCGR_ResultcodeGroups").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.
                    GetRelatedReference<RCGR_ResultcodeGroups>
                        ("SPCDatabaseModel.FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCGR_ResultcodeGroups").Value = value;
            }
        }

        /// <summary>
        /// Hands out the EntityReference itself, through which callers can load the group or read
        /// its key without loading it.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<RCGR_ResultcodeGroups> RCGR_ResultcodeGroupsReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.
                        GetRelatedReference<RCGR_ResultcodeGroups>
                            ("SPCDatabaseModel.FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCGR_ResultcodeGroups");
            }
            set
            {
                // A null reference is ignored; a non-null one is passed to
                // InitializeRelatedReference so the relationship manager adopts it, for example
                // when a serialized entity sets this DataMember.
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.
                        InitializeRelatedReference<RCGR_ResultcodeGroups>
                            ("SPCDatabaseModel.FK_RCOD_ResultcodeGroupNr_RCGR_ResultcodeGroupNr", "RCGR_ResultcodeGroups", value);
                }
            }
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// CallerMemberName supplies the name of the calling interface property, so GroupNr, CodeNr
        /// and the rest raise PropertyChanged under their own names in addition to the RCOD_ names
        /// raised by the column setters.
        /// </summary>
        private void OnSPCResultcodePropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Orders by CodeName with culture-sensitive String.CompareTo; an argument that is null or
        /// not an ISPCResultcode compares as a null name, so this code sorts after it and the
        /// result is 1. A null CodeName on this instance throws NullReferenceException. Example:
        /// "Crack" against "Burr" gives a positive value.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.CodeName.CompareTo((obj as ISPCResultcode)?.CodeName);
        }

        public ISPCResultcodeGroup ResultcodeGroup
        {
            // Returns the navigation value typed as the interface, so it is null whenever
            // RCGR_ResultcodeGroups is.
            get { return RCGR_ResultcodeGroups; }
        }

        public int GroupNr
        {
            get
            {
                return RCOD_ResultcodeGroupNr;
            }
            set
            {
                // Each interface setter compares first, so assigning the current value neither
                // marks the column modified nor raises either notification.
                if (RCOD_ResultcodeGroupNr != value)
                {
                    RCOD_ResultcodeGroupNr = value;
                    OnSPCResultcodePropertyChanged();
                }
            }
        }

        public byte CodeNr
        {
            get
            {
                return RCOD_ResultcodeNr;
            }
            set
            {
                if (RCOD_ResultcodeNr != value)
                {
                    RCOD_ResultcodeNr = value;
                    OnSPCResultcodePropertyChanged();
                }
            }
        }

        public int Key
        {
            get
            {
                // The explicit RCOD_KeyIndex wins: with KeyIndex null and ResultcodeNr 7 the key
                // is 7, and with KeyIndex 12 it is 12 whatever the number.
                return RCOD_KeyIndex != null ? RCOD_KeyIndex.Value : (int)RCOD_ResultcodeNr;
            }
            set
            {
                // The comparison is against the stored int?, not the fallback. With KeyIndex null
                // and CodeNr 7, setting Key to 7 still stores 7 and notifies, and from then on
                // changes to CodeNr no longer affect Key.
                if (RCOD_KeyIndex != value)
                {
                    RCOD_KeyIndex = value;
                    OnSPCResultcodePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Name for Resultcode
        /// </summary>
        public string CodeName
        {
            get
            {
                return RCOD_ResultcodeDescription;
            }
            set
            {
                if (RCOD_ResultcodeDescription != value)
                {
                    RCOD_ResultcodeDescription = value;
                    OnSPCResultcodePropertyChanged();
                }
            }
        }

        public long Index
        {
            get { return RCOD_Index; }
            set { if (RCOD_Index != value) { RCOD_Index = value; OnSPCResultcodePropertyChanged(); } }
        }

        public bool UsePercentage
        {
            get { return RCOD_ResultcodePercentage; }
            set { if (RCOD_ResultcodePercentage != value) { RCOD_ResultcodePercentage = value; OnSPCResultcodePropertyChanged(); } }
        }

        public byte Action
        {
            get { return RCOD_ResultcodeAction; }
            set { if (RCOD_ResultcodeAction != value) { RCOD_ResultcodeAction = value; OnSPCResultcodePropertyChanged(); } }
        }

        public bool UseAutoGrade
        {
            get { return RCOD_AutogradePercentage; }
            set { if (RCOD_AutogradePercentage != value) { RCOD_AutogradePercentage = value; OnSPCResultcodePropertyChanged(); } }
        }

        public byte[] AutoGradeScript
        {
            get { return RCOD_AutogradeScript; }
            // No equality check here, so every assignment, even of an array with identical
            // content, marks the column modified and notifies; ExposureParameters behaves the same
            // way.
            set { RCOD_AutogradeScript = value; OnSPCResultcodePropertyChanged(); }
        }

        public int? StagePosition
        {
            get { return RCOD_StagePosition; }
            set { if (RCOD_StagePosition != value) { RCOD_StagePosition = value; OnSPCResultcodePropertyChanged(); } }
        }

        public byte[] ExposureParameters
        {
            get { return RCOD_CameraParameters; }
            set { RCOD_CameraParameters = value; OnSPCResultcodePropertyChanged(); }
        }

        public double Threshold
        {
            get { return RCOD_Threshold; }
            // Because NaN never equals itself, assigning NaN always counts as a change and
            // notifies.
            set { if (RCOD_Threshold != value) { RCOD_Threshold = value; OnSPCResultcodePropertyChanged(); } }
        }

        public override string ToString()
        {
            // Shows the description, the same string CodeName returns and both comparisons use.
            return RCOD_ResultcodeDescription;
        }

        #endregion IResultcode methods

        /// <summary>
        /// Typed overload that orders by the same description; a null comparecode throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(RCOD_Resultcodes comparecode)
        {
            return RCOD_ResultcodeDescription.CompareTo(comparecode.RCOD_ResultcodeDescription);
        }

        /// <summary>
        /// Builds a new entity, not yet attached to any context, with every non-nullable column
        /// set. The nullable columns (script, stage position, camera parameters, key index) stay
        /// null, so Key falls back to the result code number. The group relationship is left unset,
        /// and a null description throws in the RCOD_ResultcodeDescription setter.
        /// </summary>
        public static RCOD_Resultcodes CreateRCOD_Resultcodes(
            int rCOD_ResultcodeGroupNr, byte rCOD_ResultcodeNr, string rCOD_ResultcodeDescription, 
            bool rCOD_ResultcodePercentage, byte rCOD_ResultcodeAction, long rCOD_Index,
            bool rCOD_AutogradePercentage, byte rCOD_ResultcodeIndex, double rCOD_Threshold)
        {
            return new RCOD_Resultcodes()
            {
                RCOD_ResultcodeGroupNr = rCOD_ResultcodeGroupNr,
                RCOD_ResultcodeNr = rCOD_ResultcodeNr,
                RCOD_ResultcodeDescription = rCOD_ResultcodeDescription,
                RCOD_ResultcodePercentage = rCOD_ResultcodePercentage,
                RCOD_ResultcodeAction = rCOD_ResultcodeAction,
                RCOD_Index = rCOD_Index,
                RCOD_AutogradePercentage = rCOD_AutogradePercentage,
                RCOD_ResultcodeIndex = rCOD_ResultcodeIndex,
                RCOD_Threshold = rCOD_Threshold                
            };

        }
    }
}
