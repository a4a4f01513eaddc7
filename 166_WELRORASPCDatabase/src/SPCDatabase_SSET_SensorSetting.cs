/*
 * Maps two SPCDatabaseModel entities, sensor settings and tester setting history, onto Entity
 * Framework EntityObject classes and exposes each through a shared interface. Every mapped scalar
 * property follows one pattern: a partial Changing hook runs, the change is reported to the
 * tracker, the backing field is written through StructuralObject.SetValidValue, the change is
 * reported again, and a partial Changed hook runs. The interface regions wrap those properties
 * under shorter names. The sensor setting wrappers add their own change checks and raise a second
 * notification under the interface name. Dates and times are stored as pairs of nullable Int32
 * columns and converted to and from DateTimeOffset by DatabaseDateTimeSupport. Related entities
 * are reached through the RelationshipManager by relationship name and role, not through foreign
 * key fields.
 */
using System;

namespace WELRORA.SPCDatabase
{
    #region Entities
    
    #region SSET_SensorSetting
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="SSET_SensorSetting")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class SSET_SensorSetting : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::WELRORA.SharedClasses.ISPCSensorSetting
    {
    	#region Factory Method

        /// <summary>
        /// Create a new SSET_SensorSetting object.
        /// </summary>
        /// <param name="sSET_SensorSettingNr">Initial value of the SSET_SensorSettingNr property.</param>
        /// <param name="sSET_SensorSerialNr">Initial value of the SSET_SensorSerialNr property.</param>
        /// <param name="sSET_CalibrationChange">Initial value of the SSET_CalibrationChange property.</param>
        /// <param name="sSET_UseInitialPosition">Initial value of the SSET_UseInitialPosition property.</param>
        /// <param name="sSET_UseUnloadPosition">Initial value of the SSET_UseUnloadPosition property.</param>
        public static SSET_SensorSetting CreateSSET_SensorSetting(global::System.Int32 sSET_SensorSettingNr, global::System.String sSET_SensorSerialNr, global::System.Boolean sSET_CalibrationChange, global::System.Boolean sSET_UseInitialPosition, global::System.Boolean sSET_UseUnloadPosition)
        {
            // The factory sets only the key, the serial number and the three non-nullable flags.
            // Every nullable column (dates, times, method, form and all byte arrays) stays null
            // until assigned. Each assignment in the initializer goes through the property setter,
            // so hooks and change reports already run during construction. The key is the
            // exception when it is passed as 0: its setter sees 0 equal to the field's default and
            // does nothing.
            return new SSET_SensorSetting
            {
                SSET_SensorSettingNr = sSET_SensorSettingNr,
                SSET_SensorSerialNr = sSET_SensorSerialNr,
                SSET_CalibrationChange = sSET_CalibrationChange,
                SSET_UseInitialPosition = sSET_UseInitialPosition,
                SSET_UseUnloadPosition = sSET_UseUnloadPosition,
            };
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// Nr of the defined sensor in database.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 SSET_SensorSettingNr
        {
            get
            {
                return _SSET_SensorSettingNr;
            }
            set
            {
                // Unlike the other scalar setters in this class, the key setter is guarded by an
                // equality check, so assigning a key equal to the current one is a no-op. For
                // example, setting 7 on an entity whose key is already 7 runs no hooks and reports
                // no change.
                if (_SSET_SensorSettingNr != value)
                {
                    // The Changing hook runs before anything is reported or written, so a partial
                    // implementation sees the incoming value while the field still holds the old
                    // one.
                    OnSSET_SensorSettingNrChanging(value);
                    // The two Report calls bracket the field write and use the exact mapped
                    // property name. Reordering them, or passing a name that differs from the
                    // mapped property, breaks that pairing.
                    ReportPropertyChanging("SSET_SensorSettingNr");
                    // The key is a plain Int32, so SetValidValue is called without the nullability
                    // flag that the string and byte-array properties pass.
                    _SSET_SensorSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SSET_SensorSettingNr");
                    // The Changed hook runs last, after the new value is stored and reported, so
                    // it can read the updated property.
                    OnSSET_SensorSettingNrChanged();
                }
            }
        }
        /// <summary>
        /// Backing field for the entity key. It holds the Int32 default of 0 until the factory or
        /// the setter assigns a different number.
        /// </summary>
        private global::System.Int32 _SSET_SensorSettingNr;
        /// <summary>
        /// Calls to a partial method that no other part of the class implements are removed along
        /// with the evaluation of their arguments, so these hooks cost nothing unless implemented.
        /// </summary>
        partial void OnSSET_SensorSettingNrChanging(global::System.Int32 value);
        partial void OnSSET_SensorSettingNrChanged();
    
        /// <summary>
        /// SensorID to link setting to sensor
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String SSET_SensorSerialNr
        {
            get
            {
                return _SSET_SensorSerialNr;
            }
            set
            {
                // This setter has no equality check: assigning the same serial number again still
                // runs both hooks and both change reports. The SensorSerialNr wrapper is what
                // filters out unchanged values.
                OnSSET_SensorSerialNrChanging(value);
                ReportPropertyChanging("SSET_SensorSerialNr");
                // The false argument matches IsNullable=false on this column. The optional strings
                // and the byte-array blobs pass true, matching their IsNullable=true attributes.
                _SSET_SensorSerialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("SSET_SensorSerialNr");
                OnSSET_SensorSerialNrChanged();
            }
        }
        private global::System.String _SSET_SensorSerialNr;
        partial void OnSSET_SensorSerialNrChanging(global::System.String value);
        partial void OnSSET_SensorSerialNrChanged();
    
        /// <summary>
        /// Date of creation of setting
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SSET_CreationDate
        {
            get
            {
                return _SSET_CreationDate;
            }
            set
            {
                // Creation date and creation time are separate nullable Int32 columns, and only
                // CreationDateTime combines them. There is no combined setter for creation, so the
                // two halves are written independently through these raw properties.
                OnSSET_CreationDateChanging(value);
                ReportPropertyChanging("SSET_CreationDate");
                _SSET_CreationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_CreationDate");
                OnSSET_CreationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SSET_CreationDate;
        partial void OnSSET_CreationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSSET_CreationDateChanged();
    
        /// <summary>
        /// Time of creation of setting
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SSET_CreationTime
        {
            get
            {
                return _SSET_CreationTime;
            }
            set
            {
                // Time half of the creation pair. How the integer encodes a time is defined by
                // DatabaseDateTimeSupport, not by this class.
                OnSSET_CreationTimeChanging(value);
                ReportPropertyChanging("SSET_CreationTime");
                _SSET_CreationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_CreationTime");
                OnSSET_CreationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SSET_CreationTime;
        partial void OnSSET_CreationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSSET_CreationTimeChanged();
    
        /// <summary>
        /// Date of modification of setting
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SSET_ModificationDate
        {
            get
            {
                return _SSET_ModificationDate;
            }
            set
            {
                // The ModificationDateTime setter writes this property and SSET_ModificationTime
                // one after the other. Each write raises its own pair of change reports, so one
                // ModificationDateTime assignment produces two tracked column changes plus one
                // interface notification.
                OnSSET_ModificationDateChanging(value);
                ReportPropertyChanging("SSET_ModificationDate");
                _SSET_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_ModificationDate");
                OnSSET_ModificationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SSET_ModificationDate;
        partial void OnSSET_ModificationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSSET_ModificationDateChanged();
    
        /// <summary>
        /// time of modification of setting
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SSET_ModificationTime
        {
            get
            {
                return _SSET_ModificationTime;
            }
            set
            {
                // Time half of the modification pair. Assigning it alone leaves
                // SSET_ModificationDate untouched, so the pair can describe a moment that was
                // never set as a whole.
                OnSSET_ModificationTimeChanging(value);
                ReportPropertyChanging("SSET_ModificationTime");
                _SSET_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_ModificationTime");
                OnSSET_ModificationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SSET_ModificationTime;
        partial void OnSSET_ModificationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSSET_ModificationTimeChanged();
    
        /// <summary>
        /// Sensor settings blob object.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] SSET_SensorObject
        {
            get
            {
                // Byte-array getters return the stored array through
                // StructuralObject.GetValidValue instead of returning the field directly as the
                // scalar getters do.
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_SSET_SensorObject);
            }
            set
            {
                OnSSET_SensorObjectChanging(value);
                ReportPropertyChanging("SSET_SensorObject");
                // The true argument matches IsNullable=true on this blob column. Like the other
                // setters without a check, it reports a change on every assignment.
                _SSET_SensorObject = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SSET_SensorObject");
                OnSSET_SensorObjectChanged();
            }
        }
        /// <summary>
        /// Serialized sensor settings kept as an opaque byte array. Nothing in this class parses
        /// it; it is only stored and passed through the SensorObject wrapper.
        /// </summary>
        private global::System.Byte[] _SSET_SensorObject;
        partial void OnSSET_SensorObjectChanging(global::System.Byte[] value);
        partial void OnSSET_SensorObjectChanged();
    
        /// <summary>
        /// Selected method by user or loaded from SPL
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SSET_MethodNr
        {
            get
            {
                return _SSET_MethodNr;
            }
            set
            {
                // The scalar method number is independent of the METH_Methods navigation property
                // further down. Nothing in this class copies a value between the two.
                OnSSET_MethodNrChanging(value);
                ReportPropertyChanging("SSET_MethodNr");
                _SSET_MethodNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_MethodNr");
                OnSSET_MethodNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SSET_MethodNr;
        partial void OnSSET_MethodNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSSET_MethodNrChanged();
    
        /// <summary>
        /// Selected form by user
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> SSET_FormNr
        {
            get
            {
                return _SSET_FormNr;
            }
            set
            {
                // Nullable form number, exposed unchanged through the FormNr wrapper, which adds a
                // change check.
                OnSSET_FormNrChanging(value);
                ReportPropertyChanging("SSET_FormNr");
                _SSET_FormNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_FormNr");
                OnSSET_FormNrChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _SSET_FormNr;
        partial void OnSSET_FormNrChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnSSET_FormNrChanged();
    
        /// <summary>
        /// All blobbed measurements used for calibration with this setting object
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] SSET_CalibrationMeasurementObject
        {
            get
            {
                // Calibration measurements use the same GetValidValue getter path as the other
                // blobs. The CalibrationMeasurements wrapper hands out this getter's result.
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_SSET_CalibrationMeasurementObject);
            }
            set
            {
                OnSSET_CalibrationMeasurementObjectChanging(value);
                ReportPropertyChanging("SSET_CalibrationMeasurementObject");
                // The true argument matches IsNullable=true. No equality check applies here or in
                // the wrapper above it.
                _SSET_CalibrationMeasurementObject = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SSET_CalibrationMeasurementObject");
                OnSSET_CalibrationMeasurementObjectChanged();
            }
        }
        private global::System.Byte[] _SSET_CalibrationMeasurementObject;
        partial void OnSSET_CalibrationMeasurementObjectChanging(global::System.Byte[] value);
        partial void OnSSET_CalibrationMeasurementObjectChanged();
    
        /// <summary>
        /// True if calibration have been done
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SSET_CalibrationChange
        {
            get
            {
                return _SSET_CalibrationChange;
            }
            set
            {
                // Non-nullable flag with no equality check in this setter. The CalibrationChanged
                // wrapper adds one and exposes the flag under a different name.
                OnSSET_CalibrationChangeChanging(value);
                ReportPropertyChanging("SSET_CalibrationChange");
                _SSET_CalibrationChange = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_CalibrationChange");
                OnSSET_CalibrationChangeChanged();
            }
        }
        private global::System.Boolean _SSET_CalibrationChange;
        partial void OnSSET_CalibrationChangeChanging(global::System.Boolean value);
        partial void OnSSET_CalibrationChangeChanged();
    
        /// <summary>
        /// Set this to true to allow SPL to goto initial position before runing SPL start function
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SSET_UseInitialPosition
        {
            get
            {
                return _SSET_UseInitialPosition;
            }
            set
            {
                // This flag and the SSET_InitialPosition blob are set independently. Nothing here
                // ties the flag being true to the blob holding data.
                OnSSET_UseInitialPositionChanging(value);
                ReportPropertyChanging("SSET_UseInitialPosition");
                _SSET_UseInitialPosition = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_UseInitialPosition");
                OnSSET_UseInitialPositionChanged();
            }
        }
        private global::System.Boolean _SSET_UseInitialPosition;
        partial void OnSSET_UseInitialPositionChanging(global::System.Boolean value);
        partial void OnSSET_UseInitialPositionChanged();
    
        /// <summary>
        /// Object containing information of initial position
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] SSET_InitialPosition
        {
            get
            {
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_SSET_InitialPosition);
            }
            set
            {
                OnSSET_InitialPositionChanging(value);
                ReportPropertyChanging("SSET_InitialPosition");
                // Blob written as-is, with IsNullable=true. Unlike the other blobs, it is not
                // wrapped by any ISPCSensorSetting member in this class.
                _SSET_InitialPosition = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SSET_InitialPosition");
                OnSSET_InitialPositionChanged();
            }
        }
        private global::System.Byte[] _SSET_InitialPosition;
        partial void OnSSET_InitialPositionChanging(global::System.Byte[] value);
        partial void OnSSET_InitialPositionChanged();
    
        /// <summary>
        /// Set this to true to allow SPL to goto unload position after runing SPL end function
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Boolean SSET_UseUnloadPosition
        {
            get
            {
                return _SSET_UseUnloadPosition;
            }
            set
            {
                OnSSET_UseUnloadPositionChanging(value);
                ReportPropertyChanging("SSET_UseUnloadPosition");
                // Like the initial-position flag, it is independent of its data blob,
                // SSET_UnloadPosition. No wrapper exposes it through the interface here.
                _SSET_UseUnloadPosition = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("SSET_UseUnloadPosition");
                OnSSET_UseUnloadPositionChanged();
            }
        }
        private global::System.Boolean _SSET_UseUnloadPosition;
        partial void OnSSET_UseUnloadPositionChanging(global::System.Boolean value);
        partial void OnSSET_UseUnloadPositionChanged();
    
        /// <summary>
        /// Object containing information of unload position
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] SSET_UnloadPosition
        {
            get
            {
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_SSET_UnloadPosition);
            }
            set
            {
                OnSSET_UnloadPositionChanging(value);
                ReportPropertyChanging("SSET_UnloadPosition");
                // Unload position blob, stored with the same nullable SetValidValue path as the
                // initial position blob.
                _SSET_UnloadPosition = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("SSET_UnloadPosition");
                OnSSET_UnloadPositionChanged();
            }
        }
        private global::System.Byte[] _SSET_UnloadPosition;
        partial void OnSSET_UnloadPositionChanging(global::System.Byte[] value);
        partial void OnSSET_UnloadPositionChanged();
    
        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SSET_SensorSetting_METH_Methods", "METH_Methods")]
        public METH_Methods METH_Methods
        {
            get
            {
                // The getter and the setter both work on the same EntityReference, found by
                // relationship name and target role. Assigning a METH_Methods instance here
                // changes the relationship, not the SSET_MethodNr column.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<METH_Methods>("SPCDatabaseModel.FK_SSET_SensorSetting_METH_Methods", "METH_Methods").Value;
            }
            set
            {
                ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<METH_Methods>("SPCDatabaseModel.FK_SSET_SensorSetting_METH_Methods", "METH_Methods").Value = value;
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityReference<METH_Methods> METH_MethodsReference
        {
            get
            {
                // Returns the EntityReference object itself rather than the related entity, for
                // code that works with the reference directly. Browsable(false) hides it from
                // property designers.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<METH_Methods>("SPCDatabaseModel.FK_SSET_SensorSetting_METH_Methods", "METH_Methods");
            }
            set
            {
                // A null assignment is ignored and the existing reference stays in place. Only a
                // non-null reference is passed to InitializeRelatedReference.
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<METH_Methods>("SPCDatabaseModel.FK_SSET_SensorSetting_METH_Methods", "METH_Methods", value);
                }
            }
        }

        #endregion

        #region ISPCSensorSetting implementation

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each wrapper raises
        /// PropertyChanged under its interface name, for example "MethodNr". That comes in addition
        /// to the "SSET_MethodNr" report from the underlying setter. The helper must be called
        /// directly from the property; calling it through another method would report that method's
        /// name instead.
        /// </summary>
        private void OnSPCSensorSettingPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Key exposed under its ISPCSensorSetting name, read and written through
        /// SSET_SensorSettingNr.
        /// </summary>
        public Int32 SensorSettingNr
        {
            get => SSET_SensorSettingNr;
            set
            {
                // The inner key setter already skips equal values, but this outer check also stops
                // the "SensorSettingNr" notification from firing when nothing changed.
                if (SSET_SensorSettingNr != value)
                {
                    SSET_SensorSettingNr = value;
                    OnSPCSensorSettingPropertyChanged();
                }
            }
        }

        public String SensorSerialNr
        {
            get => SSET_SensorSerialNr;
            set
            {
                // C# string != compares content, so an equal string held in a different instance
                // is skipped, and null compared with null is skipped as well.
                if (SSET_SensorSerialNr != value)
                {
                    SSET_SensorSerialNr = value;
                    OnSPCSensorSettingPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read-only: creation time is derived from the two SSET_Creation columns and cannot be set
        /// through this interface member.
        /// </summary>
        public DateTimeOffset CreationDateTime
        {
            get
            {
                // The conversion's return value is discarded and dt is returned as the call left
                // it. Callers of this property therefore cannot tell whether the stored pair
                // converted successfully.
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(SSET_CreationDate, SSET_CreationTime, out DateTimeOffset dt);
                return dt;
            }
        }

        public DateTimeOffset ModificationDateTime
        {
            get
            {
                // The getter reads the stored pair fresh on every call; no combined value is
                // cached in a field.
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(SSET_ModificationDate, SSET_ModificationTime, out DateTimeOffset oldDT);

                return oldDT;
            }
            set
            {
                // The stored pair is converted first so the comparison runs on DateTimeOffset
                // values rather than on the raw integers.
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(SSET_ModificationDate, SSET_ModificationTime, out DateTimeOffset oldDT);

                // DateTimeOffset.Equals compares instants in UTC. For example, 12:00+02:00 and
                // 10:00+00:00 count as equal, so nothing is written even though the offsets
                // differ.
                if (!oldDT.Equals(value))
                {
                    // Splits the incoming value into the nullable integer date and time encoding
                    // used by the database columns.
                    DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out int? dbDate, out int? dbTime);
                    // Date and time are written in two steps, each raising its own column change
                    // reports. Handlers of the per-column events therefore see the new date
                    // alongside the old time between the two writes.
                    SSET_ModificationDate = dbDate;
                    SSET_ModificationTime = dbTime;

                    // The single interface notification comes only after both columns hold the new
                    // values.
                    OnSPCSensorSettingPropertyChanged();
                }
            }
        }

        public Int32? MethodNr
        {
            get => SSET_MethodNr;
            set
            {
                // Nullable != treats null and null as equal and skips them. Null versus 3 differ,
                // so the value is written and both notifications fire.
                if(SSET_MethodNr != value)
                {
                    SSET_MethodNr = value;
                    OnSPCSensorSettingPropertyChanged();
                }
            }
        }

        public Int32? FormNr
        {
            get => SSET_FormNr;
            set
            {
                // Same nullable comparison as MethodNr. The write goes through SSET_FormNr, so its
                // column change reports run as well.
                if (SSET_FormNr != value)
                {
                    SSET_FormNr = value;
                    OnSPCSensorSettingPropertyChanged();
                }
            }
        }

        public Boolean CalibrationChanged
        {
            get => SSET_CalibrationChange; 
            set
            {
                // Maps the interface name CalibrationChanged onto the column property
                // SSET_CalibrationChange. The check skips writes that would not change the flag.
                if(SSET_CalibrationChange != value)
                {
                    SSET_CalibrationChange = value;
                    OnSPCSensorSettingPropertyChanged();
                }
            }
        }

        public Byte[] SensorObject 
        { 
            get => SSET_SensorObject; 
            // There is no equality check for byte arrays. Every assignment, including the same
            // array again, writes the column and raises both kinds of notification.
            set
            {
                SSET_SensorObject = value;
                OnSPCSensorSettingPropertyChanged();
            } 
        }

        public Byte[] CalibrationMeasurements 
        { 
            get => SSET_CalibrationMeasurementObject; 
            // Like SensorObject, this setter always writes and notifies, even when nothing
            // changed. It reads through the SSET_CalibrationMeasurementObject getter.
            set
            {
                SSET_CalibrationMeasurementObject = value;
                OnSPCSensorSettingPropertyChanged();
            } 
        }

        #endregion
    }

    #endregion
    
    #region THIS_TesterSettingHistory
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="THIS_TesterSettingHistory")]
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    public partial class THIS_TesterSettingHistory : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::WELRORA.SharedClasses.ISPCTesterHistory
    {
    	#region Factory Method

        /// <summary>
        /// Create a new THIS_TesterSettingHistory object.
        /// </summary>
        /// <param name="tHIS_TesterHistoryNr">Initial value of the THIS_TesterHistoryNr property.</param>
        /// <param name="tHIS_TesterSettingNr">Initial value of the THIS_TesterSettingNr property.</param>
        /// <param name="tHIS_TesterSerialNr">Initial value of the THIS_TesterSerialNr property.</param>
        public static THIS_TesterSettingHistory CreateTHIS_TesterSettingHistory(global::System.Int32 tHIS_TesterHistoryNr, global::System.Int32 tHIS_TesterSettingNr, global::System.String tHIS_TesterSerialNr)
        {
            // The factory sets the key, the setting number and the serial number, which are the
            // three non-nullable columns. Description, location, code, the tester blob and the
            // modification pair stay null.
            return new THIS_TesterSettingHistory
            {
                THIS_TesterHistoryNr = tHIS_TesterHistoryNr,
                THIS_TesterSettingNr = tHIS_TesterSettingNr,
                THIS_TesterSerialNr = tHIS_TesterSerialNr,
            };
        }

        #endregion

        #region Primitive Properties

        /// <summary>
        /// Entity key of the history row. This property has no documentation summary, unlike the
        /// other mapped properties.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 THIS_TesterHistoryNr
        {
            get
            {
                return _THIS_TesterHistoryNr;
            }
            set
            {
                // Same key pattern as the sensor setting: equal values are skipped, so reassigning
                // the current key raises no hooks and reports no change.
                if (_THIS_TesterHistoryNr != value)
                {
                    OnTHIS_TesterHistoryNrChanging(value);
                    ReportPropertyChanging("THIS_TesterHistoryNr");
                    _THIS_TesterHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("THIS_TesterHistoryNr");
                    OnTHIS_TesterHistoryNrChanged();
                }
            }
        }
        private global::System.Int32 _THIS_TesterHistoryNr;
        partial void OnTHIS_TesterHistoryNrChanging(global::System.Int32 value);
        partial void OnTHIS_TesterHistoryNrChanged();
    
        /// <summary>
        /// Required setting number, with no equality check in its setter. The ISPCTesterHistory
        /// members shown here do not expose it.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 THIS_TesterSettingNr
        {
            get
            {
                return _THIS_TesterSettingNr;
            }
            set
            {
                OnTHIS_TesterSettingNrChanging(value);
                ReportPropertyChanging("THIS_TesterSettingNr");
                _THIS_TesterSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_TesterSettingNr");
                OnTHIS_TesterSettingNrChanged();
            }
        }
        private global::System.Int32 _THIS_TesterSettingNr;
        partial void OnTHIS_TesterSettingNrChanging(global::System.Int32 value);
        partial void OnTHIS_TesterSettingNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String THIS_TesterSerialNr
        {
            get
            {
                return _THIS_TesterSerialNr;
            }
            set
            {
                OnTHIS_TesterSerialNrChanging(value);
                ReportPropertyChanging("THIS_TesterSerialNr");
                // The false argument matches IsNullable=false, so this serial number is the one
                // required string of the history row.
                _THIS_TesterSerialNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("THIS_TesterSerialNr");
                OnTHIS_TesterSerialNrChanged();
            }
        }
        private global::System.String _THIS_TesterSerialNr;
        partial void OnTHIS_TesterSerialNrChanging(global::System.String value);
        partial void OnTHIS_TesterSerialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] THIS_TesterObject
        {
            get
            {
                // The tester blob getter uses GetValidValue; TesterSetting returns this getter's
                // result.
                return global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.GetValidValue(_THIS_TesterObject);
            }
            set
            {
                OnTHIS_TesterObjectChanging(value);
                ReportPropertyChanging("THIS_TesterObject");
                _THIS_TesterObject = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("THIS_TesterObject");
                OnTHIS_TesterObjectChanged();
            }
        }
        private global::System.Byte[] _THIS_TesterObject;
        partial void OnTHIS_TesterObjectChanging(global::System.Byte[] value);
        partial void OnTHIS_TesterObjectChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> THIS_ModificationDate
        {
            get
            {
                return _THIS_ModificationDate;
            }
            set
            {
                OnTHIS_ModificationDateChanging(value);
                ReportPropertyChanging("THIS_ModificationDate");
                // Modification date half, read together with THIS_ModificationTime by
                // ModificationDateTime. No setter combines the two in this class.
                _THIS_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_ModificationDate");
                OnTHIS_ModificationDateChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _THIS_ModificationDate;
        partial void OnTHIS_ModificationDateChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnTHIS_ModificationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Int32> THIS_ModificationTime
        {
            get
            {
                return _THIS_ModificationTime;
            }
            set
            {
                OnTHIS_ModificationTimeChanging(value);
                ReportPropertyChanging("THIS_ModificationTime");
                // Modification time half. Its encoding is whatever DatabaseDateTimeSupport expects
                // for the pair.
                _THIS_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                ReportPropertyChanged("THIS_ModificationTime");
                OnTHIS_ModificationTimeChanged();
            }
        }
        private global::System.Nullable<global::System.Int32> _THIS_ModificationTime;
        partial void OnTHIS_ModificationTimeChanging(global::System.Nullable<global::System.Int32> value);
        partial void OnTHIS_ModificationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String THIS_TesterDescription
        {
            get
            {
                return _THIS_TesterDescription;
            }
            set
            {
                OnTHIS_TesterDescriptionChanging(value);
                ReportPropertyChanging("THIS_TesterDescription");
                // Optional description, with true matching IsNullable=true. Description returns it
                // without changes.
                _THIS_TesterDescription = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("THIS_TesterDescription");
                OnTHIS_TesterDescriptionChanged();
            }
        }
        private global::System.String _THIS_TesterDescription;
        partial void OnTHIS_TesterDescriptionChanging(global::System.String value);
        partial void OnTHIS_TesterDescriptionChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String THIS_TesterLocation
        {
            get
            {
                return _THIS_TesterLocation;
            }
            set
            {
                OnTHIS_TesterLocationChanging(value);
                ReportPropertyChanging("THIS_TesterLocation");
                // Optional location, stored like the description and returned as-is by Location.
                _THIS_TesterLocation = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("THIS_TesterLocation");
                OnTHIS_TesterLocationChanged();
            }
        }
        private global::System.String _THIS_TesterLocation;
        partial void OnTHIS_TesterLocationChanging(global::System.String value);
        partial void OnTHIS_TesterLocationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String THIS_TesterCode
        {
            get
            {
                return _THIS_TesterCode;
            }
            set
            {
                OnTHIS_TesterCodeChanging(value);
                ReportPropertyChanging("THIS_TesterCode");
                // Optional code, returned as-is by Code.
                _THIS_TesterCode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("THIS_TesterCode");
                OnTHIS_TesterCodeChanged();
            }
        }
        private global::System.String _THIS_TesterCode;
        partial void OnTHIS_TesterCodeChanging(global::System.String value);
        partial void OnTHIS_TesterCodeChanged();

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_THIS_TesterHistory", "MEAS_Measurements")]
        public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<MEAS_Measurements> MEAS_Measurements
        {
            get
            {
                // Returns the related MEAS_Measurements as an EntityCollection found by
                // relationship name and role. Adding items to or removing items from that
                // collection changes relationships, not columns of this row.
                return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_THIS_TesterHistory", "MEAS_Measurements");
            }
            set
            {
                // As with the sensor setting reference, a null assignment is ignored and only a
                // non-null collection initializes the relationship.
                if ((value != null))
                {
                    ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_THIS_TesterHistory", "MEAS_Measurements", value);
                }
            }
        }

        #endregion

        #region ISPCTesterHistory implementation

        /// <summary>
        /// HistoryNr returns the key THIS_TesterHistoryNr, so each history row reports its own
        /// HistoryNr through ISPCTesterHistory.
        /// </summary>
        public Int32 HistoryNr { get { return THIS_TesterHistoryNr; } }
        
        /// <summary>
        /// Every ISPCTesterHistory member here is read-only, so changes to a history row go through
        /// the THIS_ properties directly.
        /// </summary>
        public String SerialNr { get { return THIS_TesterSerialNr; } }

        public DateTimeOffset ModificationDateTime
        {
            get
            {
                // Same conversion as in the sensor setting: the return value is dropped and dt is
                // returned as left by the call.
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(THIS_ModificationDate, THIS_ModificationTime, out DateTimeOffset dt);
                return dt;
            }
        }

        /// <summary>
        /// Description, Location and Code pass the optional string columns through unchanged,
        /// including null.
        /// </summary>
        public String Description { get { return THIS_TesterDescription; } }

        public String Location { get { return THIS_TesterLocation; } }

        public String Code { get { return THIS_TesterCode; } }

        /// <summary>
        /// Returns the tester blob through the THIS_TesterObject getter, so it takes the same
        /// GetValidValue path as the entity property.
        /// </summary>
        public Byte[] TesterSetting { get { return THIS_TesterObject; } }

        #endregion
    }

    #endregion
    
    #endregion
}
