#pragma warning disable 1591

namespace WELRORA.SPCDatabase
{
    using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using WELRORA.SharedClasses;
    
    /// <summary>
    /// There are no comments for SPCDatabaseModel.UHIS_UserHistory in the schema.
    /// </summary>
    /// <KeyProperties>
    /// UHIS_UserHistoryNr
    /// </KeyProperties>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="UHIS_UserHistory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class UHIS_UserHistory : EntityObject, ISPCUserHistory
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new UHIS_UserHistory object.
        /// </summary>
        /// <param name="uHIS_UserHistoryNr">Initial value of the UHIS_UserHistoryNr property.</param>
        /// <param name="uHIS_UserNr">Initial value of the UHIS_UserNr property.</param>
        /// <param name="uHIS_UserName">Initial value of the UHIS_UserName property.</param>
        public static UHIS_UserHistory CreateUHIS_UserHistory(global::System.Int32 uHIS_UserHistoryNr, global::System.Int32 uHIS_UserNr, global::System.String uHIS_UserName)
        {
            UHIS_UserHistory uHIS_UserHistory = new UHIS_UserHistory();
            uHIS_UserHistory.UHIS_UserHistoryNr = uHIS_UserHistoryNr;
            uHIS_UserHistory.UHIS_UserNr = uHIS_UserNr;
            uHIS_UserHistory.UHIS_UserName = uHIS_UserName;
            return uHIS_UserHistory;
        }
        #endregion
        #region Simple Properties
        
        /// <summary>
        /// There are no comments for UHIS_UserHistoryNr in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 UHIS_UserHistoryNr
        {
            get
            {
                return _UHIS_UserHistoryNr;
            }
            set
            {
                if (_UHIS_UserHistoryNr != value)
                {
                    OnUHIS_UserHistoryNrChanging(value);
                    ReportPropertyChanging("UHIS_UserHistoryNr");
                    _UHIS_UserHistoryNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("UHIS_UserHistoryNr");
                    OnUHIS_UserHistoryNrChanged();
                }
            }
        }
        private global::System.Int32 _UHIS_UserHistoryNr;
        partial void OnUHIS_UserHistoryNrChanging(global::System.Int32 value);
        partial void OnUHIS_UserHistoryNrChanged();
        
        /// <summary>
        /// There are no comments for UHIS_UserNr in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 UHIS_UserNr
        {
            get
            {
                return _UHIS_UserNr;
            }
            set
            {
                OnUHIS_UserNrChanging(value);
                ReportPropertyChanging("UHIS_UserNr");
                _UHIS_UserNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_UserNr");
                OnUHIS_UserNrChanged();
            }
        }
        private global::System.Int32 _UHIS_UserNr;
        partial void OnUHIS_UserNrChanging(global::System.Int32 value);
        partial void OnUHIS_UserNrChanged();
        
        /// <summary>
        /// There are no comments for UHIS_UserName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String UHIS_UserName
        {
            get
            {
                return _UHIS_UserName;
            }
            set
            {
                OnUHIS_UserNameChanging(value);
                ReportPropertyChanging("UHIS_UserName");
                _UHIS_UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("UHIS_UserName");
                OnUHIS_UserNameChanged();
            }
        }
        private global::System.String _UHIS_UserName;
        partial void OnUHIS_UserNameChanging(global::System.String value);
        partial void OnUHIS_UserNameChanged();
        
        /// <summary>
        /// There are no comments for UHIS_UserGroupName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String UHIS_UserGroupName
        {
            get
            {
                return _UHIS_UserGroupName;
            }
            set
            {
                OnUHIS_UserGroupNameChanging(value);
                ReportPropertyChanging("UHIS_UserGroupName");
                _UHIS_UserGroupName = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UHIS_UserGroupName");
                OnUHIS_UserGroupNameChanged();
            }
        }
        private global::System.String _UHIS_UserGroupName;
        partial void OnUHIS_UserGroupNameChanging(global::System.String value);
        partial void OnUHIS_UserGroupNameChanged();
        
        /// <summary>
        /// There are no comments for UHIS_ModificationDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> UHIS_ModificationDate
        {
            get
            {
                return _UHIS_ModificationDate;
            }
            set
            {
                OnUHIS_ModificationDateChanging(value);
                ReportPropertyChanging("UHIS_ModificationDate");
                _UHIS_ModificationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_ModificationDate");
                OnUHIS_ModificationDateChanged();
            }
        }
        private Nullable<global::System.Int32> _UHIS_ModificationDate;
        partial void OnUHIS_ModificationDateChanging(Nullable<global::System.Int32> value);
        partial void OnUHIS_ModificationDateChanged();
        
