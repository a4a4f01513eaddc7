/*
 * Entity Framework entity for the SPCDatabaseModel type CURU_CurrentUserUnits, keyed by a byte
 * result number and holding a unit name, a numeric factor, a picture string, a unit string and a
 * decimal count. Instances come either from the static factory or from an object context. Every
 * property setter tells the change tracker before and after it stores a value, so a tracked
 * instance is marked modified. Because the key is a byte, at most 256 distinct result numbers can
 * exist.
 */
namespace WELRORA.SPCDatabase
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="CURU_CurrentUserUnits")]
    public class CURU_CurrentUserUnits : EntityObject
    {
        /// <summary>
        /// Builds a detached instance and sets all six properties, since every column is
        /// non-nullable. A null for any of the three strings makes that setter throw a
        /// ConstraintException from SetValidValue(value, false). The assignments go through the
        /// public setters, so the change-reporting calls run even though nothing tracks the new
        /// object yet.
        /// </summary>
        public static CURU_CurrentUserUnits CreateCURU_CurrentUserUnits(byte cURU_CurrentUserUnits_ResultNr, string cURU_CurrentUserUnit_UnitName, double cURU_CurrentUserUnit_UnitFactor, string cURU_CurrentUserUnit_UnitPicture, string cURU_CurrentUserUnit_Unit, byte cURU_CurrentUserUnit_Decimals)
        {
            CURU_CurrentUserUnits cURU_CurrentUserUnits = new CURU_CurrentUserUnits();
            cURU_CurrentUserUnits.CURU_CurrentUserUnits_ResultNr = cURU_CurrentUserUnits_ResultNr;
            cURU_CurrentUserUnits.CURU_CurrentUserUnit_UnitName = cURU_CurrentUserUnit_UnitName;
            cURU_CurrentUserUnits.CURU_CurrentUserUnit_UnitFactor = cURU_CurrentUserUnit_UnitFactor;
            cURU_CurrentUserUnits.CURU_CurrentUserUnit_UnitPicture = cURU_CurrentUserUnit_UnitPicture;
            cURU_CurrentUserUnits.CURU_CurrentUserUnit_Unit = cURU_CurrentUserUnit_Unit;
            cURU_CurrentUserUnits.CURU_CurrentUserUnit_Decimals = cURU_CurrentUserUnit_Decimals;
            return cURU_CurrentUserUnits;
        }

        #region Properties
            /// <summary>
            /// Entity key, limited by its type to 0 through 255. The setter stores and reports only
            /// when the value differs. For example, passing 0 to the factory on a fresh object
            /// leaves the default 0 in place and raises no notifications.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
            [DataMemberAttribute()]
            public byte CURU_CurrentUserUnits_ResultNr
            {
                get
                {
                    return _CURU_CurrentUserUnits_ResultNr;
                }
                set
                {
                    if (_CURU_CurrentUserUnits_ResultNr != value)
                    {
                        ReportPropertyChanging("CURU_CurrentUserUnits_ResultNr");
                        _CURU_CurrentUserUnits_ResultNr = StructuralObject.SetValidValue(value);
                        ReportPropertyChanged("CURU_CurrentUserUnits_ResultNr");
                    }
                }
            }
            /// <summary>
            /// Backing field that the getter returns as is. Write it only through the property, so
            /// that the change tracker is informed.
            /// </summary>
            private byte _CURU_CurrentUserUnits_ResultNr;
    
            /// <summary>
            /// Required name. Unlike the key, this setter reports a change even when the same
            /// string is assigned again. It rejects null with a ConstraintException.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public string CURU_CurrentUserUnit_UnitName
            {
                get
                {
                    return _CURU_CurrentUserUnit_UnitName;
                }
                set
                {
                    ReportPropertyChanging("CURU_CurrentUserUnit_UnitName");
                    _CURU_CurrentUserUnit_UnitName = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CURU_CurrentUserUnit_UnitName");
                }
            }
            private string _CURU_CurrentUserUnit_UnitName;
    
            /// <summary>
            /// The factor is stored as given. SetValidValue applies no range check to a double, so
            /// zero or negative factors pass unchanged.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public double CURU_CurrentUserUnit_UnitFactor
            {
                get
                {
                    return _CURU_CurrentUserUnit_UnitFactor;
                }
                set
                {
                    ReportPropertyChanging("CURU_CurrentUserUnit_UnitFactor");
                    _CURU_CurrentUserUnit_UnitFactor = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CURU_CurrentUserUnit_UnitFactor");
                }
            }
            private double _CURU_CurrentUserUnit_UnitFactor;
    
            /// <summary>
            /// Required string, handled like the name: null is rejected, and assigning an identical
            /// value still reports a change.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public string CURU_CurrentUserUnit_UnitPicture
            {
                get
                {
                    return _CURU_CurrentUserUnit_UnitPicture;
                }
                set
                {
                    ReportPropertyChanging("CURU_CurrentUserUnit_UnitPicture");
                    _CURU_CurrentUserUnit_UnitPicture = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CURU_CurrentUserUnit_UnitPicture");
                }
            }
            private string _CURU_CurrentUserUnit_UnitPicture;
    
            /// <summary>
            /// Required string with the same null rule and unconditional change reporting as the
            /// other text columns.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public string CURU_CurrentUserUnit_Unit
            {
                get
                {
                    return _CURU_CurrentUserUnit_Unit;
                }
                set
                {
                    ReportPropertyChanging("CURU_CurrentUserUnit_Unit");
                    _CURU_CurrentUserUnit_Unit = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("CURU_CurrentUserUnit_Unit");
                }
            }
            private string _CURU_CurrentUserUnit_Unit;
    
            /// <summary>
            /// The byte type bounds the decimal count to 0 through 255. Every assignment reports a
            /// change, including one that repeats the current value.
            /// </summary>
            [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
            [DataMemberAttribute()]
            public byte CURU_CurrentUserUnit_Decimals
            {
                get
                {
                    return _CURU_CurrentUserUnit_Decimals;
                }
                set
                {
                    ReportPropertyChanging("CURU_CurrentUserUnit_Decimals");
                    _CURU_CurrentUserUnit_Decimals = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("CURU_CurrentUserUnit_Decimals");
                }
            }
            private byte _CURU_CurrentUserUnit_Decimals;
        #endregion
    
    }
}
