    #pragma warning disable 1591

    using System;
    using System.Data.Entity.Core.Objects.DataClasses;

    namespace WELRORA.SPCDatabase
    {
        #region Entities
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="METS_MethodsNotForTester")]
        [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
        [global::System.Serializable()]
        public partial class METS_MethodsNotForTester : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
        {
            #region Factory Method
    
            /// <summary>
            /// Create a new METS_MethodsNotForTester object.
            /// </summary>
            /// <param name="mETS_MethodNr">Initial value of the METS_MethodNr property.</param>
            /// <param name="mETS_TesterSettingNr">Initial value of the METS_TesterSettingNr property.</param>
            public static METS_MethodsNotForTester CreateMETS_MethodsNotForTester(global::System.Int32 mETS_MethodNr, global::System.Int32 mETS_TesterSettingNr)
            {
                METS_MethodsNotForTester metS_MethodsNotForTester = new METS_MethodsNotForTester();
                metS_MethodsNotForTester.METS_MethodNr = mETS_MethodNr;
                metS_MethodsNotForTester.METS_TesterSettingNr = mETS_TesterSettingNr;
                return metS_MethodsNotForTester;
            }

            #endregion

            #region Primitive Properties
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 METS_MethodNr
            {
                get
                {
                    return _METS_MethodNr;
                }
                set
                {
                    if (_METS_MethodNr != value)
                    {
                        OnMETS_MethodNrChanging(value);
                        ReportPropertyChanging("METS_MethodNr");
                        _METS_MethodNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("METS_MethodNr");
                        OnMETS_MethodNrChanged();
                    }
                }
            }
            private global::System.Int32 _METS_MethodNr;
            partial void OnMETS_MethodNrChanging(global::System.Int32 value);
            partial void OnMETS_MethodNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 METS_TesterSettingNr
            {
                get
                {
                    return _METS_TesterSettingNr;
                }
                set
                {
                    if (_METS_TesterSettingNr != value)
                    {
                        OnMETS_TesterSettingNrChanging(value);
                        ReportPropertyChanging("METS_TesterSettingNr");
                        _METS_TesterSettingNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("METS_TesterSettingNr");
                        OnMETS_TesterSettingNrChanged();
                    }
                }
            }
            private global::System.Int32 _METS_TesterSettingNr;
            partial void OnMETS_TesterSettingNrChanging(global::System.Int32 value);
            partial void OnMETS_TesterSettingNrChanged();

            #endregion

        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MEUG_MethodsNotForUserGroup")]
        [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
        [global::System.Serializable()]
        public partial class MEUG_MethodsNotForUserGroup : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
        {
            #region Factory Method
    
            /// <summary>
            /// Create a new MEUG_MethodsNotForUserGroup object.
            /// </summary>
            /// <param name="mEUG_MethodNr">Initial value of the MEUG_MethodNr property.</param>
            /// <param name="mEUG_UserGroupNr">Initial value of the MEUG_UserGroupNr property.</param>
            public static MEUG_MethodsNotForUserGroup CreateMEUG_MethodsNotForUserGroup(global::System.Int32 mEUG_MethodNr, global::System.Byte mEUG_UserGroupNr)
            {
                MEUG_MethodsNotForUserGroup mEUG_MethodsNotForUserGroup = new MEUG_MethodsNotForUserGroup();
                mEUG_MethodsNotForUserGroup.MEUG_MethodNr = mEUG_MethodNr;
                mEUG_MethodsNotForUserGroup.MEUG_UserGroupNr = mEUG_UserGroupNr;
                return mEUG_MethodsNotForUserGroup;
            }

            #endregion

            #region Primitive Properties
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 MEUG_MethodNr
            {
                get
                {
                    return _MEUG_MethodNr;
                }
                set
                {
                    if (_MEUG_MethodNr != value)
                    {
                        OnMEUG_MethodNrChanging(value);
                        ReportPropertyChanging("MEUG_MethodNr");
                        _MEUG_MethodNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("MEUG_MethodNr");
                        OnMEUG_MethodNrChanged();
                    }
                }
            }
            private global::System.Int32 _MEUG_MethodNr;
            partial void OnMEUG_MethodNrChanging(global::System.Int32 value);
            partial void OnMEUG_MethodNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Byte MEUG_UserGroupNr
            {
                get
                {
                    return _MEUG_UserGroupNr;
                }
                set
                {
                    if (_MEUG_UserGroupNr != value)
                    {
                        OnMEUG_UserGroupNrChanging(value);
                        ReportPropertyChanging("MEUG_UserGroupNr");
                        _MEUG_UserGroupNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("MEUG_UserGroupNr");
                        OnMEUG_UserGroupNrChanged();
                    }
                }
            }
            private global::System.Byte _MEUG_UserGroupNr;
            partial void OnMEUG_UserGroupNrChanging(global::System.Byte value);
            partial void OnMEUG_UserGroupNrChanged();

            #endregion

        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MGRP_MethodGroups")]
        [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
        [global::System.Serializable()]
        public partial class MGRP_MethodGroups : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject
        {
            #region Factory Method
    
            /// <summary>
            /// Create a new MGRP_MethodGroups object.
            /// </summary>
            /// <param name="mGRP_GroupNr">Initial value of the MGRP_GroupNr property.</param>
            /// <param name="mGRP_GroupName">Initial value of the MGRP_GroupName property.</param>
            public static MGRP_MethodGroups CreateMGRP_MethodGroups(global::System.Int32 mGRP_GroupNr, global::System.String mGRP_GroupName)
            {
                MGRP_MethodGroups mGRP_MethodGroups = new MGRP_MethodGroups();
                mGRP_MethodGroups.MGRP_GroupNr = mGRP_GroupNr;
                mGRP_MethodGroups.MGRP_GroupName = mGRP_GroupName;
                return mGRP_MethodGroups;
            }

            #endregion

            #region Primitive Properties
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 MGRP_GroupNr
            {
                get
                {
                    return _MGRP_GroupNr;
                }
                set
                {
                    if (_MGRP_GroupNr != value)
                    {
                        OnMGRP_GroupNrChanging(value);
                        ReportPropertyChanging("MGRP_GroupNr");
                        _MGRP_GroupNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("MGRP_GroupNr");
                        OnMGRP_GroupNrChanged();
                    }
                }
            }
            private global::System.Int32 _MGRP_GroupNr;
            partial void OnMGRP_GroupNrChanging(global::System.Int32 value);
            partial void OnMGRP_GroupNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.String MGRP_GroupName
            {
                get
                {
                    return _MGRP_GroupName;
                }
                set
                {
                    OnMGRP_GroupNameChanging(value);
                    ReportPropertyChanging("MGRP_GroupName");
                    _MGRP_GroupName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("MGRP_GroupName");
                    OnMGRP_GroupNameChanged();
                }
            }
            private global::System.String _MGRP_GroupName;
            partial void OnMGRP_GroupNameChanging(global::System.String value);
            partial void OnMGRP_GroupNameChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MGRP_CreationDate
            {
                get
                {
                    return _MGRP_CreationDate;
                }
                set
                {
                    OnMGRP_CreationDateChanging(value);
                    ReportPropertyChanging("MGRP_CreationDate");
                    _MGRP_CreationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MGRP_CreationDate");
                    OnMGRP_CreationDateChanged();
                }
            }
            private Nullable<global::System.Int32> _MGRP_CreationDate;
            partial void OnMGRP_CreationDateChanging(Nullable<global::System.Int32> value);
            partial void OnMGRP_CreationDateChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MGRP_CreationTime
            {
                get
                {
                    return _MGRP_CreationTime;
                }
                set
                {
                    OnMGRP_CreationTimeChanging(value);
                    ReportPropertyChanging("MGRP_CreationTime");
                    _MGRP_CreationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MGRP_CreationTime");
                    OnMGRP_CreationTimeChanged();
                }
            }
            private Nullable<global::System.Int32> _MGRP_CreationTime;
            partial void OnMGRP_CreationTimeChanging(Nullable<global::System.Int32> value);
            partial void OnMGRP_CreationTimeChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MGRP_ModificationDate
            {
                get
                {
                    return _MGRP_ModificationDate;
                }
                set
                {
                    OnMGRP_ModificationDateChanging(value);
                    ReportPropertyChanging("MGRP_ModificationDate");
                    _MGRP_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MGRP_ModificationDate");
                    OnMGRP_ModificationDateChanged();
                }
            }
            private Nullable<global::System.Int32> _MGRP_ModificationDate;
            partial void OnMGRP_ModificationDateChanging(Nullable<global::System.Int32> value);
            partial void OnMGRP_ModificationDateChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MGRP_ModificationTime
            {
                get
                {
                    return _MGRP_ModificationTime;
                }
                set
                {
                    OnMGRP_ModificationTimeChanging(value);
                    ReportPropertyChanging("MGRP_ModificationTime");
                    _MGRP_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MGRP_ModificationTime");
                    OnMGRP_ModificationTimeChanged();
                }
            }
            private Nullable<global::System.Int32> _MGRP_ModificationTime;
            partial void OnMGRP_ModificationTimeChanging(Nullable<global::System.Int32> value);
            partial void OnMGRP_ModificationTimeChanged();

            #endregion

            #region Navigation Properties
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Xml.Serialization.XmlIgnoreAttribute()]
            [global::System.Xml.Serialization.SoapIgnoreAttribute()]
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEGR_MethodGroups_MGRP_MethodGroups", "MEGR_MethodGroups")]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<MEGR_MethodGroups> MEGR_MethodGroups
            {
                get
                {
                    return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MEGR_MethodGroups>("SPCDatabaseModel.FK_MEGR_MethodGroups_MGRP_MethodGroups", "MEGR_MethodGroups");
                }
                set
                {
                    if ((value != null))
                    {
                        ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MEGR_MethodGroups>("SPCDatabaseModel.FK_MEGR_MethodGroups_MGRP_MethodGroups", "MEGR_MethodGroups", value);
                    }
                }
            }

            #endregion

        }

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Entity.Core.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MHIS_MethodHistory")]
        [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
        [global::System.Serializable()]
        public partial class MHIS_MethodHistory : global::System.Data.Entity.Core.Objects.DataClasses.EntityObject, global::WELRORA.SharedClasses.ISPCMethodHistory
        {
            #region Factory Method
    
            /// <summary>
            /// Create a new MHIS_MethodHistory object.
            /// </summary>
            /// <param name="mHIS_MethodHistoryNr">Initial value of the MHIS_MethodHistoryNr property.</param>
            /// <param name="mHIS_MethodNr">Initial value of the MHIS_MethodNr property.</param>
            /// <param name="mHIS_MethodName">Initial value of the MHIS_MethodName property.</param>
            /// <param name="mHIS_AutoResultcode">Initial value of the MHIS_AutoResultcode property.</param>
            /// <param name="mHIS_AutomationMethods">Initial value of the MHIS_AutomationMethods property.</param>
            /// <param name="mHIS_MethodOrderNr">Initial value of the MHIS_MethodOrderNr property.</param>
            public static MHIS_MethodHistory CreateMHIS_MethodHistory(global::System.Int32 mHIS_MethodHistoryNr, global::System.Int32 mHIS_MethodNr, global::System.String mHIS_MethodName, global::System.Boolean mHIS_AutoResultcode, global::System.Boolean mHIS_AutomationMethods, global::System.Int32 mHIS_MethodOrderNr)
            {
                MHIS_MethodHistory mHIS_MethodHistory = new MHIS_MethodHistory();
                mHIS_MethodHistory.MHIS_MethodHistoryNr = mHIS_MethodHistoryNr;
                mHIS_MethodHistory.MHIS_MethodNr = mHIS_MethodNr;
                mHIS_MethodHistory.MHIS_MethodName = mHIS_MethodName;
                mHIS_MethodHistory.MHIS_AutoResultcode = mHIS_AutoResultcode;
                mHIS_MethodHistory.MHIS_AutomationMethods = mHIS_AutomationMethods;
                mHIS_MethodHistory.MHIS_MethodOrderNr = mHIS_MethodOrderNr;
                return mHIS_MethodHistory;
            }

            #endregion

            #region Primitive Properties
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 MHIS_MethodHistoryNr
            {
                get
                {
                    return _MHIS_MethodHistoryNr;
                }
                set
                {
                    if (_MHIS_MethodHistoryNr != value)
                    {
                        OnMHIS_MethodHistoryNrChanging(value);
                        ReportPropertyChanging("MHIS_MethodHistoryNr");
                        _MHIS_MethodHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("MHIS_MethodHistoryNr");
                        OnMHIS_MethodHistoryNrChanged();
                    }
                }
            }
            private global::System.Int32 _MHIS_MethodHistoryNr;
            partial void OnMHIS_MethodHistoryNrChanging(global::System.Int32 value);
            partial void OnMHIS_MethodHistoryNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 MHIS_MethodNr
            {
                get
                {
                    return _MHIS_MethodNr;
                }
                set
                {
                    OnMHIS_MethodNrChanging(value);
                    ReportPropertyChanging("MHIS_MethodNr");
                    _MHIS_MethodNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_MethodNr");
                    OnMHIS_MethodNrChanged();
                }
            }
            private global::System.Int32 _MHIS_MethodNr;
            partial void OnMHIS_MethodNrChanging(global::System.Int32 value);
            partial void OnMHIS_MethodNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.String MHIS_MethodName
            {
                get
                {
                    return _MHIS_MethodName;
                }
                set
                {
                    OnMHIS_MethodNameChanging(value);
                    ReportPropertyChanging("MHIS_MethodName");
                    _MHIS_MethodName = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("MHIS_MethodName");
                    OnMHIS_MethodNameChanged();
                }
            }
            private global::System.String _MHIS_MethodName;
            partial void OnMHIS_MethodNameChanging(global::System.String value);
            partial void OnMHIS_MethodNameChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MHIS_ModificationDate
            {
                get
                {
                    return _MHIS_ModificationDate;
                }
                set
                {
                    OnMHIS_ModificationDateChanging(value);
                    ReportPropertyChanging("MHIS_ModificationDate");
                    _MHIS_ModificationDate = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_ModificationDate");
                    OnMHIS_ModificationDateChanged();
                }
            }
            private Nullable<global::System.Int32> _MHIS_ModificationDate;
            partial void OnMHIS_ModificationDateChanging(Nullable<global::System.Int32> value);
            partial void OnMHIS_ModificationDateChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MHIS_ModificationTime
            {
                get
                {
                    return _MHIS_ModificationTime;
                }
                set
                {
                    OnMHIS_ModificationTimeChanging(value);
                    ReportPropertyChanging("MHIS_ModificationTime");
                    _MHIS_ModificationTime = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_ModificationTime");
                    OnMHIS_ModificationTimeChanged();
                }
            }
            private Nullable<global::System.Int32> _MHIS_ModificationTime;
            partial void OnMHIS_ModificationTimeChanging(Nullable<global::System.Int32> value);
            partial void OnMHIS_ModificationTimeChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MHIS_ResultcodeGroupNr
            {
                get
                {
                    return _MHIS_ResultcodeGroupNr;
                }
                set
                {
                    OnMHIS_ResultcodeGroupNrChanging(value);
                    ReportPropertyChanging("MHIS_ResultcodeGroupNr");
                    _MHIS_ResultcodeGroupNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_ResultcodeGroupNr");
                    OnMHIS_ResultcodeGroupNrChanged();
                }
            }
            private Nullable<global::System.Int32> _MHIS_ResultcodeGroupNr;
            partial void OnMHIS_ResultcodeGroupNrChanging(Nullable<global::System.Int32> value);
            partial void OnMHIS_ResultcodeGroupNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Boolean MHIS_AutoResultcode
            {
                get
                {
                    return _MHIS_AutoResultcode;
                }
                set
                {
                    OnMHIS_AutoResultcodeChanging(value);
                    ReportPropertyChanging("MHIS_AutoResultcode");
                    _MHIS_AutoResultcode = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_AutoResultcode");
                    OnMHIS_AutoResultcodeChanged();
                }
            }
            private global::System.Boolean _MHIS_AutoResultcode;
            partial void OnMHIS_AutoResultcodeChanging(global::System.Boolean value);
            partial void OnMHIS_AutoResultcodeChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int64> MHIS_ResultcodeIndex
            {
                get
                {
                    return _MHIS_ResultcodeIndex;
                }
                set
                {
                    OnMHIS_ResultcodeIndexChanging(value);
                    ReportPropertyChanging("MHIS_ResultcodeIndex");
                    _MHIS_ResultcodeIndex = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_ResultcodeIndex");
                    OnMHIS_ResultcodeIndexChanged();
                }
            }
            private Nullable<global::System.Int64> _MHIS_ResultcodeIndex;
            partial void OnMHIS_ResultcodeIndexChanging(Nullable<global::System.Int64> value);
            partial void OnMHIS_ResultcodeIndexChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Int32> MHIS_UserHistoryNr
            {
                get
                {
                    return _MHIS_UserHistoryNr;
                }
                set
                {
                    OnMHIS_UserHistoryNrChanging(value);
                    ReportPropertyChanging("MHIS_UserHistoryNr");
                    _MHIS_UserHistoryNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_UserHistoryNr");
                    OnMHIS_UserHistoryNrChanged();
                }
            }
            private Nullable<global::System.Int32> _MHIS_UserHistoryNr;
            partial void OnMHIS_UserHistoryNrChanging(Nullable<global::System.Int32> value);
            partial void OnMHIS_UserHistoryNrChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Byte[] MHIS_MethodObject
            {
                get
                {
                    return StructuralObject.GetValidValue(_MHIS_MethodObject);
                }
                set
                {
                    OnMHIS_MethodObjectChanging(value);
                    ReportPropertyChanging("MHIS_MethodObject");
                    _MHIS_MethodObject = StructuralObject.SetValidValue(value, true);
                    ReportPropertyChanged("MHIS_MethodObject");
                    OnMHIS_MethodObjectChanged();
                }
            }
            private global::System.Byte[] _MHIS_MethodObject;
            partial void OnMHIS_MethodObjectChanging(global::System.Byte[] value);
            partial void OnMHIS_MethodObjectChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.String MHIS_MethodType
            {
                get
                {
                    return _MHIS_MethodType;
                }
                set
                {
                    OnMHIS_MethodTypeChanging(value);
                    ReportPropertyChanging("MHIS_MethodType");
                    _MHIS_MethodType = StructuralObject.SetValidValue(value, true);
                    ReportPropertyChanged("MHIS_MethodType");
                    OnMHIS_MethodTypeChanged();
                }
            }
            private global::System.String _MHIS_MethodType;
            partial void OnMHIS_MethodTypeChanging(global::System.String value);
            partial void OnMHIS_MethodTypeChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Boolean> MHIS_Destructive
            {
                get
                {
                    return _MHIS_Destructive;
                }
                set
                {
                    OnMHIS_DestructiveChanging(value);
                    ReportPropertyChanging("MHIS_Destructive");
                    _MHIS_Destructive = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_Destructive");
                    OnMHIS_DestructiveChanged();
                }
            }
            private Nullable<global::System.Boolean> _MHIS_Destructive;
            partial void OnMHIS_DestructiveChanging(Nullable<global::System.Boolean> value);
            partial void OnMHIS_DestructiveChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public Nullable<global::System.Double> MHIS_SensorMaxForceRange
            {
                get
                {
                    return _MHIS_SensorMaxForceRange;
                }
                set
                {
                    OnMHIS_SensorMaxForceRangeChanging(value);
                    ReportPropertyChanging("MHIS_SensorMaxForceRange");
                    _MHIS_SensorMaxForceRange = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_SensorMaxForceRange");
                    OnMHIS_SensorMaxForceRangeChanged();
                }
            }
            private Nullable<global::System.Double> _MHIS_SensorMaxForceRange;
            partial void OnMHIS_SensorMaxForceRangeChanging(Nullable<global::System.Double> value);
            partial void OnMHIS_SensorMaxForceRangeChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Boolean MHIS_AutomationMethods
            {
                get
                {
                    return _MHIS_AutomationMethods;
                }
                set
                {
                    OnMHIS_AutomationMethodsChanging(value);
                    ReportPropertyChanging("MHIS_AutomationMethods");
                    _MHIS_AutomationMethods = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_AutomationMethods");
                    OnMHIS_AutomationMethodsChanged();
                }
            }
            private global::System.Boolean _MHIS_AutomationMethods;
            partial void OnMHIS_AutomationMethodsChanging(global::System.Boolean value);
            partial void OnMHIS_AutomationMethodsChanged();
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Int32 MHIS_MethodOrderNr
            {
                get
                {
                    return _MHIS_MethodOrderNr;
                }
                set
                {
                    OnMHIS_MethodOrderNrChanging(value);
                    ReportPropertyChanging("MHIS_MethodOrderNr");
                    _MHIS_MethodOrderNr = global::System.Data.Entity.Core.Objects.DataClasses.StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MHIS_MethodOrderNr");
                    OnMHIS_MethodOrderNrChanged();
                }
            }
            private global::System.Int32 _MHIS_MethodOrderNr;
            partial void OnMHIS_MethodOrderNrChanging(global::System.Int32 value);
            partial void OnMHIS_MethodOrderNrChanged();

            #endregion
    
            #region Navigation Properties
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Xml.Serialization.XmlIgnoreAttribute()]
            [global::System.Xml.Serialization.SoapIgnoreAttribute()]
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_MHIS_MethodHistory", "MEAS_Measurements")]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<MEAS_Measurements> MEAS_Measurements
            {
                get
                {
                    return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_MHIS_MethodHistory", "MEAS_Measurements");
                }
                set
                {
                    if ((value != null))
                    {
                        ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MEAS_Measurements>("SPCDatabaseModel.FK_MEAS_Measurements_MHIS_MethodHistory", "MEAS_Measurements", value);
                    }
                }
            }
    
            /// <summary>
            /// No Metadata Documentation available.
            /// </summary>
            [global::System.Xml.Serialization.XmlIgnoreAttribute()]
            [global::System.Xml.Serialization.SoapIgnoreAttribute()]
            [global::System.Data.Entity.Core.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_MHIS_MethodHistory", "SAMP_Samples")]
            [global::System.Runtime.Serialization.DataMemberAttribute()]
            public global::System.Data.Entity.Core.Objects.DataClasses.EntityCollection<SAMP_Samples> SAMP_Samples
            {
                get
                {
                    return ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_MHIS_MethodHistory", "SAMP_Samples");
                }
                set
                {
                    if ((value != null))
                    {
                        ((global::System.Data.Entity.Core.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_MHIS_MethodHistory", "SAMP_Samples", value);
                    }
                }
            }

            #endregion

            #region ISPCMethodHistory Members

           /// <summary>
           /// Maps onto MHIS_MethodHistoryNr.
           /// </summary>
           public int HistoryNr
           {
               get { return MHIS_MethodHistoryNr; }
           }

            /// <summary>
            /// the MethodNr of this history entry.
            /// </summary>
            public int MethodNr
           {
               get { return MHIS_MethodNr; }
           }

            /// <summary>
            /// the name of this Method at the time. Maps onto MHIS_MethodName.
            /// </summary>
            public string MethodName
           {
               get { return MHIS_MethodName; }
           }

            /// <summary>
            /// The database values of MHIS_ModificationDate and MHIS_ModificationTime
            /// combined to a DateTimeOffset value.
            /// </summary>
            public System.DateTimeOffset ModificationDateTime
           {
               get
               {
                   DateTimeOffset dto;
                   DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset( MHIS_ModificationDate, MHIS_ModificationTime, out dto );
                   return dto;
               }
           }

            /// <summary>
            /// Destructiveness of this method version. Maps onto MHIS_Destructive.
            /// </summary>
            public bool? Destructive
           {
               get { return MHIS_Destructive; }
           }

            /// <summary>
            /// The ResultcodeGroup of this method version. Maps onto MHIS_ResultcodeGroupNr.
            /// </summary>
            public int? ResultcodeGroupNr
           {
               get { return MHIS_ResultcodeGroupNr; }
           }

            /// <summary>
            /// Automatic resultcode mode. Maps onto MHIS_AutoResultcode.
            /// </summary>
            public bool AutoResultcode
           {
               get { return MHIS_AutoResultcode; }
           }

            /// <summary>
            /// Resultcode index of the entry. Maps onto MHIS_ResultcodeIndex.
            /// </summary>
            public long? ResultcodeIndex
           {
               get { return MHIS_ResultcodeIndex; }
           }

            /// <summary>
            /// This value keeps track of the maximum sensor force range.
            /// </summary>
            public double? ForceRange
           {
               get { return MHIS_SensorMaxForceRange; }
           }

            /// <summary>
            /// This value keeps track of the UserHistoryNr of the modifying user.
            /// </summary>
            public int? UserHistoryNr
           {
               get { return MHIS_UserHistoryNr; }
           }

            /// <summary>
            /// This value keeps track of the Order of the method.
            /// </summary>
            public int? MethodOrderNr
           {
               get { return MHIS_MethodOrderNr; }
           }

            /// <summary>
            /// This value keeps track of the type of the method.
            /// </summary>
            public string MethodType
           {
               get { return MHIS_MethodType; }
           }
            #endregion
        }
        #endregion

    }
    #pragma warning restore 1591
