/*
 * Maps one row of the METH_Methods entity onto an Entity Framework EntityObject keyed by
 * METH_MethodNr alone. Its scalar properties cover required strings, bools and ints, optional int,
 * long and double values, and a nullable binary payload. Each setter runs a partial Changing hook,
 * reports the change to tracking, stores the validated value, reports completion and runs the
 * Changed hook, in that order. Two navigation collections, MEFO_MethodFormSettings and
 * SSET_SensorSetting, hold the related rows and are reached through the relationship manager
 * rather than through fields.
 */
namespace WELRORA.SPCDatabase
{
using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Data.Entity;
    using System.Xml.Serialization;

using System.Runtime.Serialization;

[Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="METH_Methods")]
    public partial class METH_Methods : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new METH_Methods object.
        /// </summary>
        /// <param name="mETH_MethodNr">Initial value of the METH_MethodNr property.</param>
        /// <param name="mETH_MethodName">Initial value of the METH_MethodName property.</param>
        /// <param name="mETH_MethodType">Initial value of the METH_MethodType property.</param>
        /// <param name="mETH_Destructive">Initial value of the METH_Destructive property.</param>
        /// <param name="mETH_AutoResultcode">Initial value of the METH_AutoResultcode property.</param>
        /// <param name="mETH_AutomationMethods">Initial value of the METH_AutomationMethods property.</param>
        /// <param name="mETH_FormNr">Initial value of the METH_FormNr property.</param>
        /// <param name="mETH_MethodOrderNr">Initial value of the METH_MethodOrderNr property.</param>
        public static METH_Methods CreateMETH_Methods(int mETH_MethodNr, string mETH_MethodName, string mETH_MethodType, bool mETH_Destructive, bool mETH_AutoResultcode, bool mETH_AutomationMethods, int mETH_FormNr, int mETH_MethodOrderNr)
        {
            // The factory sets every non-nullable column, including both strings; all Nullable<>
            // values and METH_MethodObject stay null until they are assigned.
            METH_Methods mETH_Methods = new METH_Methods();
            // The fresh instance's key is still 0, so passing 0 skips the key setter's events;
            // every other assignment below raises notifications, because those setters have no
            // equality guard.
            mETH_Methods.METH_MethodNr = mETH_MethodNr;
            mETH_Methods.METH_MethodName = mETH_MethodName;
            mETH_Methods.METH_MethodType = mETH_MethodType;
            mETH_Methods.METH_Destructive = mETH_Destructive;
            mETH_Methods.METH_AutoResultcode = mETH_AutoResultcode;
            mETH_Methods.METH_AutomationMethods = mETH_AutomationMethods;
            mETH_Methods.METH_FormNr = mETH_FormNr;
            mETH_Methods.METH_MethodOrderNr = mETH_MethodOrderNr;
            return mETH_Methods;
        }

        #endregion
    
        #region Primitive Properties
    
        /// <summary>
        /// The only key property of this entity, so this single number identifies the row in the
        /// model.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int METH_MethodNr
        {
            get
            {
                return _METH_MethodNr;
            }
            set
            {
                // Only this key setter compares before writing; every other setter in the class
                // reports a change on each assignment, even when the value is unchanged.
                if (_METH_MethodNr != value)
                {
                    OnMETH_MethodNrChanging(value);
                    // Changing is reported before the write and Changed after it, so tracking
                    // records the old value before the field is overwritten.
                    ReportPropertyChanging("METH_MethodNr");
                    _METH_MethodNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_MethodNr");
                    OnMETH_MethodNrChanged();
                }
            }
        }
        private int _METH_MethodNr;
        /// <summary>
        /// Calls to these hooks compile away unless another part of this partial class gives them a
        /// body.
        /// </summary>
        partial void OnMETH_MethodNrChanging(int value);
        partial void OnMETH_MethodNrChanged();
    
        /// <summary>
        /// Required text column; the false argument passed to SetValidValue in the setter enforces
        /// IsNullable=false on every write.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string METH_MethodName
        {
            get
            {
                return _METH_MethodName;
            }
            set
            {
                OnMETH_MethodNameChanging(value);
                ReportPropertyChanging("METH_MethodName");
                // SetValidValue with false rejects a null string with an exception instead of
                // storing it, so the factory also needs a non-null name.
                _METH_MethodName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("METH_MethodName");
                OnMETH_MethodNameChanged();
            }
        }
        private string _METH_MethodName;
        partial void OnMETH_MethodNameChanging(string value);
        partial void OnMETH_MethodNameChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public string METH_MethodType
        {
            get
            {
                return _METH_MethodType;
            }
            set
            {
                OnMETH_MethodTypeChanging(value);
                ReportPropertyChanging("METH_MethodType");
                // Same non-null rule as METH_MethodName: a null type is rejected on write, and no
                // other check is applied to its content.
                _METH_MethodType = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("METH_MethodType");
                OnMETH_MethodTypeChanged();
            }
        }
        private string _METH_MethodType;
        partial void OnMETH_MethodTypeChanging(string value);
        partial void OnMETH_MethodTypeChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool METH_Destructive
        {
            get
            {
                return _METH_Destructive;
            }
            set
            {
                // No guard: assigning the same flag twice still raises PropertyChanging and
                // PropertyChanged both times.
                OnMETH_DestructiveChanging(value);
                ReportPropertyChanging("METH_Destructive");
                _METH_Destructive = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_Destructive");
                OnMETH_DestructiveChanged();
            }
        }
        private bool _METH_Destructive;
        partial void OnMETH_DestructiveChanging(bool value);
        partial void OnMETH_DestructiveChanged();
    
        /// <summary>
        /// Optional number; both the Nullable&lt;int&gt; type and IsNullable=true allow null,
        /// unlike the required METH_FormNr further down.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> METH_ResultcodeGroupNr
        {
            get
            {
                return _METH_ResultcodeGroupNr;
            }
            set
            {
                OnMETH_ResultcodeGroupNrChanging(value);
                ReportPropertyChanging("METH_ResultcodeGroupNr");
                // The SetValidValue overload for Nullable<int> takes no nullability argument; the
                // nullable type alone decides that null is allowed.
                _METH_ResultcodeGroupNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ResultcodeGroupNr");
                OnMETH_ResultcodeGroupNrChanged();
            }
        }
        private Nullable<int> _METH_ResultcodeGroupNr;
        partial void OnMETH_ResultcodeGroupNrChanging(Nullable<int> value);
        partial void OnMETH_ResultcodeGroupNrChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool METH_AutoResultcode
        {
            get
            {
                return _METH_AutoResultcode;
            }
            set
            {
                OnMETH_AutoResultcodeChanging(value);
                ReportPropertyChanging("METH_AutoResultcode");
                _METH_AutoResultcode = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_AutoResultcode");
                OnMETH_AutoResultcodeChanged();
            }
        }
        private bool _METH_AutoResultcode;
        partial void OnMETH_AutoResultcodeChanging(bool value);
        partial void OnMETH_AutoResultcodeChanged();
    
        /// <summary>
        /// The only 64-bit column of the entity; because it is Nullable&lt;long&gt;, an unset value
        /// reads back as null rather than 0.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<long> METH_ResultcodeIndex
        {
            get
            {
                return _METH_ResultcodeIndex;
            }
            set
            {
                OnMETH_ResultcodeIndexChanging(value);
                ReportPropertyChanging("METH_ResultcodeIndex");
                _METH_ResultcodeIndex = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ResultcodeIndex");
                OnMETH_ResultcodeIndexChanged();
            }
        }
        private Nullable<long> _METH_ResultcodeIndex;
        partial void OnMETH_ResultcodeIndexChanging(Nullable<long> value);
        partial void OnMETH_ResultcodeIndexChanged();
    
        /// <summary>
        /// Held as Nullable&lt;int&gt;, not DateTime, so this class does no date conversion or
        /// checking; any int, or null, is stored as given.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> METH_CreationDate
        {
            get
            {
                return _METH_CreationDate;
            }
            set
            {
                OnMETH_CreationDateChanging(value);
                ReportPropertyChanging("METH_CreationDate");
                _METH_CreationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_CreationDate");
                OnMETH_CreationDateChanged();
            }
        }
        private Nullable<int> _METH_CreationDate;
        partial void OnMETH_CreationDateChanging(Nullable<int> value);
        partial void OnMETH_CreationDateChanged();
    
        /// <summary>
        /// Handled like METH_CreationDate, and no link between the two is checked, so either one
        /// can be null on its own.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> METH_CreationTime
        {
            get
            {
                return _METH_CreationTime;
            }
            set
            {
                OnMETH_CreationTimeChanging(value);
                ReportPropertyChanging("METH_CreationTime");
                _METH_CreationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_CreationTime");
                OnMETH_CreationTimeChanged();
            }
        }
        private Nullable<int> _METH_CreationTime;
        partial void OnMETH_CreationTimeChanging(Nullable<int> value);
        partial void OnMETH_CreationTimeChanged();
    
        /// <summary>
        /// Nothing in this class updates this value when other properties change; it holds only
        /// what a caller assigns.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> METH_ModificationDate
        {
            get
            {
                return _METH_ModificationDate;
            }
            set
            {
                OnMETH_ModificationDateChanging(value);
                ReportPropertyChanging("METH_ModificationDate");
                _METH_ModificationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ModificationDate");
                OnMETH_ModificationDateChanged();
            }
        }
        private Nullable<int> _METH_ModificationDate;
        partial void OnMETH_ModificationDateChanging(Nullable<int> value);
        partial void OnMETH_ModificationDateChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> METH_ModificationTime
        {
            get
            {
                return _METH_ModificationTime;
            }
            set
            {
                OnMETH_ModificationTimeChanging(value);
                ReportPropertyChanging("METH_ModificationTime");
                _METH_ModificationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ModificationTime");
                OnMETH_ModificationTimeChanged();
            }
        }
        private Nullable<int> _METH_ModificationTime;
        partial void OnMETH_ModificationTimeChanging(Nullable<int> value);
        partial void OnMETH_ModificationTimeChanged();
    
        /// <summary>
        /// A plain nullable number as far as this class goes; no navigation property is attached to
        /// it here.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<int> METH_UserHistoryNr
        {
            get
            {
                return _METH_UserHistoryNr;
            }
            set
            {
                OnMETH_UserHistoryNrChanging(value);
                ReportPropertyChanging("METH_UserHistoryNr");
                _METH_UserHistoryNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_UserHistoryNr");
                OnMETH_UserHistoryNrChanged();
            }
        }
        private Nullable<int> _METH_UserHistoryNr;
        partial void OnMETH_UserHistoryNrChanging(Nullable<int> value);
        partial void OnMETH_UserHistoryNrChanged();
    
        /// <summary>
        /// Nullable binary column; reads go through GetValidValue instead of returning the field
        /// directly.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] METH_MethodObject
        {
            get
            {
                return StructuralObject.GetValidValue(_METH_MethodObject);
            }
            set
            {
                OnMETH_MethodObjectChanging(value);
                ReportPropertyChanging("METH_MethodObject");
                // The true argument allows the payload to be cleared by assigning null, matching
                // IsNullable=true.
                _METH_MethodObject = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("METH_MethodObject");
                OnMETH_MethodObjectChanged();
            }
        }
        private byte[] _METH_MethodObject;
        partial void OnMETH_MethodObjectChanging(byte[] value);
        partial void OnMETH_MethodObjectChanged();
    
        /// <summary>
        /// Optional double; this setter applies no range or sign check.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public Nullable<double> METH_SensorMaxForceRange
        {
            get
            {
                return _METH_SensorMaxForceRange;
            }
            set
            {
                OnMETH_SensorMaxForceRangeChanging(value);
                ReportPropertyChanging("METH_SensorMaxForceRange");
                _METH_SensorMaxForceRange = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_SensorMaxForceRange");
                OnMETH_SensorMaxForceRangeChanged();
            }
        }
        private Nullable<double> _METH_SensorMaxForceRange;
        partial void OnMETH_SensorMaxForceRangeChanging(Nullable<double> value);
        partial void OnMETH_SensorMaxForceRangeChanged();
    
        /// <summary>
        /// Required flag that the factory also sets; like the other bools, it notifies on every
        /// assignment.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool METH_AutomationMethods
        {
            get
            {
                return _METH_AutomationMethods;
            }
            set
            {
                OnMETH_AutomationMethodsChanging(value);
                ReportPropertyChanging("METH_AutomationMethods");
                _METH_AutomationMethods = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_AutomationMethods");
                OnMETH_AutomationMethodsChanged();
            }
        }
        private bool _METH_AutomationMethods;
        partial void OnMETH_AutomationMethodsChanging(bool value);
        partial void OnMETH_AutomationMethodsChanged();
    
        /// <summary>
        /// An ordinary required column here, not a key as MEFO_FormNr is in
        /// MEFO_MethodFormSettings, so it has no equality guard.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int METH_FormNr
        {
            get
            {
                return _METH_FormNr;
            }
            set
            {
                OnMETH_FormNrChanging(value);
                ReportPropertyChanging("METH_FormNr");
                _METH_FormNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_FormNr");
                OnMETH_FormNrChanged();
            }
        }
        private int _METH_FormNr;
        partial void OnMETH_FormNrChanging(int value);
        partial void OnMETH_FormNrChanged();
    
        /// <summary>
        /// Required int with no uniqueness or range check in this class; as far as this code goes,
        /// two methods may hold the same value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int METH_MethodOrderNr
        {
            get
            {
                return _METH_MethodOrderNr;
            }
            set
            {
                OnMETH_MethodOrderNrChanging(value);
                ReportPropertyChanging("METH_MethodOrderNr");
                _METH_MethodOrderNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_MethodOrderNr");
                OnMETH_MethodOrderNrChanged();
            }
        }
        private int _METH_MethodOrderNr;
        partial void OnMETH_MethodOrderNrChanging(int value);
        partial void OnMETH_MethodOrderNrChanged();

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// Hidden from XML and SOAP output but serialized through DataMember; IsReference=true on
        /// both this class and MEFO_MethodFormSettings lets this collection and each item's
        /// METH_Methods reference point at each other without endless nesting.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEFO_MethodFormSettings_METH_Methods", "MEFO_MethodFormSettings")]
        public EntityCollection<MEFO_MethodFormSettings> MEFO_MethodFormSettings
        {
            get
            {
                // Looks the collection up by relationship name and the MEFO_MethodFormSettings
                // role on every access instead of caching it in a field.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MEFO_MethodFormSettings>("SPCDatabaseModel.FK_MEFO_MethodFormSettings_METH_Methods", "MEFO_MethodFormSettings");
            }
            set
            {
                // Null is ignored, so the collection cannot be cleared by assigning null;
                // InitializeRelatedCollection is reached only with a real collection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MEFO_MethodFormSettings>("SPCDatabaseModel.FK_MEFO_MethodFormSettings_METH_Methods", "MEFO_MethodFormSettings", value);
                }
            }
        }
    
        /// <summary>
        /// A second collection navigation, built the same way as MEFO_MethodFormSettings but on the
        /// FK_SSET_SensorSetting_METH_Methods relationship.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SSET_SensorSetting_METH_Methods", "SSET_SensorSetting")]
        public EntityCollection<SSET_SensorSetting> SSET_SensorSetting
        {
            get
            {
                // The relationship name here carries the SPCDatabaseModel prefix, while the
                // attribute above passes the namespace separately; both must name the same model
                // relationship for the lookup to find it.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SSET_SensorSetting>("SPCDatabaseModel.FK_SSET_SensorSetting_METH_Methods", "SSET_SensorSetting");
            }
            set
            {
                // As with the other collection, a null assignment is skipped and leaves the
                // current collection in place.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SSET_SensorSetting>("SPCDatabaseModel.FK_SSET_SensorSetting_METH_Methods", "SSET_SensorSetting", value);
                }
            }
        }

        #endregion
    }
}