        /// <summary>
        /// There are no comments for UHIS_ModificationTime in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> UHIS_ModificationTime
        {
            get
            {
                return _UHIS_ModificationTime;
            }
            set
            {
                OnUHIS_ModificationTimeChanging(value);
                ReportPropertyChanging("UHIS_ModificationTime");
                _UHIS_ModificationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_ModificationTime");
                OnUHIS_ModificationTimeChanged();
            }
        }
        private Nullable<global::System.Int32> _UHIS_ModificationTime;
        partial void OnUHIS_ModificationTimeChanging(Nullable<global::System.Int32> value);
        partial void OnUHIS_ModificationTimeChanged();
        
        /// <summary>
        /// There are no comments for UHIS_UserSettings in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] UHIS_UserSettings
        {
            get
            {
                return StructuralObject.GetValidValue(_UHIS_UserSettings);
            }
            set
            {
                OnUHIS_UserSettingsChanging(value);
                ReportPropertyChanging("UHIS_UserSettings");
                _UHIS_UserSettings = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UHIS_UserSettings");
                OnUHIS_UserSettingsChanged();
            }
        }
        private global::System.Byte[] _UHIS_UserSettings;
        partial void OnUHIS_UserSettingsChanging(global::System.Byte[] value);
        partial void OnUHIS_UserSettingsChanged();
        
        /// <summary>
        /// There are no comments for UHIS_Authorisations in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] UHIS_Authorisations
        {
            get
            {
                return StructuralObject.GetValidValue(_UHIS_Authorisations);
            }
            set
            {
                OnUHIS_AuthorisationsChanging(value);
                ReportPropertyChanging("UHIS_Authorisations");
                _UHIS_Authorisations = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UHIS_Authorisations");
                OnUHIS_AuthorisationsChanged();
            }
        }
        private global::System.Byte[] _UHIS_Authorisations;
        partial void OnUHIS_AuthorisationsChanging(global::System.Byte[] value);
        partial void OnUHIS_AuthorisationsChanged();
        
        /// <summary>
        /// There are no comments for UHIS_Password in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String UHIS_Password
        {
            get
            {
                return _UHIS_Password;
            }
            set
            {
                OnUHIS_PasswordChanging(value);
                ReportPropertyChanging("UHIS_Password");
                _UHIS_Password = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("UHIS_Password");
                OnUHIS_PasswordChanged();
            }
        }
        private global::System.String _UHIS_Password;
        partial void OnUHIS_PasswordChanging(global::System.String value);
        partial void OnUHIS_PasswordChanged();
        
