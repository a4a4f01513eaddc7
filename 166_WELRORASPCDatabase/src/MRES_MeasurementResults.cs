/*
 * Defines a tracked database entity for one measurement result row and adapts it to the
 * ISPCMeasurementResult interface. Each mapped column lives in a private field behind a property
 * whose setter reports the change to the Entity Framework change tracker before and after storing
 * the value. A second set of properties, the interface members, wraps those mapped properties.
 * They assign only when the value differs, then raise a property change under the interface name
 * too, so a binding to either name sees the update. Two relationship properties reach the related
 * measurement and sensor setting history through the relationship manager. Instances order
 * themselves by the product of correlation and result.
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
    /// <summary>
    /// The mapping attributes link the class to the MRES_MeasurementResults entity of
    /// SPCDatabaseModel. IsReference = true makes the data contract serializer keep object
    /// identity, so a result and its related measurement can refer to each other without either
    /// being written out twice.
    /// </summary>
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "SPCDatabaseModel", Name = "MRES_MeasurementResults")]
    [DataContract(IsReference = true)]
    public class MRES_MeasurementResults :
        EntityObject,
        ISPCMeasurementResult, 
        IComparable
    {
        /// <summary>
        /// Returns only the raw Result formatted with the current culture, not the correlated value
        /// used for sorting; a Result of 10 with Correlation 0.98 prints as 10.
        /// </summary>
        public override string ToString()
        {
            return _MRES_Result.ToString();
        }

        /// <summary>
        /// Sets every non-nullable mapped property through its public setter, so change reports
        /// fire for each. MRES_SensorHistoryNr, MRES_LCL and MRES_UCL stay null, and both
        /// relationships stay empty until assigned; the new object is not attached to any context
        /// here.
        /// </summary>
        public static MRES_MeasurementResults CreateMRES_MeasurementResults(int mRES_SampleNr, int mRES_MeasurementNr, byte mRES_ResultNr, double mRES_Result, double mRES_Correlation, bool mRES_Export, long mRES_PrimaryKey, double mRES_LFL, double mRES_UFL, double mRES_LSL, double mRES_USL)
        {
            return new MRES_MeasurementResults
            {
                MRES_SampleNr = mRES_SampleNr,
                MRES_MeasurementNr = mRES_MeasurementNr,
                MRES_ResultNr = mRES_ResultNr,
                MRES_Result = mRES_Result,
                MRES_Correlation = mRES_Correlation,
                MRES_Export = mRES_Export,
                MRES_PrimaryKey = mRES_PrimaryKey,
                MRES_LFL = mRES_LFL,
                MRES_UFL = mRES_UFL,
                MRES_LSL = mRES_LSL,
                MRES_USL = mRES_USL
            };
        }

        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public int MRES_SampleNr
        {
            get
            {
                return _MRES_SampleNr;
            }
            // Every mapped setter calls ReportPropertyChanging before storing and
            // ReportPropertyChanged after, in that order, so the change tracker sees the old value
            // before it is replaced; outside the key property the report happens even when the new
            // value equals the old one.
            set
            {
                ReportPropertyChanging("MRES_SampleNr");
                _MRES_SampleNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_SampleNr");
            }
        }
        private int _MRES_SampleNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public int MRES_MeasurementNr
        {
            get
            {
                return _MRES_MeasurementNr;
            }
            set
            {
                ReportPropertyChanging("MRES_MeasurementNr");
                _MRES_MeasurementNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_MeasurementNr");
            }
        }
        private int _MRES_MeasurementNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public byte MRES_ResultNr
        {
            get
            {
                return _MRES_ResultNr;
            }
            set
            {
                ReportPropertyChanging("MRES_ResultNr");
                _MRES_ResultNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_ResultNr");
            }
        }
        private byte _MRES_ResultNr;

        /// <summary>
        /// Nullable column; unlike the other integer numbers it has no interface wrapper further
        /// down, so it changes only through this property and raises only the mapped-name
        /// notification.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<int> MRES_SensorHistoryNr
        {
            get
            {
                return _MRES_SensorHistoryNr;
            }
            set
            {
                ReportPropertyChanging("MRES_SensorHistoryNr");
                // Null is accepted and stored here, matching IsNullable = true on the attribute.
                _MRES_SensorHistoryNr = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_SensorHistoryNr");
            }
        }
        private Nullable<int> _MRES_SensorHistoryNr;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public double MRES_Result
        {
            get
            {
                return _MRES_Result;
            }
            set
            {
                ReportPropertyChanging("MRES_Result");
                _MRES_Result = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_Result");
            }
        }
        private double _MRES_Result;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public double MRES_Correlation
        {
            get
            {
                return _MRES_Correlation;
            }
            set
            {
                ReportPropertyChanging("MRES_Correlation");
                _MRES_Correlation = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_Correlation");
            }
        }
        private double _MRES_Correlation;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public bool MRES_Export
        {
            get
            {
                return _MRES_Export;
            }
            set
            {
                ReportPropertyChanging("MRES_Export");
                _MRES_Export = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_Export");
            }
        }
        private bool _MRES_Export;

        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public long MRES_PrimaryKey
        {
            get
            {
                return _MRES_PrimaryKey;
            }
            set
            {
                // Only the key setter skips the change reports when the value is the same, so
                // assigning an equal key leaves the change tracker untouched.
                if (_MRES_PrimaryKey != value)
                {
                    ReportPropertyChanging("MRES_PrimaryKey");
                    _MRES_PrimaryKey = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MRES_PrimaryKey");
                }
            }
        }
        private long _MRES_PrimaryKey;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public double MRES_LFL
        {
            get
            {
                return _MRES_LFL;
            }
            set
            {
                ReportPropertyChanging("MRES_LFL");
                _MRES_LFL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_LFL");
            }
        }
        private double _MRES_LFL;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public double MRES_UFL
        {
            get
            {
                return _MRES_UFL;
            }
            set
            {
                ReportPropertyChanging("MRES_UFL");
                _MRES_UFL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_UFL");
            }
        }
        private double _MRES_UFL;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public double MRES_LSL
        {
            get
            {
                return _MRES_LSL;
            }
            set
            {
                ReportPropertyChanging("MRES_LSL");
                _MRES_LSL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_LSL");
            }
        }
        private double _MRES_LSL;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public double MRES_USL
        {
            get
            {
                return _MRES_USL;
            }
            set
            {
                ReportPropertyChanging("MRES_USL");
                _MRES_USL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_USL");
            }
        }
        private double _MRES_USL;

        /// <summary>
        /// MRES_LCL and MRES_UCL are nullable and, like MRES_SensorHistoryNr, have no interface
        /// wrapper, so setting them raises only the mapped-name notification.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<double> MRES_LCL
        {
            get
            {
                return _MRES_LCL;
            }
            set
            {
                ReportPropertyChanging("MRES_LCL");
                _MRES_LCL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_LCL");
            }
        }
        private Nullable<double> _MRES_LCL;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<double> MRES_UCL
        {
            get
            {
                return _MRES_UCL;
            }
            set
            {
                ReportPropertyChanging("MRES_UCL");
                _MRES_UCL = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MRES_UCL");
            }
        }
        private Nullable<double> _MRES_UCL;
        #endregion

        #region Navigation Properties

        /// <summary>
        /// The getter returns the Value of the entity reference, which is null when no related
        /// measurement is set or loaded. XmlIgnore and SoapIgnore keep it out of XML and SOAP
        /// output, while DataMember keeps it in data contract output.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MRES_MeasurementResults_MEAS_Measurements", "MEAS_Measurements")]
        public MEAS_Measurements MEAS_Measurements
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRES_MeasurementResults_MEAS_Measurements", "MEAS_Measurements").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRES_MeasurementResults_MEAS_Measurements", "MEAS_Measurements").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<MEAS_Measurements> MEAS_MeasurementsReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRES_MeasurementResults_MEAS_Measurements", "MEAS_Measurements");
            }
            set
            {
                // A null reference object is ignored rather than cleared, so passing null leaves
                // the existing reference in place and this setter can only initialize it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MEAS_Measurements>("SPCDatabaseModel.FK_MRES_MeasurementResults_MEAS_Measurements", "MEAS_Measurements", value);
                }
            }
        }

        /// <summary>
        /// Same pattern as the measurement relationship, applied to the sensor setting history
        /// association.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory")]
        public SHIS_SensorSettingHistory SHIS_SensorSettingHistory
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory").Value = value;
            }
        }

        [BrowsableAttribute(false)]
        [DataMember()]
        public EntityReference<SHIS_SensorSettingHistory> SHIS_SensorSettingHistoryReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MRES_MeasurementResults_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// CallerMemberName fills name with the calling property, so a call from inside the
        /// SampleNr setter raises PropertyChanged for SampleNr; the mapped setter has already
        /// raised it for MRES_SampleNr.
        /// </summary>
        private void OnSPCMeasurementResultPropertyChanged([CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        #region ISPCMeasurementResult
		
        /// <summary>
        /// The other object's CorrelatedResult arrives as a boxed nullable double, so
        /// double.CompareTo(object) is used. Correlated values 9.8 and 12.0 compare as -1. A null
        /// argument or an object of another type produces null, which double.CompareTo ranks below
        /// this value, returning 1. A NaN correlated value sorts before every number.
        /// </summary>
        public int CompareTo(object obj) => (CorrelatedResult).CompareTo((obj as MRES_MeasurementResults)?.CorrelatedResult);

        public int SampleNr
        {
            get { return MRES_SampleNr; }
            set
            {
                // The inequality guard means assigning an equal value raises no notification at
                // all, neither for the interface name nor for the mapped name.
                if (MRES_SampleNr != value)
                {
                    MRES_SampleNr = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        public int MeasurementNr
        {
            get { return MRES_MeasurementNr; }
            set
            {
                if (MRES_MeasurementNr != value)
                {
                    MRES_MeasurementNr = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        public byte ResultNr
        {
            get { return MRES_ResultNr; }
            set
            {
                if (MRES_ResultNr != value)
                {
                    MRES_ResultNr = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        public double Result
        {
            get { return MRES_Result; }
            set
            {
                // For doubles NaN never equals itself, so assigning NaN over NaN still counts as a
                // change and raises every notification again.
                if (MRES_Result != value)
                {
                    MRES_Result = value;
                    // Result feeds CorrelatedResult, so a second notification is raised for the
                    // derived value; without it a binding to CorrelatedResult would keep showing
                    // the old product.
                    OnSPCMeasurementResultPropertyChanged(); 
                    OnSPCMeasurementResultPropertyChanged(nameof(CorrelatedResult));
                }
            }
        }

        public double Correlation
        {
            get { return MRES_Correlation; }
            set
            {
                if (MRES_Correlation != value)
                {
                    MRES_Correlation = value;
                    OnSPCMeasurementResultPropertyChanged();
                    // Same reason as in Result: changing the factor changes CorrelatedResult.
                    OnSPCMeasurementResultPropertyChanged(nameof(CorrelatedResult));
                }
            }
        }

        /// <summary>
        /// Computed on each read and neither stored nor mapped; with Correlation 0.98 and Result
        /// 10.0 it is 9.8, and a Correlation of 0 gives 0 whatever the result.
        /// </summary>
        public double CorrelatedResult => Correlation * Result;

        /// <summary>
        /// Plain auto-property with no mapping attribute, no DataMember and no change notification.
        /// It is neither saved to the database nor written by the data contract serializer, and
        /// bindings are not told when it changes.
        /// </summary>
        public double CalculatedResult { get; set; }

        public bool Export
        {
            get { return MRES_Export; }
            set
            {
                if (MRES_Export != value)
                {
                    MRES_Export = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The four limit wrappers follow the SampleNr pattern, differing only in the mapped
        /// property they forward to.
        /// </summary>
        public double LFL
        {
            get { return MRES_LFL; }
            set
            {
                if (MRES_LFL != value)
                {
                    MRES_LFL = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        public double UFL
        {
            get { return MRES_UFL; }
            set
            {
                if (MRES_UFL != value)
                {
                    MRES_UFL = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        public double LSL
        {
            get { return MRES_LSL; }
            set
            {
                if (MRES_LSL != value)
                {
                    MRES_LSL = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        public double USL
        {
            get { return MRES_USL; }
            set
            {
                if (MRES_USL != value)
                {
                    MRES_USL = value;
                    OnSPCMeasurementResultPropertyChanged();
                }
            }
        }

        #endregion 
    }
}
