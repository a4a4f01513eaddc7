/*
 * Maps one row of SPCDatabaseModel's QUER_Queries entity, keyed by QUER_QueryNr, and implements
 * ISPCQuery by wrapping those columns in properties with friendlier types. The generated column
 * setters report to the Entity Framework change tracker. The ISPCQuery setters write through them
 * and then raise PropertyChanged again under their own member name via OnSPCQueryPropertyChanged.
 * The creation and modification moments are each stored as two nullable Int32 columns, and
 * DatabaseDateTimeSupport converts between that pair and a DateTimeOffset in both directions.
 * Through the interface the creation moment is read-only, while the modification moment can be
 * set.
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
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="QUER_Queries")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class QUER_Queries : EntityObject, ISPCQuery
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new QUER_Queries object.
        /// </summary>
        public static QUER_Queries CreateQUER_Queries(global::System.Int32 qUER_QueryNr, global::System.String qUER_QueryName, global::System.Boolean qUER_UserUnitSettings)
        {
            // The factory fills only the three non-nullable columns. The date and time integers,
            // the stored query bytes, the unit settings and the report name all stay null.
            QUER_Queries qUER_Queries = new QUER_Queries();
            qUER_Queries.QUER_QueryNr = qUER_QueryNr;
            qUER_Queries.QUER_QueryName = qUER_QueryName;
            qUER_Queries.QUER_UserUnitSettings = qUER_UserUnitSettings;
            return qUER_Queries;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 QUER_QueryNr
        {
            get
            {
                return _QUER_QueryNr;
            }
            set
            {
                // With this key guard, an unchanged query number produces no hooks and no tracker
                // report. A changed one on an attached entity is rejected by the change tracker.
                if (_QUER_QueryNr != value)
                {
                    OnQUER_QueryNrChanging(value);
                    ReportPropertyChanging("QUER_QueryNr");
                    _QUER_QueryNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("QUER_QueryNr");
                    OnQUER_QueryNrChanged();
                }
            }
        }
        private global::System.Int32 _QUER_QueryNr;
        partial void OnQUER_QueryNrChanging(global::System.Int32 value);
        partial void OnQUER_QueryNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String QUER_QueryName
        {
            get
            {
                return _QUER_QueryName;
            }
            set
            {
                // Unlike the key setter, this one has no equality guard, so every assignment
                // reports a change; the Name wrapper adds the guard.
                OnQUER_QueryNameChanging(value);
                ReportPropertyChanging("QUER_QueryName");
                // The false argument marks the name as required, so a null name throws here after
                // ReportPropertyChanging has already run.
                _QUER_QueryName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("QUER_QueryName");
                OnQUER_QueryNameChanged();
            }
        }
        private global::System.String _QUER_QueryName;
        partial void OnQUER_QueryNameChanging(global::System.String value);
        partial void OnQUER_QueryNameChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> QUER_CreationDate
        {
            get
            {
                return _QUER_CreationDate;
            }
            set
            {
                OnQUER_CreationDateChanging(value);
                ReportPropertyChanging("QUER_CreationDate");
                // The date and the time live in separate integer columns that only
                // DatabaseDateTimeSupport interprets. ModificationDateTime writes its pair
                // together so the two stay consistent.
                _QUER_CreationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("QUER_CreationDate");
                OnQUER_CreationDateChanged();
            }
        }
        private Nullable<global::System.Int32> _QUER_CreationDate;
        partial void OnQUER_CreationDateChanging(Nullable<global::System.Int32> value);
        partial void OnQUER_CreationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> QUER_CreationTime
        {
            get
            {
                return _QUER_CreationTime;
            }
            set
            {
                OnQUER_CreationTimeChanging(value);
                ReportPropertyChanging("QUER_CreationTime");
                _QUER_CreationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("QUER_CreationTime");
                OnQUER_CreationTimeChanged();
            }
        }
        private Nullable<global::System.Int32> _QUER_CreationTime;
        partial void OnQUER_CreationTimeChanging(Nullable<global::System.Int32> value);
        partial void OnQUER_CreationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> QUER_ModificationDate
        {
            get
            {
                return _QUER_ModificationDate;
            }
            set
            {
                OnQUER_ModificationDateChanging(value);
                ReportPropertyChanging("QUER_ModificationDate");
                _QUER_ModificationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("QUER_ModificationDate");
                OnQUER_ModificationDateChanged();
            }
        }
        private Nullable<global::System.Int32> _QUER_ModificationDate;
        partial void OnQUER_ModificationDateChanging(Nullable<global::System.Int32> value);
        partial void OnQUER_ModificationDateChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> QUER_ModificationTime
        {
            get
            {
                return _QUER_ModificationTime;
            }
            set
            {
                OnQUER_ModificationTimeChanging(value);
                ReportPropertyChanging("QUER_ModificationTime");
                _QUER_ModificationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("QUER_ModificationTime");
                OnQUER_ModificationTimeChanged();
            }
        }
        private Nullable<global::System.Int32> _QUER_ModificationTime;
        partial void OnQUER_ModificationTimeChanging(Nullable<global::System.Int32> value);
        partial void OnQUER_ModificationTimeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] QUER_Query
        {
            get
            {
                // The byte array holds the query as stored; this class never inspects its
                // contents, and StoredQuery passes it through.
                return StructuralObject.GetValidValue(_QUER_Query);
            }
            set
            {
                OnQUER_QueryChanging(value);
                ReportPropertyChanging("QUER_Query");
                // The true argument allows null, so a query can be cleared by assigning null.
                _QUER_Query = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("QUER_Query");
                OnQUER_QueryChanged();
            }
        }
        private global::System.Byte[] _QUER_Query;
        partial void OnQUER_QueryChanging(global::System.Byte[] value);
        partial void OnQUER_QueryChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean QUER_UserUnitSettings
        {
            get
            {
                return _QUER_UserUnitSettings;
            }
            set
            {
                // This Boolean setter is unguarded; UseCurrentUsersUnitSettings adds the equality
                // check before calling it.
                OnQUER_UserUnitSettingsChanging(value);
                ReportPropertyChanging("QUER_UserUnitSettings");
                _QUER_UserUnitSettings = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("QUER_UserUnitSettings");
                OnQUER_UserUnitSettingsChanged();
            }
        }
        private global::System.Boolean _QUER_UserUnitSettings;
        partial void OnQUER_UserUnitSettingsChanging(global::System.Boolean value);
        partial void OnQUER_UserUnitSettingsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] QUER_UnitSettings
        {
            get
            {
                return StructuralObject.GetValidValue(_QUER_UnitSettings);
            }
            set
            {
                OnQUER_UnitSettingsChanging(value);
                ReportPropertyChanging("QUER_UnitSettings");
                // The unit settings are nullable and unguarded, so every assignment, even of the
                // same array, marks the column as modified.
                _QUER_UnitSettings = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("QUER_UnitSettings");
                OnQUER_UnitSettingsChanged();
            }
        }
        private global::System.Byte[] _QUER_UnitSettings;
        partial void OnQUER_UnitSettingsChanging(global::System.Byte[] value);
        partial void OnQUER_UnitSettingsChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String QUER_ReportName
        {
            get
            {
                return _QUER_ReportName;
            }
            set
            {
                OnQUER_ReportNameChanging(value);
                ReportPropertyChanging("QUER_ReportName");
                // The true argument lets the report name be null, unlike QUER_QueryName.
                _QUER_ReportName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("QUER_ReportName");
                OnQUER_ReportNameChanged();
            }
        }
        private global::System.String _QUER_ReportName;
        partial void OnQUER_ReportNameChanging(global::System.String value);
        partial void OnQUER_ReportNameChanged();

        #endregion

        #region ISPCQueryProperties
        /// <summary>
        /// [CallerMemberName] fills in the calling property's name, so a call from the QueryNr
        /// setter raises PropertyChanged for "QueryNr". OnPropertyChanged comes from the
        /// EntityObject base and only raises the event; it does not report to the change tracker.
        /// </summary>
        private void OnSPCQueryPropertyChanged([CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }
        public int QueryNr
        {
            get { return QUER_QueryNr; }
            set
            {
                // The guard means an unchanged value raises nothing. A changed value produces two
                // PropertyChanged events: "QUER_QueryNr" from the column setter, then "QueryNr"
                // from this one.
                if (QUER_QueryNr != value)
                {
                    QUER_QueryNr = value;
                    OnSPCQueryPropertyChanged();
                }
            }
        }

        public string Name
        {
            get { return QUER_QueryName; }
            set
            {
                // This is the same guard and double notification as QueryNr. Assigning null when a
                // name is set passes the guard, and the column setter then throws.
                if(QUER_QueryName != value)
                {
                    QUER_QueryName = value;
                    OnSPCQueryPropertyChanged();
                }
            }
        }

        public DateTime CreationDate
        {
            // The date is recomputed from CreationDateTime on every read. DateTimeOffset.Date
            // returns the date part with a zero time of day.
            get { return CreationDateTime.Date; }
        }

        public TimeSpan CreationTime
        {
            // The time of day comes from the same conversion. No change notification exists for it
            // because the interface exposes no setter for the creation moment.
            get { return CreationDateTime.TimeOfDay; }
        }

        public DateTimeOffset CreationDateTime
        {
            get
            {
                // Each read converts the two nullable integer columns afresh. What a null date or
                // time becomes is decided entirely by DatabaseDateTimeSupport.
                DateTimeOffset outOffset;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(QUER_CreationDate, QUER_CreationTime, out outOffset);
                return outOffset;
            }
        }

        public DateTime ModificationDate
        {
            // Like CreationDate, the modification date is derived on every read, here from
            // ModificationDateTime.
            get { return ModificationDateTime.Date; }
        }

        public TimeSpan ModificationTime
        {
            get { return ModificationDateTime.TimeOfDay; }
        }

        public DateTimeOffset ModificationDateTime
        {
            get
            {
                DateTimeOffset outOffset;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(QUER_ModificationDate, QUER_ModificationTime, out outOffset);
                return outOffset;
            }

            set
            {
                // The current moment is rebuilt from the columns so that assigning an equal moment
                // changes nothing. DateTimeOffset.Equals compares instants, so 12:00 +01:00 equals
                // 11:00 +00:00, and such an assignment is skipped without rewriting the columns.
                DateTimeOffset currentModificationDateTime;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(QUER_ModificationDate, QUER_ModificationTime, out currentModificationDateTime);
                if(!currentModificationDateTime.Equals(value))
                {
                    int? dbDate;
                    int? dbTime;
                    // The new value is converted to the integer pair, and the date is written
                    // before the time. Each column setter reports its own change to the tracker.
                    DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out dbDate, out dbTime);
                    QUER_ModificationDate = dbDate;
                    QUER_ModificationTime = dbTime;
                    // Three notifications follow: "ModificationDateTime" from the caller name,
                    // then the two derived properties, because both are computed from the columns
                    // just written.
                    OnSPCQueryPropertyChanged();
                    OnSPCQueryPropertyChanged("ModificationDate");
                    OnSPCQueryPropertyChanged("ModificationTime");
                }
            }
        }

        public bool UseCurrentUsersUnitSettings
        {
            get { return QUER_UserUnitSettings; }
            set
            {
                // This guard avoids both notifications when the flag already holds the requested
                // value.
                if(QUER_UserUnitSettings != value)
                {
                    QUER_UserUnitSettings = value;
                    OnSPCQueryPropertyChanged();
                }
            }
        }

        public byte[] UnitSettings
        {
            get { return QUER_UnitSettings; }
            set
            {
                // There is no equality guard here. Any assignment, even of the same array, writes
                // the column and raises both the column and the interface notifications.
                QUER_UnitSettings = value;
                OnSPCQueryPropertyChanged();
            }
        }

        public string ReportName
        {
            // This reads the backing field directly, which holds the same value the
            // QUER_ReportName getter returns. The setter goes through QUER_ReportName so the
            // change tracker is informed.
            get { return _QUER_ReportName; }
            set
            {
                if(QUER_ReportName != value)
                {
                    QUER_ReportName = value;
                    OnSPCQueryPropertyChanged();
                }
            }
        }

        public byte[] StoredQuery 
        {
            get { return QUER_Query; }
            set
            {
                // Like UnitSettings, this setter is unguarded, so each assignment marks QUER_Query
                // modified and raises "StoredQuery".
                QUER_Query = value;
                OnSPCQueryPropertyChanged();
            }
        }
        #endregion
    }
}
