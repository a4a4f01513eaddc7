/*
 * Maps one row of the SPCDatabaseModel entity MSEN_MethodNotInSensor. The row is identified only
 * by a sensor serial number string paired with a method number, and it has no other columns and no
 * navigation properties. Both setters skip unchanged values; otherwise they run the partial
 * Changing hook, the change-tracker report, the store and the Changed hook, in that order.
 */
using System;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MSEN_MethodNotInSensor")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class MSEN_MethodNotInSensor : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MSEN_MethodNotInSensor object.
        /// </summary>
        public static MSEN_MethodNotInSensor CreateMSEN_MethodNotInSensor(global::System.String mSEN_SensorSerialNr, global::System.Int32 mSEN_MethodNr)
        {
            // Both parameters become key members. A null serial number is rejected by the
            // MSEN_SensorSerialNr setter, not by the factory itself.
            MSEN_MethodNotInSensor mSEN_MethodNotInSensor = new MSEN_MethodNotInSensor();
            mSEN_MethodNotInSensor.MSEN_SensorSerialNr = mSEN_SensorSerialNr;
            mSEN_MethodNotInSensor.MSEN_MethodNr = mSEN_MethodNr;
            return mSEN_MethodNotInSensor;
        }

        #endregion

        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String MSEN_SensorSerialNr
        {
            get
            {
                return _MSEN_SensorSerialNr;
            }
            set
            {
                // String != compares values ordinally, so "A1" and "a1" count as different serial
                // numbers and trigger the full change sequence.
                if (_MSEN_SensorSerialNr != value)
                {
                    OnMSEN_SensorSerialNrChanging(value);
                    ReportPropertyChanging("MSEN_SensorSerialNr");
                    // The false argument declares the column non-nullable, so SetValidValue throws
                    // for a null serial number. By then ReportPropertyChanging has already run.
                    _MSEN_SensorSerialNr = StructuralObject.SetValidValue(value, false);
                    ReportPropertyChanged("MSEN_SensorSerialNr");
                    OnMSEN_SensorSerialNrChanged();
                }
            }
        }
        private global::System.String _MSEN_SensorSerialNr;
        partial void OnMSEN_SensorSerialNrChanging(global::System.String value);
        partial void OnMSEN_SensorSerialNrChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int32 MSEN_MethodNr
        {
            get
            {
                return _MSEN_MethodNr;
            }
            set
            {
                // This is the same guard as the serial number. Together the two members form the
                // key, so changing either one on an attached entity is rejected by the change
                // tracker.
                if (_MSEN_MethodNr != value)
                {
                    OnMSEN_MethodNrChanging(value);
                    ReportPropertyChanging("MSEN_MethodNr");
                    _MSEN_MethodNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MSEN_MethodNr");
                    OnMSEN_MethodNrChanged();
                }
            }
        }
        private global::System.Int32 _MSEN_MethodNr;
        partial void OnMSEN_MethodNrChanging(global::System.Int32 value);
        partial void OnMSEN_MethodNrChanged();

        #endregion
    }
}
