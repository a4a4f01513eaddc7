/*
 * Maps one row of the SPCDatabaseModel entity "View_FIELDS" onto an Entity Framework EntityObject
 * so the object context can materialize, track and serialize it. FIELD_FieldNr, FIELD_Name and
 * FIELD_Control together form the entity key, and the static factory fills exactly those three.
 * Every property setter brackets the field write with ReportPropertyChanging and
 * ReportPropertyChanged, so the context's change tracker sees each edit. The key setters skip the
 * whole sequence when the new value equals the stored one. ROWID and FIELD_InputMask are the
 * nullable, non-key columns.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace WELRORA.SPCDatabase
{
    /// <summary>Entity type to be used by the SPC database context.</summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="View_FIELDS")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class View_FIELDS : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new View_FIELDS object.
        /// </summary>
        /// <param name="fIELD_FieldNr">Initial value of the FIELD_FieldNr property.</param>
        /// <param name="fIELD_Name">Initial value of the FIELD_Name property.</param>
        /// <param name="fIELD_Control">Initial value of the FIELD_Control property.</param>
        public static View_FIELDS CreateView_FIELDS(int fIELD_FieldNr, global::System.String fIELD_Name, global::System.Byte fIELD_Control)
        {
            // Only the three key columns are set here, so ROWID and FIELD_InputMask stay null
            // until assigned; each assignment goes through the property setter and its
            // notifications.
            View_FIELDS view_FIELDS = new View_FIELDS();
            view_FIELDS.FIELD_FieldNr = fIELD_FieldNr;
            view_FIELDS.FIELD_Name = fIELD_Name;
            view_FIELDS.FIELD_Control = fIELD_Control;
            return view_FIELDS;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int64> ROWID
        {
            get
            {
                return _ROWID;
            }
            set
            {
                // Unlike the key setters there is no equality check, so assigning the current
                // value still reports a change for "ROWID".
                ReportPropertyChanging("ROWID");
                _ROWID = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("ROWID");
            }
        }
        /// <summary>
        /// Backing field read and written only through ROWID; null means the column has no value.
        /// </summary>
        private Nullable<global::System.Int64> _ROWID;
    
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
                // Equality guard: assigning the value already stored raises no changing or changed
                // notification and leaves the field untouched.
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
                    // The false argument marks the column as non-nullable, so SetValidValue throws
                    // for null; CreateView_FIELDS(1, null, 0) fails at this line before the field
                    // is written.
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
                    // Being a Byte, FIELD_Control can only hold 0 to 255; SetValidValue returns
                    // the value as is.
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
                // No equality guard here, so every assignment, even of the same mask, reports a
                // change for "FIELD_InputMask".
                ReportPropertyChanging("FIELD_InputMask");
                // The true argument allows null, matching IsNullable=true on this column.
                _FIELD_InputMask = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("FIELD_InputMask");
            }
        }
        private global::System.String _FIELD_InputMask;

        #endregion

    }
}
