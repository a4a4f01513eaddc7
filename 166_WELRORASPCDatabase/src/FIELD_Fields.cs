/*
 * Entity Framework entity for the SPCDatabaseModel type FIELD_Fields, keyed by field number, with
 * a required name, a control byte, a tester-specific flag and an optional input mask. It is the
 * one side of two relationships. The FFLD_FormFields collection is the inverse of
 * FFLD_FormFields.FIELD_Fields, and FITM_FieldItems holds the rows of
 * FK_FITM_FieldItems_FIELD_Fields. The ISPCFields members wrap the mapped properties. Each setter
 * compares with the current value, assigns through the EF setter, which reports to the change
 * tracker, and then raises PropertyChanged under the interface name.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace WELRORA.SPCDatabase
{
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="FIELD_Fields")]
    public class FIELD_Fields : EntityObject, ISPCFields
    {
        /// <summary>
        /// Builds a detached field with the four non-nullable columns. A null name throws a
        /// ConstraintException from the FIELD_Name setter. The input mask stays null.
        /// </summary>
        public static FIELD_Fields CreateFIELD_Fields(int fIELD_FieldNr, string fIELD_Name, byte fIELD_Control, bool fIELD_ValuesTesterSpecific)
        {
            FIELD_Fields fIELD_Fields = new FIELD_Fields();
            fIELD_Fields.FIELD_FieldNr = fIELD_FieldNr;
            fIELD_Fields.FIELD_Name = fIELD_Name;
            fIELD_Fields.FIELD_Control = fIELD_Control;
            fIELD_Fields.FIELD_ValuesTesterSpecific = fIELD_ValuesTesterSpecific;
            return fIELD_Fields;
        }
    
        #region Properties
            /// <summary>
            /// Entity key. The setter stores and reports only when the number actually changes.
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
                    if (_FIELD_FieldNr != value)
                    {
                        ReportPropertyChanging("FIELD_FieldNr");
                        _FIELD_FieldNr = StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("FIELD_FieldNr");
                    }
                }
            }
            /// <summary>
            /// Backing field for the key. Write it only through FIELD_FieldNr, so that the change
            /// tracker sees the edit.
            /// </summary>
            private int _FIELD_FieldNr;
    
            /// <summary>
            /// Required name: SetValidValue(value, false) rejects null with a ConstraintException.
            /// Repeating the current value still reports a change.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public string FIELD_Name
            {
                get
                {
                    return _FIELD_Name;
                }
                set
                {
                    ReportPropertyChanging("FIELD_Name");
                    _FIELD_Name = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("FIELD_Name");
                }
            }
            private string _FIELD_Name;
    
            /// <summary>
            /// Control byte, 0 through 255. Every assignment reports a change.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public byte FIELD_Control
            {
                get
                {
                    return _FIELD_Control;
                }
                set
                {
                    ReportPropertyChanging("FIELD_Control");
                    _FIELD_Control = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FIELD_Control");
                }
            }
            private byte _FIELD_Control;
    
            /// <summary>
            /// Optional mask. SetValidValue(value, true) accepts null, so a mask can be cleared.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public string FIELD_InputMask
            {
                get
                {
                    return _FIELD_InputMask;
                }
                set
                {
                    ReportPropertyChanging("FIELD_InputMask");
                    _FIELD_InputMask = StructuralObject.SetValidValue(value, true);
                    ReportPropertyChanged("FIELD_InputMask");
                }
            }
            private string _FIELD_InputMask;
    
            /// <summary>
            /// Required flag that reports a change on every assignment.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public bool FIELD_ValuesTesterSpecific
            {
                get
                {
                    return _FIELD_ValuesTesterSpecific;
                }
                set
                {
                    ReportPropertyChanging("FIELD_ValuesTesterSpecific");
                    _FIELD_ValuesTesterSpecific = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FIELD_ValuesTesterSpecific");
                }
            }
            private bool _FIELD_ValuesTesterSpecific;
        #endregion

        #region Navigation Properties
            /// <summary>
            /// All form-field rows that point to this field. This is the inverse end of the
            /// relationship behind FFLD_FormFields.FIELD_Fields, so the context keeps both ends
            /// consistent when one side is changed. A null assignment is ignored. A non-null
            /// collection is handed to InitializeRelatedCollection.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnore()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_FFLD_FormFields_FIELD_Fields", "FFLD_FormFields")]
            public EntityCollection<FFLD_FormFields> FFLD_FormFields
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FFLD_FormFields>("SPCDatabaseModel.FK_FFLD_FormFields_FIELD_Fields", "FFLD_FormFields");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FFLD_FormFields>("SPCDatabaseModel.FK_FFLD_FormFields_FIELD_Fields", "FFLD_FormFields", value);
                    }
                }
            }
            
            /// <summary>
            /// Item rows of this field through FK_FITM_FieldItems_FIELD_Fields. Like the other
            /// navigation properties, it is serialized by data contract but skipped by the XML and
            /// SOAP serializers, and null assignments are ignored.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnore()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_FITM_FieldItems_FIELD_Fields", "FITM_FieldItems")]
            public EntityCollection<FITM_FieldItems> FITM_FieldItems
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FITM_FieldItems>("SPCDatabaseModel.FK_FITM_FieldItems_FIELD_Fields", "FITM_FieldItems");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FITM_FieldItems>("SPCDatabaseModel.FK_FITM_FieldItems_FIELD_Fields", "FITM_FieldItems", value);
                    }
                }
            }
        #endregion

        /// <summary>
        /// Raises PropertyChanged under the given name. With no argument, CallerMemberName supplies
        /// the calling member's name.
        /// </summary>
        private void OnSPCFieldPropertyChanged([CallerMemberName] string name = "")
        {
            this.OnPropertyChanged(name);
        }

        #region ISPCField Members

        /// <summary>
        /// Interface view of the key. An unchanged number raises nothing. A new one is reported as
        /// FIELD_FieldNr by the EF setter and then as FieldNr.
        /// </summary>
        public int FieldNr
        {
            get { return this.FIELD_FieldNr; }
            set
            {
                if (this.FIELD_FieldNr != value)
                {
                    this.FIELD_FieldNr = value;

                    this.OnSPCFieldPropertyChanged("FieldNr");
                }
            }
        }

        /// <summary>
        /// The string != operator compares content. Assigning null over an existing name passes
        /// this check and then throws in the FIELD_Name setter, because that column is
        /// non-nullable. If both values are null, nothing happens.
        /// </summary>
        public string Name
        {
            get { return this.FIELD_Name; }
            set
            {
                if (this.FIELD_Name != value)
                {
                    this.FIELD_Name = value;

                    this.OnSPCFieldPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Exposes FIELD_Control under the name FieldControl. The equality check stops an identical
        /// byte from raising either notification.
        /// </summary>
        public byte FieldControl
        {
            get { return this.FIELD_Control; }
            set
            {
                if (this.FIELD_Control != value)
                {
                    this.FIELD_Control = value;

                    this.OnSPCFieldPropertyChanged("FieldControl");
                }
            }
        }

        /// <summary>
        /// Both sides may be null here. Clearing a set mask passes the check, is stored as null and
        /// raises InputMask.
        /// </summary>
        public string InputMask
        {
            get { return this.FIELD_InputMask; }
            set
            {
                if (this.FIELD_InputMask != value)
                {
                    this.FIELD_InputMask = value;

                    this.OnSPCFieldPropertyChanged("InputMask");
                }
            }
        }

        /// <summary>
        /// Same compare, assign and notify sequence, over FIELD_ValuesTesterSpecific.
        /// </summary>
        public bool ValuesTesterSpecific
        {
            get { return this.FIELD_ValuesTesterSpecific; }
            set
            {
                if (this.FIELD_ValuesTesterSpecific != value)
                {
                    this.FIELD_ValuesTesterSpecific = value;

                    this.OnSPCFieldPropertyChanged("ValuesTesterSpecific");
                }
            }
        }

        #endregion
    }
}
