/*
 * Maps one row of the View_FIELD_FITM entity in SPCDatabaseModel onto an Entity Framework
 * EntityObject, combining FITM item columns with FIELD columns. Six of its seven properties are
 * flagged as parts of the entity key, so a row is identified only by all of them together. Each
 * key setter skips unchanged values before reporting to the change tracker. The one non-key
 * column, FIELD_InputMask, is nullable and reports every assignment. ToString shows the item
 * value, and the static factory fills every key column.
 */
using System;
using System.Runtime.Serialization;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Xml.Serialization;


namespace WELRORA.SPCDatabase
{
    [EdmEntityTypeAttribute(NamespaceName = "SPCDatabaseModel", Name = "View_FIELD_FITM")]
    [Serializable()]
    [DataContract(IsReference = true)]
    public class View_FIELD_FITM : EntityObject
    {
        /// <summary>
        /// Like every key column here, the setter returns early when the value is unchanged, so
        /// reassigning the same value is not reported; the change tracker rejects real changes to
        /// key members of an attached entity.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public int FITM_IndexNr
        {
            get
            {
                return _FITM_IndexNr;
            }
            set
            {
                if (_FITM_IndexNr != value)
                {
                    ReportPropertyChanging("FITM_IndexNr");
                    _FITM_IndexNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("FITM_IndexNr");
                }
            }
        }
        private int _FITM_IndexNr;
    
        /// <summary>
        /// SetValidValue with false throws ConstraintException on null, but the equality guard runs
        /// first. Assigning null to a fresh instance, whose field is already null, is skipped
        /// without throwing, while replacing a non-null value with null throws; FIELD_Name behaves
        /// the same way.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public string FITM_Value
        {
            get
            {
                return _FITM_Value;
            }
            set
            {
                if (_FITM_Value != value)
                {
                    ReportPropertyChanging("FITM_Value");
                    _FITM_Value = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("FITM_Value");
                }
            }
        }
        private string _FITM_Value;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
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
        private int _FIELD_FieldNr;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public string FIELD_Name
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
                    _FIELD_Name = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("FIELD_Name");
                }
            }
        }
        private string _FIELD_Name;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public byte FIELD_Control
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
        private byte _FIELD_Control;
    
        /// <summary>
        /// The only column outside the key and the only nullable one: passing true lets
        /// SetValidValue accept null, and with no equality guard every assignment is reported as a
        /// change.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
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
    
        [XmlInclude(typeof(View_FIELD_FITM))]
        public override string ToString()
        {
            return FITM_Value;
        }
        /// <summary>
        /// Creates a row, not yet attached to any context, with all six key columns set and
        /// FIELD_InputMask left null. On this fresh instance a null fITM_Value or fIELD_Name meets
        /// the equality guard and does not throw.
        /// </summary>
        public static View_FIELD_FITM CreateView_FIELD_FITM(int fITM_ItemNr, int fITM_IndexNr, string fITM_Value, int fIELD_FieldNr, string fIELD_Name, byte fIELD_Control)
        {
            return new View_FIELD_FITM
            {
                FITM_ItemNr = fITM_ItemNr,
                FITM_IndexNr = fITM_IndexNr,
                FITM_Value = fITM_Value,
                FIELD_FieldNr = fIELD_FieldNr,
                FIELD_Name = fIELD_Name,
                FIELD_Control = fIELD_Control
            };
        }
    }
}