        /// <summary>
        /// There are no comments for UHIS_MainMenu in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> UHIS_MainMenu
        {
            get
            {
                return _UHIS_MainMenu;
            }
            set
            {
                OnUHIS_MainMenuChanging(value);
                ReportPropertyChanging("UHIS_MainMenu");
                _UHIS_MainMenu = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("UHIS_MainMenu");
                OnUHIS_MainMenuChanged();
            }
        }
        private Nullable<global::System.Int32> _UHIS_MainMenu;
        partial void OnUHIS_MainMenuChanging(Nullable<global::System.Int32> value);
        partial void OnUHIS_MainMenuChanged();
        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// There are no comments for MEAS_Measurements in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_UHIS_UserHistory", "MEAS_Measurements")]
        public EntityCollection<MEAS_Measurements> MEAS_Measurements
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_UHIS_UserHistory", "MEAS_Measurements");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_UHIS_UserHistory", "MEAS_Measurements", value);
                }
            }
        }
        
        /// <summary>
        /// There are no comments for SAMP_Samples in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_UHIS_UserHistory", "SAMP_Samples")]
        public EntityCollection<SAMP_Samples> SAMP_Samples
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_UHIS_UserHistory", "SAMP_Samples");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_UHIS_UserHistory", "SAMP_Samples", value);
                }
            }
        }
        
        /// <summary>
        /// There are no comments for USER_Users in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_UHIS_UseNr_USER_UserNr", "USER_Users")]
        public USER_Users USER_Users
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<USER_Users>("SPCDatabaseModel.FK_UHIS_UseNr_USER_UserNr", "USER_Users").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<USER_Users>("SPCDatabaseModel.FK_UHIS_UseNr_USER_UserNr", "USER_Users").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for USER_Users in the schema.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<USER_Users> USER_UsersReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<USER_Users>("SPCDatabaseModel.FK_UHIS_UseNr_USER_UserNr", "USER_Users");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<USER_Users>("SPCDatabaseModel.FK_UHIS_UseNr_USER_UserNr", "USER_Users", value);
                }
            }
        }

        #endregion
        #region ISPCUserHistory properties
        public int HistoryNr { get { return UHIS_UserHistoryNr; } }
        public int UserNr { get { return UHIS_UserNr; } }
        public string UserName { get { return UHIS_UserName; } }
        public string UserGroupName { get { return UHIS_UserGroupName; } }
        public System.DateTimeOffset ModificationDateTime
        {
            get
            {
                System.DateTimeOffset value;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(UHIS_ModificationDate, UHIS_ModificationTime, out value);
                return value;
            }
        }
        public byte[] UserSettings { get { return UHIS_UserSettings; } }
        public byte[] Authorisations { get { return _UHIS_Authorisations; } }
        #endregion
    }
    
    /// <summary>
    /// There are no comments for SPCDatabaseModel.USER_Users in the schema.
    /// </summary>
    /// <KeyProperties>
    /// USER_UserNr
    /// </KeyProperties>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="USER_Users")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class USER_Users : EntityObject, ISPCUsers
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new USER_Users object.
        /// </summary>
        /// <param name="uSER_UserNr">Initial value of the USER_UserNr property.</param>
        /// <param name="uSER_UserName">Initial value of the USER_UserName property.</param>
        public static USER_Users CreateUSER_Users(global::System.Int32 uSER_UserNr, global::System.String uSER_UserName)
        {
            USER_Users uSER_Users = new USER_Users();
            uSER_Users.USER_UserNr = uSER_UserNr;
            uSER_Users.USER_UserName = uSER_UserName;
            return uSER_Users;
        }
        #endregion
        #region Simple Properties
        
        /// <summary>
        /// There are no comments for USER_UserNr in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 USER_UserNr
        {
            get
            {
                return _USER_UserNr;
            }
            set
            {
                if (_USER_UserNr != value)
                {
                    OnUSER_UserNrChanging(value);
                    ReportPropertyChanging("USER_UserNr");
                    _USER_UserNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("USER_UserNr");
                    OnUSER_UserNrChanged();
                }
            }
        }
        private global::System.Int32 _USER_UserNr;
        partial void OnUSER_UserNrChanging(global::System.Int32 value);
        partial void OnUSER_UserNrChanged();
        
        /// <summary>
        /// There are no comments for USER_UserGroupNr in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Byte> USER_UserGroupNr
        {
            get
            {
                return _USER_UserGroupNr;
            }
            set
            {
                OnUSER_UserGroupNrChanging(value);
                ReportPropertyChanging("USER_UserGroupNr");
                _USER_UserGroupNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("USER_UserGroupNr");
                OnUSER_UserGroupNrChanged();
            }
        }
        private Nullable<global::System.Byte> _USER_UserGroupNr;
        partial void OnUSER_UserGroupNrChanging(Nullable<global::System.Byte> value);
        partial void OnUSER_UserGroupNrChanged();
        
        /// <summary>
        /// There are no comments for USER_UserName in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String USER_UserName
        {
            get
            {
                return _USER_UserName;
            }
            set
            {
                OnUSER_UserNameChanging(value);
                ReportPropertyChanging("USER_UserName");
                _USER_UserName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("USER_UserName");
                OnUSER_UserNameChanged();
            }
        }
        private global::System.String _USER_UserName;
        partial void OnUSER_UserNameChanging(global::System.String value);
        partial void OnUSER_UserNameChanged();
        
        /// <summary>
        /// There are no comments for USER_CreationDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> USER_CreationDate
        {
            get
            {
                return _USER_CreationDate;
            }
            set
            {
                OnUSER_CreationDateChanging(value);
                ReportPropertyChanging("USER_CreationDate");
                _USER_CreationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("USER_CreationDate");
                OnUSER_CreationDateChanged();
            }
        }
        private Nullable<global::System.Int32> _USER_CreationDate;
        partial void OnUSER_CreationDateChanging(Nullable<global::System.Int32> value);
        partial void OnUSER_CreationDateChanged();
        
        /// <summary>
        /// There are no comments for USER_CreationTime in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> USER_CreationTime
        {
            get
            {
                return _USER_CreationTime;
            }
            set
            {
                OnUSER_CreationTimeChanging(value);
                ReportPropertyChanging("USER_CreationTime");
                _USER_CreationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("USER_CreationTime");
                OnUSER_CreationTimeChanged();
            }
        }
        private Nullable<global::System.Int32> _USER_CreationTime;
        partial void OnUSER_CreationTimeChanging(Nullable<global::System.Int32> value);
        partial void OnUSER_CreationTimeChanged();
        
        /// <summary>
        /// There are no comments for USER_ModificationDate in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> USER_ModificationDate
        {
            get
            {
                return _USER_ModificationDate;
            }
            set
            {
                OnUSER_ModificationDateChanging(value);
                ReportPropertyChanging("USER_ModificationDate");
                _USER_ModificationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("USER_ModificationDate");
                OnUSER_ModificationDateChanged();
            }
        }
        private Nullable<global::System.Int32> _USER_ModificationDate;
        partial void OnUSER_ModificationDateChanging(Nullable<global::System.Int32> value);
        partial void OnUSER_ModificationDateChanged();
        
        /// <summary>
        /// There are no comments for USER_ModificationTime in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> USER_ModificationTime
        {
            get
            {
                return _USER_ModificationTime;
            }
            set
            {
                OnUSER_ModificationTimeChanging(value);
                ReportPropertyChanging("USER_ModificationTime");
                _USER_ModificationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("USER_ModificationTime");
                OnUSER_ModificationTimeChanged();
            }
        }
        private Nullable<global::System.Int32> _USER_ModificationTime;
        partial void OnUSER_ModificationTimeChanging(Nullable<global::System.Int32> value);
        partial void OnUSER_ModificationTimeChanged();
        
        /// <summary>
        /// There are no comments for USER_UserSettings in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.Byte[] USER_UserSettings
        {
            get
            {
                return StructuralObject.GetValidValue(_USER_UserSettings);
            }
            set
            {
                OnUSER_UserSettingsChanging(value);
                ReportPropertyChanging("USER_UserSettings");
                _USER_UserSettings = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("USER_UserSettings");
                OnUSER_UserSettingsChanged();
            }
        }
        private global::System.Byte[] _USER_UserSettings;
        partial void OnUSER_UserSettingsChanging(global::System.Byte[] value);
        partial void OnUSER_UserSettingsChanged();
        
        /// <summary>
        /// There are no comments for USER_Password in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String USER_Password
        {
            get
            {
                return _USER_Password;
            }
            set
            {
                OnUSER_PasswordChanging(value);
                ReportPropertyChanging("USER_Password");
                _USER_Password = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("USER_Password");
                OnUSER_PasswordChanged();
            }
        }
        private global::System.String _USER_Password;
        partial void OnUSER_PasswordChanging(global::System.String value);
        partial void OnUSER_PasswordChanged();
        
        /// <summary>
        /// There are no comments for USER_MainMenu in the schema.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> USER_MainMenu
        {
            get
            {
                return _USER_MainMenu;
            }
            set
            {
                OnUSER_MainMenuChanging(value);
                ReportPropertyChanging("USER_MainMenu");
                _USER_MainMenu = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("USER_MainMenu");
                OnUSER_MainMenuChanged();
            }
        }
        private Nullable<global::System.Int32> _USER_MainMenu;
        partial void OnUSER_MainMenuChanging(Nullable<global::System.Int32> value);
        partial void OnUSER_MainMenuChanged();

        #endregion

        #region Navigation Properties
        
        /// <summary>
        /// There are no comments for UHIS_UserHistory in the schema.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_UHIS_UseNr_USER_UserNr", "UHIS_UserHistory")]
        public EntityCollection<UHIS_UserHistory> UHIS_UserHistory
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UHIS_UserHistory>("SPCDatabaseModel.FK_UHIS_UseNr_USER_UserNr", "UHIS_UserHistory");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UHIS_UserHistory>("SPCDatabaseModel.FK_UHIS_UseNr_USER_UserNr", "UHIS_UserHistory", value);
                }
            }
        }

        #endregion
        #region ISPCUsers properties
        private void OnSPCUserPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }
        public int UserNr
        {
            get { return USER_UserNr; }
            set
            {
                if (USER_UserNr != value)
                {
                    USER_UserNr = value;
                    OnSPCUserPropertyChanged();
                }
            }
        }
        int? ISPCUsers.GroupNr => GroupNr;
        public byte? GroupNr
        {
            get
            {
                return USER_UserGroupNr;
            }
            set
            {
                if (USER_UserGroupNr != value)
                {
                    USER_UserGroupNr = value;
                    OnSPCUserPropertyChanged();
                }
            }
        }
        public string UserName
        {
            get { return USER_UserName; }
            set
            {
                if (USER_UserName != value)
                {
                    USER_UserName = value;
                    OnSPCUserPropertyChanged();
                }
            }
        }
        public DateTimeOffset CreationDateTime
        {
            get
            {
                DateTimeOffset value;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(USER_CreationDate, USER_CreationTime, out value);
                return value;
            }
        }
        public DateTimeOffset ModificationDateTime
        {
            get
            {
                DateTimeOffset value;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(USER_ModificationDate, USER_ModificationTime, out value);
                return value;
            }
            set
            {
                DateTimeOffset prevValue;
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(USER_ModificationDate, USER_ModificationTime, out prevValue);
                if (!prevValue.Equals(value))
                {
                    int? dateValue;
                    int? timeValue;
                    DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out dateValue, out timeValue);
                    USER_ModificationDate = dateValue;
                    USER_ModificationTime = timeValue;
                    OnSPCUserPropertyChanged();
                }
            }
        }
        public byte[] UserSettings
        {
            get { return USER_UserSettings; }
            set
            {
                USER_UserSettings = value;
                OnSPCUserPropertyChanged();
            }
        }
        #endregion
    }
}

#pragma warning restore 1591
