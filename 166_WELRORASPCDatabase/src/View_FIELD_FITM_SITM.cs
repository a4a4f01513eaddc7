/*
 * Maps one row of the SPCDatabaseModel entity "View_FIELD_FITM_SITM" onto an Entity Framework
 * EntityObject. Each row joins a field's FIELD_ columns with one of its FITM_ items and one SITM_
 * sample item. Nine columns together form the entity key; FIELD_InputMask is the only nullable,
 * non-key column. The column properties report every change to the context's change tracker
 * through ReportPropertyChanging and ReportPropertyChanged. A second set of properties implements
 * ISPCFieldItemsForSample by reading and writing those same columns under shorter names. The
 * wrapper setter runs first, and the column notifications fire inside it. After that, a
 * PropertyChanged event follows under the wrapper's own name. Code bound to the interface and code
 * bound to the column names therefore both see the edit.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using WELRORA.SharedClasses;
using System.Runtime.CompilerServices;

namespace WELRORA.SPCDatabase
{
    /// <summary>Entity type to be used by the SPC database context.</summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="View_FIELD_FITM_SITM")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class View_FIELD_FITM_SITM : EntityObject, ISPCFieldItemsForSample
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new View_FIELD_FITM_SITM object.
        /// </summary>
        /// <param name="fIELD_FieldNr">Initial value of the FIELD_FieldNr property.</param>
        /// <param name="fIELD_Name">Initial value of the FIELD_Name property.</param>
        /// <param name="fIELD_Control">Initial value of the FIELD_Control property.</param>
        /// <param name="fITM_FieldNr">Initial value of the FITM_FieldNr property.</param>
        /// <param name="fITM_ItemNr">Initial value of the FITM_ItemNr property.</param>
        /// <param name="fITM_Value">Initial value of the FITM_Value property.</param>
        /// <param name="sITM_SampleNr">Initial value of the SITM_SampleNr property.</param>
        /// <param name="sITM_FieldNr">Initial value of the SITM_FieldNr property.</param>
        /// <param name="sITM_ItemNr">Initial value of the SITM_ItemNr property.</param>
        public static View_FIELD_FITM_SITM CreateView_FIELD_FITM_SITM(int fIELD_FieldNr, global::System.String fIELD_Name, global::System.Byte fIELD_Control, int fITM_FieldNr, int fITM_ItemNr, global::System.String fITM_Value, int sITM_SampleNr, int sITM_FieldNr, int sITM_ItemNr)
        {
            // Sets all nine key columns and leaves FIELD_InputMask null; passing null for
            // fIELD_Name or fITM_Value throws inside the corresponding setter because both columns
            // are non-nullable.
            View_FIELD_FITM_SITM view_FIELD_FITM_SITM = new View_FIELD_FITM_SITM();
            view_FIELD_FITM_SITM.FIELD_FieldNr = fIELD_FieldNr;
            view_FIELD_FITM_SITM.FIELD_Name = fIELD_Name;
            view_FIELD_FITM_SITM.FIELD_Control = fIELD_Control;
            view_FIELD_FITM_SITM.FITM_FieldNr = fITM_FieldNr;
            view_FIELD_FITM_SITM.FITM_ItemNr = fITM_ItemNr;
            view_FIELD_FITM_SITM.FITM_Value = fITM_Value;
            view_FIELD_FITM_SITM.SITM_SampleNr = sITM_SampleNr;
            view_FIELD_FITM_SITM.SITM_FieldNr = sITM_FieldNr;
            view_FIELD_FITM_SITM.SITM_ItemNr = sITM_ItemNr;
            return view_FIELD_FITM_SITM;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int FIELD_FieldNr
        {
            get
            {
                return _FIELD_FieldNr;
            }
            set
            {
                // Equality guard shared by all key setters in this class: an unchanged value
                // raises no notification.
                if (_FIELD_FieldNr != value)
                {
                    ReportPropertyChanging("FIELD_FieldNr");
                    _FIELD_FieldNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FIELD_FieldNr");
                }
            }
        }
        private int _FIELD_FieldNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FIELD_Name
        {
            get
            {
                return _FIELD_Name;
            }
            set
            {
                if (_FIELD_Name != value)
                {
                    ReportPropertyChanging("FIELD_Name");
                    // The false argument rejects null, so FIELD_Name can never hold null once
                    // assigned.
                    _FIELD_Name = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("FIELD_Name");
                }
            }
        }
        private global::System.String _FIELD_Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Byte FIELD_Control
        {
            get
            {
                return _FIELD_Control;
            }
            set
            {
                if (_FIELD_Control != value)
                {
                    ReportPropertyChanging("FIELD_Control");
                    _FIELD_Control = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FIELD_Control");
                }
            }
        }
        private global::System.Byte _FIELD_Control;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String FIELD_InputMask
        {
            get
            {
                return _FIELD_InputMask;
            }
            set
            {
                // Without an equality guard, assigning the same input mask still reports a change.
                ReportPropertyChanging("FIELD_InputMask");
                // The true argument lets the nullable FIELD_InputMask column accept null.
                _FIELD_InputMask = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FIELD_InputMask");
            }
        }
        private global::System.String _FIELD_InputMask;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int FITM_FieldNr
        {
            get
            {
                return _FITM_FieldNr;
            }
            set
            {
                // FITM_FieldNr is a separate column from FIELD_FieldNr and SITM_FieldNr; setting
                // one never updates the others.
                if (_FITM_FieldNr != value)
                {
                    ReportPropertyChanging("FITM_FieldNr");
                    _FITM_FieldNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITM_FieldNr");
                }
            }
        }
        private int _FITM_FieldNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int FITM_ItemNr
        {
            get
            {
                return _FITM_ItemNr;
            }
            set
            {
                if (_FITM_ItemNr != value)
                {
                    ReportPropertyChanging("FITM_ItemNr");
                    _FITM_ItemNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITM_ItemNr");
                }
            }
        }
        private int _FITM_ItemNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FITM_Value
        {
            get
            {
                return _FITM_Value;
            }
            set
            {
                // SetValidValue with false rejects null here, so FITM_Value must always hold a
                // string.
                if (_FITM_Value != value)
                {
                    ReportPropertyChanging("FITM_Value");
                    _FITM_Value = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("FITM_Value");
                }
            }
        }
        private global::System.String _FITM_Value;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int SITM_SampleNr
        {
            get
            {
                return _SITM_SampleNr;
            }
            set
            {
                // SITM_SampleNr is the column behind the interface property SampleNr.
                if (_SITM_SampleNr != value)
                {
                    ReportPropertyChanging("SITM_SampleNr");
                    _SITM_SampleNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SITM_SampleNr");
                }
            }
        }
        private int _SITM_SampleNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int SITM_FieldNr
        {
            get
            {
                return _SITM_FieldNr;
            }
            set
            {
                if (_SITM_FieldNr != value)
                {
                    ReportPropertyChanging("SITM_FieldNr");
                    _SITM_FieldNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SITM_FieldNr");
                }
            }
        }
        private int _SITM_FieldNr;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int SITM_ItemNr
        {
            get
            {
                return _SITM_ItemNr;
            }
            set
            {
                // SITM_ItemNr is the column behind the interface property ItemsNr, not
                // FITM_ItemNr.
                if (_SITM_ItemNr != value)
                {
                    ReportPropertyChanging("SITM_ItemNr");
                    _SITM_ItemNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("SITM_ItemNr");
                }
            }
        }
        private int _SITM_ItemNr;

        #endregion
        #region POCO Specific


        // Notification when a property is changed.
        //
        // Reference: https://msdn.microsoft.com/en-us/data/jj592886.aspx
        private void OnSPCFieldItemsForSamplePropertyChanged([CallerMemberName] string name = "")
        {
            // OnPropertyChanged raises PropertyChanged under the wrapper's name, for example
            // "FieldNr". It does not report to the change tracker; the column setter called just
            // before has already done that under the column name.
            OnPropertyChanged(name);
        } // OnSPCFieldItemsForSamplePropertyChanged


        /// <summary>
        /// The number of the field. [FIELD_FieldNr]
        /// </summary>
        public int FieldNr
        {
            get
            {
                return this.FIELD_FieldNr;
            }
            set
            {
                // The guard keeps an unchanged value from raising the wrapper's PropertyChanged.
                // Example: with FIELD_FieldNr at 3, setting FieldNr to 5 first reports
                // "FIELD_FieldNr" changing and changed through the column setter. It then raises
                // PropertyChanged for "FieldNr". Setting FieldNr to 3 raises nothing.
                if (this.FIELD_FieldNr != value)
                {
                    // Going through the column property rather than the backing field is what
                    // makes the change tracker see the edit.
                    this.FIELD_FieldNr = value;
                    OnSPCFieldItemsForSamplePropertyChanged();
                }
            }
        }


        /// <summary>
        /// The name of the field. [FIELD_Name]
        /// </summary>
        public string FieldName
        {
            get
            {
                // FieldName reads FIELD_Name, the field's name column, not any FITM or SITM value.
                return this.FIELD_Name;
            }
            set
            {
                if (this.FIELD_Name != value)
                {
                    // A null value throws inside the FIELD_Name setter, so the wrapper
                    // notification below is never raised for it.
                    this.FIELD_Name = value;
                    OnSPCFieldItemsForSamplePropertyChanged();
                }
            }
        }


        /// <summary>
        /// The number of the sample. [SITM_SampleNr]
        /// </summary>
        public int SampleNr
        {
            get
            {
                return this.SITM_SampleNr;
            }
            set
            {
                if (this.SITM_SampleNr != value)
                {
                    // Only SITM_SampleNr changes; the other key columns of this row keep their
                    // values.
                    this.SITM_SampleNr = value;
                    OnSPCFieldItemsForSamplePropertyChanged();
                }
            }
        }


        /// <summary>
        /// The number of the field item. [SITM_ItemNr]
        /// </summary>
        public int ItemsNr
        {
            get
            {
                // ItemsNr exposes the sample item number SITM_ItemNr; FITM_ItemNr has no wrapper
                // and is reachable only by its column name.
                return this.SITM_ItemNr;
            }
            set
            {
                if (this.SITM_ItemNr != value)
                {
                    // Setting ItemsNr leaves FITM_ItemNr unchanged, so the two item numbers can
                    // diverge on this object.
                    this.SITM_ItemNr = value;
                    OnSPCFieldItemsForSamplePropertyChanged();
                }
            }
        }


        /// <summary>
        /// Value of the field item. [FITM_Value]
        /// </summary>
        public string ItemValue
        {
            get
            {
                // ItemValue exposes FITM_Value, the value column of the field item.
                return this.FITM_Value;
            }
            set
            {
                if (this.FITM_Value != value)
                {
                    // The FITM_Value setter throws for null before any notification, so ItemValue
                    // can never be set to null.
                    this.FITM_Value = value;
                    // CallerMemberName passes "ItemValue" here, so listeners receive the interface
                    // name rather than "FITM_Value".
                    OnSPCFieldItemsForSamplePropertyChanged();
                }
            }
        }

        #endregion

    }
}
