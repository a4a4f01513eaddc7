/*
 * Entity Framework entity for the SPCDatabaseModel type FFLD_FormFields, keyed by the pair of form
 * number and field number, with a line number, a filter flag and an optional barcode parser byte
 * array. It links to one FIELD_Fields through the relationship FK_FFLD_FormFields_FIELD_Fields,
 * whose other end is FIELD_Fields.FFLD_FormFields. The class also implements ISPCFormFields, whose
 * properties wrap the mapped ones. A wrapper first lets the EF setter report to the change
 * tracker, then raises PropertyChanged under the interface name, so listeners bound to FormNr,
 * FieldNr, LineNr or BarcodeParser are notified as well.
 */
using System;
using System.ComponentModel;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WELRORA.SharedClasses;

namespace WELRORA.SPCDatabase
{
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="FFLD_FormFields")]
    public class FFLD_FormFields : EntityObject, ISPCFormFields
    {
        /// <summary>
        /// Creates a detached row holding the four non-nullable columns. The barcode parser stays
        /// null, which its nullable mapping allows.
        /// </summary>
        public static FFLD_FormFields CreateFFLD_FormFields(int fFLD_FormNr, int fFLD_FieldNr, int fFLD_LineNr, bool fFLD_Filter)
        {
            FFLD_FormFields fFLD_FormFields = new FFLD_FormFields();
            fFLD_FormFields.FFLD_FormNr = fFLD_FormNr;
            fFLD_FormFields.FFLD_FieldNr = fFLD_FieldNr;
            fFLD_FormFields.FFLD_LineNr = fFLD_LineNr;
            fFLD_FormFields.FFLD_Filter = fFLD_Filter;
            return fFLD_FormFields;
        }
    
        #region Properties
            /// <summary>
            /// First half of the composite key. The setter skips storing and reporting when the
            /// number is unchanged.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public int FFLD_FormNr
            {
                get
                {
                    return _FFLD_FormNr;
                }
                set
                {
                    if (_FFLD_FormNr != value)
                    {
                        ReportPropertyChanging("FFLD_FormNr");
                        _FFLD_FormNr = StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("FFLD_FormNr");
                    }
                }
            }
            private int _FFLD_FormNr;
    
            /// <summary>
            /// Second half of the composite key, with the same equality guard. Together with the
            /// form number it must be unique, so each form holds a given field number at most once.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public int FFLD_FieldNr
            {
                get
                {
                    return _FFLD_FieldNr;
                }
                set
                {
                    if (_FFLD_FieldNr != value)
                    {
                        ReportPropertyChanging("FFLD_FieldNr");
                        _FFLD_FieldNr = StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("FFLD_FieldNr");
                    }
                }
            }
            private int _FFLD_FieldNr;
    
            /// <summary>
            /// Non-key line number, so no guard applies and every assignment reports a change, even
            /// an identical one.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public int FFLD_LineNr
            {
                get
                {
                    return _FFLD_LineNr;
                }
                set
                {
                    ReportPropertyChanging("FFLD_LineNr");
                    _FFLD_LineNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FFLD_LineNr");
                }
            }
            private int _FFLD_LineNr;
    
            /// <summary>
            /// Optional raw bytes. SetValidValue(value, true) lets null through. The getter passes
            /// the field through GetValidValue rather than returning it directly.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
            [DataMemberAttribute()]
            public byte[] FFLD_BarcodeParser
            {
                get
                {
                    return StructuralObject.GetValidValue(_FFLD_BarcodeParser);
                }
                set
                {
                    ReportPropertyChanging("FFLD_BarcodeParser");
                    _FFLD_BarcodeParser = StructuralObject.SetValidValue(value, true);
                    ReportPropertyChanged("FFLD_BarcodeParser");
                }
            }
            private byte[] _FFLD_BarcodeParser;
    
            /// <summary>
            /// Required flag that reports a change on every assignment.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public bool FFLD_Filter
            {
                get
                {
                    return _FFLD_Filter;
                }
                set
                {
                    ReportPropertyChanging("FFLD_Filter");
                    _FFLD_Filter = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FFLD_Filter");
                }
            }
            private bool _FFLD_Filter;
        #endregion

        #region Navigation Properties
            /// <summary>
            /// Related field entity, found through the relationship manager by relationship name
            /// and target role. Value is null when no related entity is loaded or set. XmlIgnore
            /// and SoapIgnore keep it out of XML and SOAP output. DataMember keeps it in data
            /// contract serialization, where IsReference=true lets the back link through
            /// FIELD_Fields.FFLD_FormFields serialize without looping.
            /// </summary>
            [XmlIgnoreAttribute()]
            [SoapIgnore()]
            [DataMemberAttribute()]
            [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_FFLD_FormFields_FIELD_Fields", "FIELD_Fields")]
            public FIELD_Fields FIELD_Fields
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FIELD_Fields>("SPCDatabaseModel.FK_FFLD_FormFields_FIELD_Fields", "FIELD_Fields").Value;
                }
                set
                {
                    ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FIELD_Fields>("SPCDatabaseModel.FK_FFLD_FormFields_FIELD_Fields", "FIELD_Fields").Value = value;
                }
            }
            /// <summary>
            /// Exposes the EntityReference itself, for example to load the related field explicitly
            /// or to check whether it is loaded. A null assignment is ignored. A non-null one is
            /// passed to InitializeRelatedReference. BrowsableAttribute(false) hides it from
            /// property grids.
            /// </summary>
            [BrowsableAttribute(false)]
            [DataMemberAttribute()]
            public EntityReference<FIELD_Fields> FIELD_FieldsReference
            {
                get
                {
                    return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<FIELD_Fields>("SPCDatabaseModel.FK_FFLD_FormFields_FIELD_Fields", "FIELD_Fields");
                }
                set
                {
                    if ((value != null))
                    {
                        ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<FIELD_Fields>("SPCDatabaseModel.FK_FFLD_FormFields_FIELD_Fields", "FIELD_Fields", value);
                    }
                }
            }
        #endregion

        /// <summary>
        /// Raises PropertyChanged under the given name. With no argument, CallerMemberName supplies
        /// the caller, so a call from inside the LineNr setter without an argument would report
        /// "LineNr".
        /// </summary>
        private void OnSPCFormFieldPropertyChanged([CallerMemberName] string name = "")
        {
            this.OnPropertyChanged(name);
        }

        #region ISPCFormFields Members

        /// <summary>
        /// Interface view of FFLD_FormNr. An unchanged value raises nothing. Otherwise the EF
        /// setter reports FFLD_FormNr, and then FormNr is raised as a second notification.
        /// </summary>
        public int FormNr
        {
            get { return this.FFLD_FormNr; }
            set
            {
                if (this.FFLD_FormNr != value)
                {
                    this.FFLD_FormNr = value;

                    this.OnSPCFormFieldPropertyChanged("FormNr");
                }
            }
        }

        /// <summary>
        /// Same pattern as FormNr, over the second key column FFLD_FieldNr.
        /// </summary>
        public int FieldNr
        {
            get { return this.FFLD_FieldNr; }
            set
            {
                if (this.FFLD_FieldNr != value)
                {
                    this.FFLD_FieldNr = value;

                    this.OnSPCFormFieldPropertyChanged("FieldNr");
                }
            }
        }

        /// <summary>
        /// The guard here adds an equality check that the FFLD_LineNr setter lacks, so assigning
        /// the same line number through this property raises nothing.
        /// </summary>
        public int LineNr
        {
            get { return this.FFLD_LineNr; }
            set
            {
                if (this.FFLD_LineNr != value)
                {
                    this.FFLD_LineNr = value;

                    this.OnSPCFormFieldPropertyChanged("LineNr");
                }
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this one has no equality check, so every assignment raises
        /// BarcodeParser. The getter returns the backing field directly, without going through the
        /// GetValidValue call in FFLD_BarcodeParser.
        /// </summary>
        public byte[] BarcodeParser
        {
            get { return this._FFLD_BarcodeParser; }
            set
            {
                this.FFLD_BarcodeParser = value;

                this.OnSPCFormFieldPropertyChanged("BarcodeParser");
            }
        }

        /// <summary>
        /// Read-only link to the related field, typed as ISPCFields. It is null whenever
        /// FIELD_Fields is null, for example before the reference is loaded.
        /// </summary>
        public ISPCFields FieldReference
        {
            get { return this.FIELD_Fields; }
        }

        #endregion
    }
}
