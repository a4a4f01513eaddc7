using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WELRORA.SharedClasses;


namespace WELRORA.SPCDatabase
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="View_METH_Methods")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class View_METH_Methods : EntityObject, ISPCMethods, ISPCContainsFilteredForTester, ISPCContainsFilteredForUserGroup, INotifyPropertyChanged
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new View_METH_Methods object.
        /// </summary>
        /// <param name="mETH_MethodNr">Initial value of the METH_MethodNr property.</param>
        /// <param name="mETH_MethodName">Initial value of the METH_MethodName property.</param>
        /// <param name="mETH_MethodType">Initial value of the METH_MethodType property.</param>
        /// <param name="mETH_Destructive">Initial value of the METH_Destructive property.</param>
        /// <param name="mETH_AutoResultcode">Initial value of the METH_AutoResultcode property.</param>
        /// <param name="mETH_AutomationMethods">Initial value of the METH_AutomationMethods property.</param>
        /// <param name="mETH_FormNr">Initial value of the METH_FormNr property.</param>
        /// <param name="mETH_MethodOrderNr">Initial value of the METH_MethodOrderNr property.</param>
        public static View_METH_Methods CreateView_METH_Methods(global::System.Int32 mETH_MethodNr, global::System.String mETH_MethodName, global::System.String mETH_MethodType, global::System.Boolean mETH_Destructive, global::System.Boolean mETH_AutoResultcode, global::System.Boolean mETH_AutomationMethods, global::System.Int32 mETH_FormNr, global::System.Int32 mETH_MethodOrderNr)
        {
            View_METH_Methods view_METH_Methods = new View_METH_Methods();
            view_METH_Methods.METH_MethodNr = mETH_MethodNr;
            view_METH_Methods.METH_MethodName = mETH_MethodName;
            view_METH_Methods.METH_MethodType = mETH_MethodType;
            view_METH_Methods.METH_Destructive = mETH_Destructive;
            view_METH_Methods.METH_AutoResultcode = mETH_AutoResultcode;
            view_METH_Methods.METH_AutomationMethods = mETH_AutomationMethods;
            view_METH_Methods.METH_FormNr = mETH_FormNr;
            view_METH_Methods.METH_MethodOrderNr = mETH_MethodOrderNr;
            return view_METH_Methods;
        }

        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 METH_MethodNr
        {
            get
            {
                return _METH_MethodNr;
            }
            set
            {
                if (_METH_MethodNr != value)
                {
                    ReportPropertyChanging("METH_MethodNr");
                    _METH_MethodNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_MethodNr");
                }
            }
        }
        private global::System.Int32 _METH_MethodNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String METH_MethodName
        {
            get
            {
                return _METH_MethodName;
            }
            set
            {
                if (_METH_MethodName != value)
                {
                    ReportPropertyChanging("METH_MethodName");
                    _METH_MethodName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("METH_MethodName");
                }
            }
        }
        private global::System.String _METH_MethodName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String METH_MethodType
        {
            get
            {
                return _METH_MethodType;
            }
            set
            {
                if (_METH_MethodType != value)
                {
                    ReportPropertyChanging("METH_MethodType");
                    _METH_MethodType = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("METH_MethodType");
                }
            }
        }
        private global::System.String _METH_MethodType;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean METH_Destructive
        {
            get
            {
                return _METH_Destructive;
            }
            set
            {
                if (_METH_Destructive != value)
                {
                    ReportPropertyChanging("METH_Destructive");
                    _METH_Destructive = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_Destructive");
                }
            }
        }
        private global::System.Boolean _METH_Destructive;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> METH_ResultcodeGroupNr
        {
            get
            {
                return _METH_ResultcodeGroupNr;
            }
            set
            {
                ReportPropertyChanging("METH_ResultcodeGroupNr");
                _METH_ResultcodeGroupNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ResultcodeGroupNr");
            }
        }
        private Nullable<global::System.Int32> _METH_ResultcodeGroupNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean METH_AutoResultcode
        {
            get
            {
                return _METH_AutoResultcode;
            }
            set
            {
                if (_METH_AutoResultcode != value)
                {
                    ReportPropertyChanging("METH_AutoResultcode");
                    _METH_AutoResultcode = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_AutoResultcode");
                }
            }
        }
        private global::System.Boolean _METH_AutoResultcode;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int64> METH_ResultcodeIndex
        {
            get
            {
                return _METH_ResultcodeIndex;
            }
            set
            {
                ReportPropertyChanging("METH_ResultcodeIndex");
                _METH_ResultcodeIndex = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ResultcodeIndex");
            }
        }
        private Nullable<global::System.Int64> _METH_ResultcodeIndex;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> METH_CreationDate
        {
            get
            {
                return _METH_CreationDate;
            }
            set
            {
                ReportPropertyChanging("METH_CreationDate");
                _METH_CreationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_CreationDate");
            }
        }
        private Nullable<global::System.Int32> _METH_CreationDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> METH_CreationTime
        {
            get
            {
                return _METH_CreationTime;
            }
            set
            {
                ReportPropertyChanging("METH_CreationTime");
                _METH_CreationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_CreationTime");
            }
        }
        private Nullable<global::System.Int32> _METH_CreationTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> METH_ModificationDate
        {
            get
            {
                return _METH_ModificationDate;
            }
            set
            {
                ReportPropertyChanging("METH_ModificationDate");
                _METH_ModificationDate = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ModificationDate");
            }
        }
        private Nullable<global::System.Int32> _METH_ModificationDate;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> METH_ModificationTime
        {
            get
            {
                return _METH_ModificationTime;
            }
            set
            {
                ReportPropertyChanging("METH_ModificationTime");
                _METH_ModificationTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_ModificationTime");
            }
        }
        private Nullable<global::System.Int32> _METH_ModificationTime;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> METH_UserHistoryNr
        {
            get
            {
                return _METH_UserHistoryNr;
            }
            set
            {
                ReportPropertyChanging("METH_UserHistoryNr");
                _METH_UserHistoryNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_UserHistoryNr");
            }
        }
        private Nullable<global::System.Int32> _METH_UserHistoryNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Double> METH_SensorMaxForceRange
        {
            get
            {
                return _METH_SensorMaxForceRange;
            }
            set
            {
                ReportPropertyChanging("METH_SensorMaxForceRange");
                _METH_SensorMaxForceRange = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("METH_SensorMaxForceRange");
            }
        }
        private Nullable<global::System.Double> _METH_SensorMaxForceRange;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Boolean METH_AutomationMethods
        {
            get
            {
                return _METH_AutomationMethods;
            }
            set
            {
                if (_METH_AutomationMethods != value)
                {
                    ReportPropertyChanging("METH_AutomationMethods");
                    _METH_AutomationMethods = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_AutomationMethods");
                }
            }
        }
        private global::System.Boolean _METH_AutomationMethods;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 METH_FormNr
        {
            get
            {
                return _METH_FormNr;
            }
            set
            {
                if (_METH_FormNr != value)
                {
                    ReportPropertyChanging("METH_FormNr");
                    _METH_FormNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_FormNr");
                }
            }
        }
        private global::System.Int32 _METH_FormNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 METH_MethodOrderNr
        {
            get
            {
                return _METH_MethodOrderNr;
            }
            set
            {
                if (_METH_MethodOrderNr != value)
                {
                    ReportPropertyChanging("METH_MethodOrderNr");
                    _METH_MethodOrderNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("METH_MethodOrderNr");
                }
            }
        }
        private global::System.Int32 _METH_MethodOrderNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String RCGR_ResultcodeGroupDescription
        {
            get
            {
                return _RCGR_ResultcodeGroupDescription;
            }
            set
            {
                ReportPropertyChanging("RCGR_ResultcodeGroupDescription");
                _RCGR_ResultcodeGroupDescription = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RCGR_ResultcodeGroupDescription");
            }
        }
        private global::System.String _RCGR_ResultcodeGroupDescription;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int32> RCGR_ResultcodeGroupNr
        {
            get
            {
                return _RCGR_ResultcodeGroupNr;
            }
            set
            {
                ReportPropertyChanging("RCGR_ResultcodeGroupNr");
                _RCGR_ResultcodeGroupNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCGR_ResultcodeGroupNr");
            }
        }
        private Nullable<global::System.Int32> _RCGR_ResultcodeGroupNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int64> RCOD_Index
        {
            get
            {
                return _RCOD_Index;
            }
            set
            {
                ReportPropertyChanging("RCOD_Index");
                _RCOD_Index = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("RCOD_Index");
            }
        }
        private Nullable<global::System.Int64> _RCOD_Index;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Byte> RCOD_ResultcodeNr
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
        private Nullable<global::System.Byte> _RCOD_ResultcodeNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String RCOD_ResultcodeDescription
        {
            get
            {
                return _RCOD_ResultcodeDescription;
            }
            set
            {
                ReportPropertyChanging("RCOD_ResultcodeDescription");
                _RCOD_ResultcodeDescription = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("RCOD_ResultcodeDescription");
            }
        }
        private global::System.String _RCOD_ResultcodeDescription;

        #endregion
        #region SPCMethod members
        private string _methodName;

        void OnSPCMethodPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        private bool _filteredForTester;

        public int MethodNr
        {
            get => METH_MethodNr;
            set
            {
                if (METH_MethodNr != value)
                {
                    METH_MethodNr = value;
                    OnSPCMethodPropertyChanged(nameof(MethodNr));
                }
            }
        }

        public string MethodName
        {
            get => _methodName ?? (_methodName = METH_MethodName);
            set
            {
                if (_methodName != value)
                {
                    _methodName = value;
                    OnSPCMethodPropertyChanged(nameof(MethodName));

                }
            }
        }


        public string MethodType
        {
            get => METH_MethodType;
            set
            {
                if (METH_MethodType != value)
                {
                    METH_MethodType = value;
                    OnSPCMethodPropertyChanged(nameof(MethodType));
                }
            }
        }

        public bool Destructive
        {
            get => METH_Destructive;
            set
            {
                if (METH_Destructive != value)
                {
                    METH_Destructive = value;
                    OnSPCMethodPropertyChanged(nameof(Destructive));
                }
            }
        }

        public int? ResultcodeGroupNr
        {
            get => METH_ResultcodeGroupNr;
            set
            {
                if (METH_ResultcodeGroupNr != value)
                {
                    METH_ResultcodeGroupNr = value;
                    OnSPCMethodPropertyChanged(nameof(ResultcodeGroupNr));
                }
            }
        }

        public string ResultcodeGroupName
        {
            get => RCGR_ResultcodeGroupDescription;
            set
            {
                if (RCGR_ResultcodeGroupDescription != value)
                {
                    RCGR_ResultcodeGroupDescription = value;
                    OnSPCMethodPropertyChanged(nameof(ResultcodeGroupName));
                }
            }
        }

        public bool AutoResultcode
        {
            get => METH_AutoResultcode;
            set
            {
                if (METH_AutoResultcode != value)
                {
                    METH_AutoResultcode = value;
                    OnSPCMethodPropertyChanged(nameof(AutoResultcode));
                }
            }
        }




        public long? ResultcodeIndex
        {
            get => METH_ResultcodeIndex;
            set
            {
                if (METH_ResultcodeIndex != value)
                {
                    METH_ResultcodeIndex = value;
                    OnSPCMethodPropertyChanged(nameof(ResultcodeIndex));
                }
            }
        }

        public byte? ResultcodeNr
        {
            get => RCOD_ResultcodeNr;
            set
            {
                if ((int?)RCOD_ResultcodeNr != (int?)value)
                {
                    RCOD_ResultcodeNr = value;
                    OnSPCMethodPropertyChanged(nameof(ResultcodeNr));
                }
            }
        }

        public string ResultcodeDestription
        {
            get => RCOD_ResultcodeDescription;
            set
            {
                if (RCOD_ResultcodeDescription != value)
                {
                    RCOD_ResultcodeDescription = value;
                    OnSPCMethodPropertyChanged(nameof(ResultcodeDestription));
                }
            }
        }

        public bool AutomationMethod
        {
            get => METH_AutomationMethods;
            set
            {
                if (METH_AutomationMethods != value)
                {
                    METH_AutomationMethods = value;
                    OnSPCMethodPropertyChanged(nameof(AutomationMethod));
                }
            }
        }

        public DateTimeOffset CreationDateTime
        {
            get
            {
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(METH_CreationDate, METH_CreationTime, out var d);
                return d;
            }
        }

        public DateTimeOffset ModificationDateTime
        {
            get
            {
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(METH_ModificationDate, METH_ModificationTime, out var d);
                return d;
            }
            set
            {
                DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(METH_ModificationDate, METH_ModificationTime, out var d);
                if (!d.Equals(value))
                {
                    DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out var date, out var time);
                    METH_ModificationDate = date;
                    METH_ModificationTime = time;
                    OnSPCMethodPropertyChanged(nameof(ModificationDateTime));
                }
            }
        }

        public double? MaxForceRange
        {
            get => METH_SensorMaxForceRange;
            set
            {
                if (METH_SensorMaxForceRange != value)
                {
                    METH_SensorMaxForceRange = value;
                    OnSPCMethodPropertyChanged(nameof(MaxForceRange));
                }
            }
        }


        public int FormNr
        {
            get => METH_FormNr;
            set
            {
                if (METH_FormNr != value)
                {
                    METH_FormNr = value;
                    OnSPCMethodPropertyChanged(nameof(FormNr));
                }
            }
        }

        public int OrderNr
        {
            get => METH_MethodOrderNr;
            set
            {
                if (METH_MethodOrderNr != value)
                {
                    METH_MethodOrderNr = value;
                    OnSPCMethodPropertyChanged(nameof(OrderNr));
                }
            }
        }

        public bool FilteredForTester
        {
            get => _filteredForTester;
            set
            {
                if (_filteredForTester != value)
                {
                    _filteredForTester = value;
                    OnSPCMethodPropertyChanged(nameof(FilteredForTester));
                }
            }
        }

        private bool _filteredForUserGroup;

        public bool FilteredForUserGroup
        {
            get => _filteredForUserGroup;
            set
            {
                if (_filteredForUserGroup != value)
                {
                    _filteredForUserGroup = value;
                    OnSPCMethodPropertyChanged(nameof(FilteredForUserGroup));
                }
            }
        }



        public void SetDateTime(int? creationdate, int? creationtime, int? modificationdate, int? modificationtime)
        {
            METH_CreationDate = creationdate;
            METH_CreationTime = creationtime;
            METH_ModificationDate = modificationdate;
            METH_ModificationTime = modificationtime;
            OnSPCMethodPropertyChanged(nameof(CreationDateTime));
            OnSPCMethodPropertyChanged(nameof(ModificationDateTime));
        }

        #endregion
    }

    #endregion
}
