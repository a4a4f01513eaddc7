/*
 * Maps one measurement row to an Entity Framework EntityObject and adds the measurement interfaces
 * on top of it. Scalar columns live in backing fields. Their setters call optional partial hooks
 * and report each change to the change tracker, and foreign-key relations are read through the
 * RelationshipManager by association name. The interface properties wrap those columns and raise
 * PropertyChanged for themselves and for each property derived from them; they also turn the
 * integer date and time columns into DateTimeOffset values. Result data arrives through
 * SetSPCResults, which stores the result list and rebuilds the dynamic SPCResults object, while
 * Data collects the measurement's and its sample's text values for placeholder handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.ViewModels;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using EntityState = System.Data.Entity.EntityState;

namespace WELRORA.SPCDatabase
{
	#region Entities

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MEAS_Measurements")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public partial class MEAS_Measurements : EntityObject, ISPCMeasurement, ISPCMeasurementData, IEnvironmentForExpressionEvaluators
	{
		#region Factory Method
	
		/// <summary>
		/// Create a new MEAS_Measurements object.
		/// </summary>
		/// <param name="mEAS_Index">Initial value of the MEAS_Index property.</param>
		/// <param name="mEAS_SampleNr">Initial value of the MEAS_SampleNr property.</param>
		/// <param name="mEAS_MeasurementNr">Initial value of the MEAS_MeasurementNr property.</param>
		/// <param name="mEAS_Disabled">Initial value of the MEAS_Disabled property.</param>
		/// <param name="mEAS_PerformAutograding">Initial value of the MEAS_PerformAutograding property.</param>
		public static MEAS_Measurements CreateMEAS_Measurements(long mEAS_Index, int mEAS_SampleNr, int mEAS_MeasurementNr, bool mEAS_Disabled, bool mEAS_PerformAutograding)
		{
			// The factory fills only the non-nullable columns; every nullable column, string and
			// navigation property keeps its default until set. Each assignment goes through the
			// full property setter, so the partial hooks and the change-reporting calls run even
			// on this new object.
			MEAS_Measurements mEAS_Measurements = new MEAS_Measurements();
			mEAS_Measurements.MEAS_Index = mEAS_Index;
			mEAS_Measurements.MEAS_SampleNr = mEAS_SampleNr;
			mEAS_Measurements.MEAS_MeasurementNr = mEAS_MeasurementNr;
			mEAS_Measurements.MEAS_Disabled = mEAS_Disabled;
			mEAS_Measurements.MEAS_PerformAutograding = mEAS_PerformAutograding;
			return mEAS_Measurements;
		}

		#endregion
	
		#region Primitive Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public long MEAS_Index
		{
			get
			{
				return _MEAS_Index;
			}
			set
			{
				// Unlike the two key columns, this setter has no equality check, so assigning the
				// current value still calls both hooks and reports a change. Every scalar setter
				// here keeps the same order: Changing hook, ReportPropertyChanging, store,
				// ReportPropertyChanged, Changed hook. The two report calls must wrap the
				// assignment so the tracker is told before and after the value changes.
				OnMEAS_IndexChanging(value);
					ReportPropertyChanging("MEAS_Index");
					_MEAS_Index = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_Index");
				OnMEAS_IndexChanged();
			}
		}
		/// <summary>
		/// Backing field of a column that is not part of the entity key; the attributes mark
		/// MEAS_SampleNr and MEAS_MeasurementNr as the key.
		/// </summary>
		private long _MEAS_Index;
		#region Partial Methods
	    
		/// <summary>
		/// A partial method with no implementation is removed by the compiler along with every call
		/// to it, so these hooks cost nothing unless implemented.
		/// </summary>
		partial void OnMEAS_IndexChanging(long value);
		partial void OnMEAS_IndexChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public int MEAS_SampleNr
		{
			get
			{
				return _MEAS_SampleNr;
			}
			set
			{
				// Key column: when the value is unchanged the setter does nothing, so reassigning
				// the current sample number calls no hooks and reports nothing. The SampleNr
				// wrapper adds its own notifications on top of this.
				if (_MEAS_SampleNr != value)
				{
					OnMEAS_SampleNrChanging(value);
					ReportPropertyChanging("MEAS_SampleNr");
					_MEAS_SampleNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_SampleNr");
					OnMEAS_SampleNrChanged();
				}
			}
		}
		private int _MEAS_SampleNr;
		#region Partial Methods
	    
		partial void OnMEAS_SampleNrChanging(int value);
		partial void OnMEAS_SampleNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public int MEAS_MeasurementNr
		{
			get
			{
				return _MEAS_MeasurementNr;
			}
			set
			{
				// Second half of the composite key with MEAS_SampleNr, with the same skip-on-equal
				// rule.
				if (_MEAS_MeasurementNr != value)
				{
					OnMEAS_MeasurementNrChanging(value);
					ReportPropertyChanging("MEAS_MeasurementNr");
					_MEAS_MeasurementNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_MeasurementNr");
					OnMEAS_MeasurementNrChanged();
				}
			}
		}
		private int _MEAS_MeasurementNr;
		#region Partial Methods
	    
		partial void OnMEAS_MeasurementNrChanging(int value);
		partial void OnMEAS_MeasurementNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_StartDate
		{
			get
			{
				return _MEAS_StartDate;
			}
			set
			{
				// Start date and start time are stored as two separate nullable integers. Their
				// encoding belongs to DatabaseDateTimeSupport, which StartDateTime uses to combine
				// them.
				OnMEAS_StartDateChanging(value);
					ReportPropertyChanging("MEAS_StartDate");
					_MEAS_StartDate = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_StartDate");
				OnMEAS_StartDateChanged();
			}
		}
		private Nullable<int> _MEAS_StartDate;
		#region Partial Methods
	    
		partial void OnMEAS_StartDateChanging(Nullable<int> value);
		partial void OnMEAS_StartDateChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_StartTime
		{
			get
			{
				return _MEAS_StartTime;
			}
			set
			{
				// Writing this column reports a change only under its own name; StartDateTime,
				// StartDate and StartTime raise no notification when it changes.
				OnMEAS_StartTimeChanging(value);
					ReportPropertyChanging("MEAS_StartTime");
					_MEAS_StartTime = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_StartTime");
				OnMEAS_StartTimeChanged();
			}
		}
		private Nullable<int> _MEAS_StartTime;
		#region Partial Methods
	    
		partial void OnMEAS_StartTimeChanging(Nullable<int> value);
		partial void OnMEAS_StartTimeChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_EndDate
		{
			get
			{
				return _MEAS_EndDate;
			}
			set
			{
				// The EndDateTime setter normally writes this column together with MEAS_EndTime.
				// Assigning only one of the two changes half of the stored moment.
				OnMEAS_EndDateChanging(value);
					ReportPropertyChanging("MEAS_EndDate");
					_MEAS_EndDate = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_EndDate");
				OnMEAS_EndDateChanged();
			}
		}
		private Nullable<int> _MEAS_EndDate;
		#region Partial Methods
	    
		partial void OnMEAS_EndDateChanging(Nullable<int> value);
		partial void OnMEAS_EndDateChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_EndTime
		{
			get
			{
				return _MEAS_EndTime;
			}
			set
			{
				OnMEAS_EndTimeChanging(value);
					ReportPropertyChanging("MEAS_EndTime");
					_MEAS_EndTime = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_EndTime");
				OnMEAS_EndTimeChanged();
			}
		}
		private Nullable<int> _MEAS_EndTime;
		#region Partial Methods
	    
		partial void OnMEAS_EndTimeChanging(Nullable<int> value);
		partial void OnMEAS_EndTimeChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_MethodHistoryNr
		{
			get
			{
				return _MEAS_MethodHistoryNr;
			}
			set
			{
				// This number is a separate member from the MHIS_MethodHistory navigation
				// property; MethodHistory and MethodNr read only the navigation property.
				OnMEAS_MethodHistoryNrChanging(value);
					ReportPropertyChanging("MEAS_MethodHistoryNr");
					_MEAS_MethodHistoryNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_MethodHistoryNr");
				OnMEAS_MethodHistoryNrChanged();
			}
		}
		private Nullable<int> _MEAS_MethodHistoryNr;
		#region Partial Methods
	    
		partial void OnMEAS_MethodHistoryNrChanging(Nullable<int> value);
		partial void OnMEAS_MethodHistoryNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_SensorHistoryNr
		{
			get
			{
				return _MEAS_SensorHistoryNr;
			}
			set
			{
				OnMEAS_SensorHistoryNrChanging(value);
					ReportPropertyChanging("MEAS_SensorHistoryNr");
					_MEAS_SensorHistoryNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_SensorHistoryNr");
				OnMEAS_SensorHistoryNrChanged();
			}
		}
		private Nullable<int> _MEAS_SensorHistoryNr;
		#region Partial Methods
	    
		partial void OnMEAS_SensorHistoryNrChanging(Nullable<int> value);
		partial void OnMEAS_SensorHistoryNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_TesterHistoryNr
		{
			get
			{
				return _MEAS_TesterHistoryNr;
			}
			set
			{
				OnMEAS_TesterHistoryNrChanging(value);
					ReportPropertyChanging("MEAS_TesterHistoryNr");
					_MEAS_TesterHistoryNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_TesterHistoryNr");
				OnMEAS_TesterHistoryNrChanged();
			}
		}
		private Nullable<int> _MEAS_TesterHistoryNr;
		#region Partial Methods
	    
		partial void OnMEAS_TesterHistoryNrChanging(Nullable<int> value);
		partial void OnMEAS_TesterHistoryNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_UserHistoryNr
		{
			get
			{
				return _MEAS_UserHistoryNr;
			}
			set
			{
				// UserName treats this number as usable only when it is greater than zero. A null,
				// zero or negative value makes it fall back to its fixed name.
				OnMEAS_UserHistoryNrChanging(value);
					ReportPropertyChanging("MEAS_UserHistoryNr");
					_MEAS_UserHistoryNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_UserHistoryNr");
				OnMEAS_UserHistoryNrChanged();
			}
		}
		private Nullable<int> _MEAS_UserHistoryNr;
		#region Partial Methods
	    
		partial void OnMEAS_UserHistoryNrChanging(Nullable<int> value);
		partial void OnMEAS_UserHistoryNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<long> MEAS_ResultcodeIndex
		{
			get
			{
				return _MEAS_ResultcodeIndex;
			}
			set
			{
				// ResultcodeIndex wraps this column. Writing here directly skips the extra
				// notifications for SPCResultcode, ResultcodeName, ResultcodePercentage and
				// Disabled that the wrapper raises.
				OnMEAS_ResultcodeIndexChanging(value);
					ReportPropertyChanging("MEAS_ResultcodeIndex");
					_MEAS_ResultcodeIndex = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_ResultcodeIndex");
				OnMEAS_ResultcodeIndexChanged();
			}
		}
		private Nullable<long> _MEAS_ResultcodeIndex;
		#region Partial Methods
	    
		partial void OnMEAS_ResultcodeIndexChanging(Nullable<long> value);
		partial void OnMEAS_ResultcodeIndexChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<byte> MEAS_Percentage
		{
			get
			{
				return _MEAS_Percentage;
			}
			set
			{
				// A nullable byte, so stored values range from 0 to 255; ResultcodePercentage
				// exposes it as is.
				OnMEAS_PercentageChanging(value);
					ReportPropertyChanging("MEAS_Percentage");
					_MEAS_Percentage = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_Percentage");
				OnMEAS_PercentageChanged();
			}
		}
		private Nullable<byte> _MEAS_Percentage;
		#region Partial Methods
	    
		partial void OnMEAS_PercentageChanging(Nullable<byte> value);
		partial void OnMEAS_PercentageChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string MEAS_Remark
		{
			get
			{
				return _MEAS_Remark;
			}
			set
			{
				OnMEAS_RemarkChanging(value);
					ReportPropertyChanging("MEAS_Remark");
					// The true argument marks the string as nullable, so SetValidValue accepts
					// null here instead of throwing; the other string columns pass the same flag.
					_MEAS_Remark = StructuralObject.SetValidValue(value, true);
					ReportPropertyChanged("MEAS_Remark");
				OnMEAS_RemarkChanged();
			}
		}
		private string _MEAS_Remark;
		#region Partial Methods
	    
		partial void OnMEAS_RemarkChanging(string value);
		partial void OnMEAS_RemarkChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public bool MEAS_Disabled
		{
			get
			{
				return _MEAS_Disabled;
			}
			set
			{
				// The Disabled wrapper ORs this flag with the result code's action, so this column
				// alone does not decide whether the measurement reads as disabled.
				OnMEAS_DisabledChanging(value);
					ReportPropertyChanging("MEAS_Disabled");
					_MEAS_Disabled = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_Disabled");
				OnMEAS_DisabledChanged();
			}
		}
		private bool _MEAS_Disabled;
		#region Partial Methods
	    
		partial void OnMEAS_DisabledChanging(bool value);
		partial void OnMEAS_DisabledChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_AutomationNr
		{
			get
			{
				return _MEAS_AutomationNr;
			}
			set
			{
				OnMEAS_AutomationNrChanging(value);
					ReportPropertyChanging("MEAS_AutomationNr");
					_MEAS_AutomationNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_AutomationNr");
				OnMEAS_AutomationNrChanged();
			}
		}
		private Nullable<int> _MEAS_AutomationNr;
		#region Partial Methods
	    
		partial void OnMEAS_AutomationNrChanging(Nullable<int> value);
		partial void OnMEAS_AutomationNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_AutomationPositionNr
		{
			get
			{
				return _MEAS_AutomationPositionNr;
			}
			set
			{
				// AutomationRunNr reads and writes this column under a different name.
				OnMEAS_AutomationPositionNrChanging(value);
					ReportPropertyChanging("MEAS_AutomationPositionNr");
					_MEAS_AutomationPositionNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_AutomationPositionNr");
				OnMEAS_AutomationPositionNrChanged();
			}
		}
		private Nullable<int> _MEAS_AutomationPositionNr;
		#region Partial Methods
	    
		partial void OnMEAS_AutomationPositionNrChanging(Nullable<int> value);
		partial void OnMEAS_AutomationPositionNrChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string MEAS_MatrixLocationsIdentifier
		{
			get
			{
				return _MEAS_MatrixLocationsIdentifier;
			}
			set
			{
				OnMEAS_MatrixLocationsIdentifierChanging(value);
					ReportPropertyChanging("MEAS_MatrixLocationsIdentifier");
					// Stored with its raw separator; Data replaces each vertical bar with a hyphen
					// when it builds the MatrixLocation entry.
					_MEAS_MatrixLocationsIdentifier = StructuralObject.SetValidValue(value, true);
					ReportPropertyChanged("MEAS_MatrixLocationsIdentifier");
				OnMEAS_MatrixLocationsIdentifierChanged();
			}
		}
		private string _MEAS_MatrixLocationsIdentifier;
		#region Partial Methods
	    
		partial void OnMEAS_MatrixLocationsIdentifierChanging(string value);
		partial void OnMEAS_MatrixLocationsIdentifierChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public string MEAS_AutomationDesignation
		{
			get
			{
				return _MEAS_AutomationDesignation;
			}
			set
			{
				OnMEAS_AutomationDesignationChanging(value);
					ReportPropertyChanging("MEAS_AutomationDesignation");
					// Designation wraps this column, and DesignationFromDesignation and
					// ModuleFromDesignation parse it again on every read.
					_MEAS_AutomationDesignation = StructuralObject.SetValidValue(value, true);
					ReportPropertyChanged("MEAS_AutomationDesignation");
				OnMEAS_AutomationDesignationChanged();
			}
		}
		private string _MEAS_AutomationDesignation;
		#region Partial Methods
	    
		partial void OnMEAS_AutomationDesignationChanging(string value);
		partial void OnMEAS_AutomationDesignationChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<double> MEAS_Comparer
		{
			get
			{
				return _MEAS_Comparer;
			}
			set
			{
				OnMEAS_ComparerChanging(value);
					ReportPropertyChanging("MEAS_Comparer");
					_MEAS_Comparer = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_Comparer");
				OnMEAS_ComparerChanged();
			}
		}
		private Nullable<double> _MEAS_Comparer;
		#region Partial Methods
	    
		partial void OnMEAS_ComparerChanging(Nullable<double> value);
		partial void OnMEAS_ComparerChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<double> MEAS_TestTime
		{
			get
			{
				return _MEAS_TestTime;
			}
			set
			{
				OnMEAS_TestTimeChanging(value);
					ReportPropertyChanging("MEAS_TestTime");
					_MEAS_TestTime = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_TestTime");
				OnMEAS_TestTimeChanged();
			}
		}
		private Nullable<double> _MEAS_TestTime;
		#region Partial Methods
	    
		partial void OnMEAS_TestTimeChanging(Nullable<double> value);
		partial void OnMEAS_TestTimeChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public bool MEAS_PerformAutograding
		{
			get
			{
				return _MEAS_PerformAutograding;
			}
			set
			{
				OnMEAS_PerformAutogradingChanging(value);
					ReportPropertyChanging("MEAS_PerformAutograding");
					_MEAS_PerformAutograding = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_PerformAutograding");
				OnMEAS_PerformAutogradingChanged();
			}
		}
		private bool _MEAS_PerformAutograding;
		#region Partial Methods
	    
		partial void OnMEAS_PerformAutogradingChanging(bool value);
		partial void OnMEAS_PerformAutogradingChanged();
		#endregion

	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Nullable<int> MEAS_ToolCounter
		{
			get
			{
				return _MEAS_ToolCounter;
			}
			set
			{
				OnMEAS_ToolCounterChanging(value);
					ReportPropertyChanging("MEAS_ToolCounter");
					_MEAS_ToolCounter = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("MEAS_ToolCounter");
				OnMEAS_ToolCounterChanged();
			}
		}
		private Nullable<int> _MEAS_ToolCounter;
		#region Partial Methods
	    
		partial void OnMEAS_ToolCounterChanging(Nullable<int> value);
		partial void OnMEAS_ToolCounterChanged();
		#endregion

	
		#endregion

	
		#region Navigation Properties
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_MHIS_MethodHistory", "MHIS_MethodHistory")]
		public MHIS_MethodHistory MHIS_MethodHistory
		{
			get
			{
				// The association and role name strings must match the entity model exactly, since
				// the RelationshipManager looks them up only at run time. The result may be null,
				// and the MethodHistory wrapper catches exceptions from this read.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_MEAS_Measurements_MHIS_MethodHistory", "MHIS_MethodHistory").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_MEAS_Measurements_MHIS_MethodHistory", "MHIS_MethodHistory").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<MHIS_MethodHistory> MHIS_MethodHistoryReference
		{
			get
			{
				// Exposes the EntityReference object itself, for example to call Load or to set
				// the relation by EntityKey instead of by entity.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_MEAS_Measurements_MHIS_MethodHistory", "MHIS_MethodHistory");
			}
			set
			{
				// Null is ignored rather than passed on, so assigning null never replaces or
				// clears the current reference object.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MHIS_MethodHistory>("SPCDatabaseModel.FK_MEAS_Measurements_MHIS_MethodHistory", "MHIS_MethodHistory", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory")]
		public SHIS_SensorSettingHistory SHIS_SensorSettingHistory
		{
			get
			{
				// Same lookup as the method history, under its own association name; SensorHistory
				// wraps this getter in a try/catch.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<SHIS_SensorSettingHistory> SHIS_SensorSettingHistoryReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SHIS_SensorSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_SHIS_SensorSettingHistory", "SHIS_SensorSettingHistory", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_THIS_TesterHistory", "THIS_TesterSettingHistory")]
		public THIS_TesterSettingHistory THIS_TesterSettingHistory
		{
			get
			{
				// The association name ends in TesterHistory while the role name ends in
				// TesterSettingHistory; each string must be kept exactly as the model names it.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<THIS_TesterSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_THIS_TesterHistory", "THIS_TesterSettingHistory").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<THIS_TesterSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_THIS_TesterHistory", "THIS_TesterSettingHistory").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<THIS_TesterSettingHistory> THIS_TesterSettingHistoryReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<THIS_TesterSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_THIS_TesterHistory", "THIS_TesterSettingHistory");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<THIS_TesterSettingHistory>("SPCDatabaseModel.FK_MEAS_Measurements_THIS_TesterHistory", "THIS_TesterSettingHistory", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_Measurements_UHIS_UserHistory", "UHIS_UserHistory")]
		public UHIS_UserHistory UHIS_UserHistory
		{
			get
			{
				// Same lookup pattern. UserHistory wraps it, and through it both UserName and the
				// UserName entry in Data depend on it.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_MEAS_Measurements_UHIS_UserHistory", "UHIS_UserHistory").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_MEAS_Measurements_UHIS_UserHistory", "UHIS_UserHistory").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<UHIS_UserHistory> UHIS_UserHistoryReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_MEAS_Measurements_UHIS_UserHistory", "UHIS_UserHistory");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<UHIS_UserHistory>("SPCDatabaseModel.FK_MEAS_Measurements_UHIS_UserHistory", "UHIS_UserHistory", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEAS_SampNr_SAMP_SampleNr", "SAMP_Samples")]
		public SAMP_Samples SAMP_Samples
		{
			get
			{
				// The sample this measurement belongs to. Sample wraps it, and Data reads the
				// sample's form fields from there.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SAMP_Samples>("SPCDatabaseModel.FK_MEAS_SampNr_SAMP_SampleNr", "SAMP_Samples").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SAMP_Samples>("SPCDatabaseModel.FK_MEAS_SampNr_SAMP_SampleNr", "SAMP_Samples").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<SAMP_Samples> SAMP_SamplesReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<SAMP_Samples>("SPCDatabaseModel.FK_MEAS_SampNr_SAMP_SampleNr", "SAMP_Samples");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<SAMP_Samples>("SPCDatabaseModel.FK_MEAS_SampNr_SAMP_SampleNr", "SAMP_Samples", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MRES_MeasurementResults_MEAS_Measurements", "MRES_MeasurementResults")]
		public EntityCollection<MRES_MeasurementResults> MRES_MeasurementResults
		{
			get
			{
				// The tracked collection of result rows for this measurement. It is separate from
				// SPCMeasurementResults, which only SetSPCResults fills.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MRES_MeasurementResults>("SPCDatabaseModel.FK_MRES_MeasurementResults_MEAS_Measurements", "MRES_MeasurementResults");
			}
			set
			{
				// As with the references, assigning null is ignored and leaves the collection in
				// place.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MRES_MeasurementResults>("SPCDatabaseModel.FK_MRES_MeasurementResults_MEAS_Measurements", "MRES_MeasurementResults", value);
				}
			}
		}
	
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[XmlIgnoreAttribute()]
		[SoapIgnore()]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MRPO_MeasurementPositions")]
		public MRPO_MeasurementPositions MRPO_MeasurementPositions
		{
			get
			{
				// A single related position row, reached through the same RelationshipManager
				// lookup as the other references.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MRPO_MeasurementPositions>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MRPO_MeasurementPositions").Value;
			}
			set
			{
				((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MRPO_MeasurementPositions>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MRPO_MeasurementPositions").Value = value;
			}
		}
		/// <summary>
		/// No Metadata Documentation available.
		/// </summary>
		[BrowsableAttribute(false)]
		[DataMemberAttribute()]
		public EntityReference<MRPO_MeasurementPositions> MRPO_MeasurementPositionsReference
		{
			get
			{
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<MRPO_MeasurementPositions>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MRPO_MeasurementPositions");
			}
			set
			{
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<MRPO_MeasurementPositions>("SPCDatabaseModel.FK_MRPO_SampleNrMeasurementNr_MEAS_SampleNrMeasurementNr", "MRPO_MeasurementPositions", value);
				}
			}
		}
		#endregion


	    /// <summary>
	    /// Passes the caller's member name to OnPropertyChanged through CallerMemberName. A call
	    /// with no argument inside a setter reports that property; calls with an explicit name
	    /// report the properties derived from it.
	    /// </summary>
	    private void OnSPCMeasurementPropertyChanged([CallerMemberName] string name = "") { OnPropertyChanged(name); }

	    public int SampleNr
	    {
	        get { return MEAS_SampleNr; }
	        set
	        {
	            // A change clears the cached picture pattern so the next read rebuilds it from the
	            // new number. It then notifies this property and the three that are computed from
	            // the two numbers.
	            if (MEAS_SampleNr != value)
	            {
	                MEAS_SampleNr = value;
	                _measurementPicturePattern = null;
	                OnSPCMeasurementPropertyChanged();
	                OnSPCMeasurementPropertyChanged("MeasurementPicturePattern");
	                OnSPCMeasurementPropertyChanged("MeasurementFileName");
	                OnSPCMeasurementPropertyChanged("SampleAndMeasurementNumber");
	            }
	        }
	    }

        public int MeasurementNr
	    {
	        get { return MEAS_MeasurementNr; }
	        set
	        {
	            // Same invalidation as SampleNr: both numbers feed the picture pattern, the file
	            // name and the sortable cell, so changing either one must announce all three.
	            if (MEAS_MeasurementNr != value)
	            {
	                MEAS_MeasurementNr = value;
	                _measurementPicturePattern = null;
	                OnSPCMeasurementPropertyChanged();
	                OnSPCMeasurementPropertyChanged("MeasurementPicturePattern");
	                OnSPCMeasurementPropertyChanged("MeasurementFileName");
	                OnSPCMeasurementPropertyChanged("SampleAndMeasurementNumber");
	            }
	        }
	    }

	    // sortable cell for sample[dot]measurement
	    public ViewModelSortableSampleCell SampleAndMeasurementNumber
	    {
	        // A new cell is built on each read, so it always reflects the current numbers and
	        // needs no invalidation.
	        get { return new ViewModelSortableSampleCell(SampleNr, MeasurementNr); }
	    }

	    /// <summary>
	    /// Cache behind MeasurementPicturePattern. The SampleNr and MeasurementNr setters reset it
	    /// to null, and UpdateAfterPictureChanged overwrites it through the private setter.
	    /// </summary>
	    private string _measurementPicturePattern;

	    public string MeasurementPicturePattern
	    {
	        get
	        {
	            // Null means "not yet computed", so the pattern is built on first read and
	            // reused until a number changes. An empty string counts as a value and is returned as is.
	            if (_measurementPicturePattern == null)
	            {
	                // initialized when first called
	                _measurementPicturePattern = BaseMeasurement.MeasurementPicturesPattern(SampleNr, MeasurementNr);
	            }

	            return _measurementPicturePattern;
	        }
	        private set
	        {
	            // Notifies only when the new text differs from the cache;
	            // UpdateAfterPictureChanged relies on this by passing through an empty string
	            // first.
	            if (_measurementPicturePattern != value)
	            {
	                _measurementPicturePattern = value;
	                OnSPCMeasurementPropertyChanged();
	            }
	        }
	    }

        public string MeasurementFileName
	    {
	        // Built on every read, unlike the picture pattern, so it cannot go stale when a number
	        // changes.
	        get { return BaseMeasurement.SuggestFileNameMeasurement(SampleNr, MeasurementNr); }
	    }

	    public string UserName
	    {
	        get
	        {
	            // A null MEAS_UserHistoryNr makes the lifted comparison false, as do zero and
	            // negative numbers, and in those cases the fixed name is returned. It is also
	            // returned when UserHistory is null, including after its getter caught an
	            // exception. For example, number 12 with a loaded history gives that history's
	            // UserName.
	            if (MEAS_UserHistoryNr > 0 && UserHistory != null)
	            {
	                return UserHistory.UserName;
	            }

	            return "WELRORA";
	        }
	    }

	    /// <summary>
	    /// No Edm attribute maps this property, so it is not stored in a column and does not take
	    /// part in change tracking.
	    /// </summary>
	    public string GroupValueAsString { get; set; } // SPC BlitSPCPlotAndTable supports grouping by user values; string conversion of grouping value.
	    #region ISPCMeasurement Members

        public long Index
        {
            get { return MEAS_Index; }
            set
            {
                // Notifies under the name Index only on a real change, although the MEAS_Index
                // setter underneath reports a change on every assignment.
                if (MEAS_Index != value)
                {
                    MEAS_Index = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

	    public ISPCSample Sample
	    {
	        get
	        {
	            // Any exception from reading the navigation property is passed to
	            // Utils.HandleException and null is returned. Callers therefore get null both when
	            // no sample is related and when the read failed.
	            try
	            {
	                return SAMP_Samples;
	            }
	            catch (Exception ex)
	            {
	                Utils.HandleException(ex, false);
	            }

	            return null;
	        }
	    }

	    public ISPCMethodHistory MethodHistory
	    {
	        get
	        {
	            try
	            {
	                // Same catch-and-return-null pattern as Sample.
	                return MHIS_MethodHistory;
	            }
	            catch (Exception ex)
	            {
	                Utils.HandleException(ex, false);
	            }

	            return null;
	        }
	    }

        /// <summary>
        /// Reads the navigation property directly, outside the try/catch that MethodHistory uses,
        /// so an exception from that read reaches the caller. The setter is empty, so any value
        /// assigned is dropped.
        /// </summary>
        public int? MethodNr { get { return MHIS_MethodHistory?.MHIS_MethodNr; } set { } }

        public ISPCSensorHistory SensorHistory
	    {
	        get
	        {
	            try
	            {
	                // Same catch-and-return-null pattern as Sample.
	                return SHIS_SensorSettingHistory;
	            }
	            catch (Exception ex)
	            {
	                Utils.HandleException(ex, false);
	            }

	            return null;
	        }
	    }

	    public ISPCTesterHistory TesterHistory
	    {
	        get
	        {
	            try
	            {
	                // Same catch-and-return-null pattern as Sample.
	                return THIS_TesterSettingHistory;
	            }
	            catch (Exception ex)
	            {
	                Utils.HandleException(ex, false);
	            }

	            return null;
	        }
	    }

	    public ISPCUserHistory UserHistory
	    {
	        get
	        {
	            try
	            {
	                // Same catch-and-return-null pattern as Sample. UserName and Data rely on the
	                // null result to choose their fallbacks.
	                return UHIS_UserHistory;
	            }
	            catch (Exception ex)
	            {
	                Utils.HandleException(ex, false);
	            }

	            return null;
	        }
	    }

        public long? ResultcodeIndex
        {
            get { return MEAS_ResultcodeIndex; }
            set
            {
                // Changes the stored index and announces the result-code properties as changed,
                // but does not replace the SPCResultcode object. That object changes only through
                // its own setter, so listeners re-read whatever was last assigned there.
                if (MEAS_ResultcodeIndex != value)
                {
                    MEAS_ResultcodeIndex = value;
                    OnSPCMeasurementPropertyChanged();
                    OnSPCMeasurementPropertyChanged("SPCResultcode");
                    OnSPCMeasurementPropertyChanged("ResultcodeName");
                    OnSPCMeasurementPropertyChanged("ResultcodePercentage");
                    OnSPCMeasurementPropertyChanged("Disabled");
                }
            }
        }

	    /// <summary>
	    /// Not a column: it is assigned from outside and never derived from MEAS_ResultcodeIndex in
	    /// this class. Null is allowed, and ResultcodeName and Disabled treat it as no result code.
	    /// </summary>
	    private ISPCResultcode _spcResultCode = null;

        public ISPCResultcode SPCResultcode
	    {
	        get { return _spcResultCode; }
	        set
	        {
	            // No equality check, so every assignment, even of the same object, notifies this
	            // property and the three that depend on it.
	            _spcResultCode = value;
	            OnSPCMeasurementPropertyChanged();
	            OnSPCMeasurementPropertyChanged("ResultcodeName");
	            OnSPCMeasurementPropertyChanged("ResultcodePercentage");
	            OnSPCMeasurementPropertyChanged("Disabled");
	        }
	    }

        public string ResultcodeName
	    {
	        // Null when no result code is assigned; Data turns that into an empty CodeName.
	        get { return SPCResultcode?.CodeName; }
	    }

        public byte? ResultcodePercentage
        {
            // Comes from the stored percentage column, not from the SPCResultcode object, so the
            // two can be set independently.
            get { return MEAS_Percentage; }
            set
            {
                if (MEAS_Percentage != value)
                {
                    MEAS_Percentage = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public string Remark
        {
            get { return MEAS_Remark; }
            set
            {
                // String inequality in C# compares content, so assigning an equal string is a
                // no-op; null and the empty string count as different values.
                if (MEAS_Remark != value)
                {
                    MEAS_Remark = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public string Designation
        {
            get { return MEAS_AutomationDesignation; }
            set
            {
                // Both derived names are parsed from this column, so their notifications go out
                // together with this one.
                if (MEAS_AutomationDesignation != value)
                {
                    MEAS_AutomationDesignation = value;
                    OnSPCMeasurementPropertyChanged();
                    OnSPCMeasurementPropertyChanged("DesignationFromDesignation");
                    OnSPCMeasurementPropertyChanged("ModuleFromDesignation");
                }
            }
        }

	    public string DesignationFromDesignation
	    {
	        // The parser returns a pair whose second item is the designation and whose first item
	        // is the module. It runs on each read and may yield null, which Data turns into an
	        // empty string.
	        get { return ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(MEAS_AutomationDesignation).Item2; }
	    }

	    public string ModuleFromDesignation
	    {
	        get { return ModuleAndDesignationParser.GetModuleAndDesignationFromStoredDesignation(MEAS_AutomationDesignation).Item1; }
	    }

        public bool Disabled
        {
            // True when the assigned result code's Action equals the Disabled action or when the
            // stored flag is set. With no result code, the null-conditional gives a null int?,
            // which never equals the constant, so only MEAS_Disabled counts.
            get { return SPCResultcode?.Action == (int)WELRORA.ResultCodesCore.ENResultCodeActions.Disabled || MEAS_Disabled; }
            set
            {
                // Writes are refused while the result code forces Disabled. For example, with
                // Action equal to Disabled, setting true or false leaves MEAS_Disabled untouched
                // and raises nothing. Without such a code, the usual skip-on-equal rule applies.
                if (!(SPCResultcode?.Action == (int)WELRORA.ResultCodesCore.ENResultCodeActions.Disabled) && MEAS_Disabled != value)
                {
                    MEAS_Disabled = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public bool PerformAutograding
        {
            get { return MEAS_PerformAutograding; }
            set
            {
                if (MEAS_PerformAutograding != value)
                {
                    MEAS_PerformAutograding = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public int? AutomationNr
        {
            get { return MEAS_AutomationNr; }
            set
            {
                if (MEAS_AutomationNr != value)
                {
                    MEAS_AutomationNr = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public int? ToolCounter
        {
            get { return MEAS_ToolCounter; }
            set
            {
                if (MEAS_ToolCounter != value)
                {
                    MEAS_ToolCounter = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public int? AutomationRunNr
        {
            // Reads and writes MEAS_AutomationPositionNr; there is no column of its own.
            get { return MEAS_AutomationPositionNr; }
            set
            {
                if (MEAS_AutomationPositionNr != value)
                {
                    MEAS_AutomationPositionNr = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public double? Comparer
        {
            get { return MEAS_Comparer; }
            set
            {
                if (MEAS_Comparer != value)
                {
                    MEAS_Comparer = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

        public string MatrixLocation
        {
            // Returns the raw stored text with its vertical bars; only Data converts them to
            // hyphens.
            get { return MEAS_MatrixLocationsIdentifier; }
            set
            {
                if (MEAS_MatrixLocationsIdentifier != value)
                {
                    MEAS_MatrixLocationsIdentifier = value;
                    OnSPCMeasurementPropertyChanged();
                }
            }
        }

	    public DateTime StartDate
	    {
	        // Date part of StartDateTime, which converts the two integer columns on every read.
	        // The date is taken in the value's own offset.
	        get { return StartDateTime.Date; }
	    }

        public TimeSpan StartTime
        {
            // Time of day of the same converted value, also in its own offset.
            get { return StartDateTime.TimeOfDay; }
        }

        public DateTime EndDate
        {
            // Read-only; changes go through EndDateTime, whose setter notifies EndDate and
            // EndTime.
            get { return EndDateTime.Date; }
        }

        public TimeSpan EndTime
        {
            get { return EndDateTime.TimeOfDay; }
        }

        // nullable typed test time
        public double? TestTime
	    {
	        get { return MEAS_TestTime; }
	        set
	        {
	            if (MEAS_TestTime != value)
	            {
	                MEAS_TestTime = value;
	                OnSPCMeasurementPropertyChanged();
	            }
	        }
	    }

	    public DateTimeOffset StartDateTime
	    {
	        get
	        {
	            // The conversion's own return value is ignored, and the result is whatever the
	            // method writes to its out parameter, including for null columns. There is no
	            // setter, so StartDateTime changes only through MEAS_StartDate and MEAS_StartTime,
	            // which do not notify it.
	            DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(MEAS_StartDate, MEAS_StartTime, out DateTimeOffset result);
	            return result;
	        }
	    }

	    public DateTimeOffset EndDateTime
	    {
	        get
	        {
	            DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(MEAS_EndDate, MEAS_EndTime, out DateTimeOffset result);
	            return result;
	        }
	        set
	        {
	            // The stored columns are converted first so the new value can be compared with
	            // DateTimeOffset.Equals, which compares instants. An equal instant, even in
	            // another offset, changes nothing and raises nothing.
	            DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(MEAS_EndDate, MEAS_EndTime, out DateTimeOffset currentValue);
	            if (!currentValue.Equals(value))
	            {
	                // Splits the value back into the two nullable integer columns and writes both
	                // before notifying. The notifications cover EndDateTime, through the caller
	                // name, plus EndDate and EndTime.
	                DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out int? newEndDate, out int? newEndTime);
	                MEAS_EndDate = newEndDate;
	                MEAS_EndTime = newEndTime;

	                OnSPCMeasurementPropertyChanged();
	                OnSPCMeasurementPropertyChanged("EndDate");
	                OnSPCMeasurementPropertyChanged("EndTime");
	            }
	        }
	    }

	    #endregion

        // content is set by method SetSPCResults; multiple results are combined in an 
        // object being able to provide dynamic fields.
	    public ExpandoObject SPCResults { get; private set; }

	    public void SetSPCResults(bool updatePropertyChanged = false)
	    {
	        // Rebuilds SPCResults from the current SPCMeasurementResults list on every call.
	        // Notification is off by default, so a binding to SPCResults sees the new object only
	        // when true is passed.
	        SPCResults = DynamicSPCResultProperties.SPCMeasurementResultsToExpandoObject(SPCMeasurementResults);

	        if (updatePropertyChanged)
	        {
	            OnSPCMeasurementPropertyChanged("SPCResults");
	        }
	    }

	    public void SetSPCResults(IList<ISPCMeasurementResult> results)
	    {
	        // Copies the given list, so later changes to the caller's list do not reach this
	        // measurement; a null list makes the List constructor throw. The rebuild that follows
	        // runs without notification.
	        SPCMeasurementResults = new List<ISPCMeasurementResult>(results);
	        SetSPCResults();
	    }

	    // pictures immediate path can change during execution (take picture during measurement in progress)
	    // simulate property changed, to update all bindings.
        public void UpdateAfterPictureChanged()
	    {
	        // Setting an empty string and then the rebuilt pattern forces two change
	        // notifications, even when the rebuilt pattern equals the cached one, because the
	        // private setter notifies only on a difference. With cached pattern p, setting the
	        // empty string notifies, and setting p again notifies a second time.
	        MeasurementPicturePattern = string.Empty;
	        MeasurementPicturePattern = BaseMeasurement.MeasurementPicturesPattern(SampleNr, MeasurementNr);
	    }

	    public double CorrelationFactor
	    {
	        get
	        {
	            // Returns the Correlation of the first result in list order whose ResultNr, cast
	            // to TestResultType, supports a correlation factor. With no results, or with none
	            // that qualifies, it returns 1.0.
	            if (SPCMeasurementResults != null && SPCMeasurementResults.Count > 0)
	            {
	                foreach (var measurementResult in SPCMeasurementResults)
	                {
	                    if (TestResultTypeClass.TestTypeSupportsCorrelationFactor((TestResultType)measurementResult.ResultNr))
	                    {
	                        return measurementResult.Correlation;
	                    }
	                }
	            }

	            return 1.0;
	        }
	    }

	    private static string IfNullReturnEmptyString(string text)
	    {
	        // Keeps placeholder values non-null by turning null into the empty string; other
	        // strings pass through unchanged.
	        return text ?? string.Empty;
	    }

	    private static string ConvertMatrixLocationToMatrixLocationForFileName(string text)
	    {
	        // Null and empty both give an empty string; otherwise every vertical bar becomes a
	        // hyphen, so A|3 becomes A-3.
	        if (string.IsNullOrEmpty(text))
	        {
	            return string.Empty;
	        }

	        return text.Replace("|", "-"); // recipe placeholder [MatrixLocationForFileName]
	    }

	    public IDictionary<string, object> Data
	    {
	        get
	        {
	            // Note! string placeholder handling assigns string.empty in no value

	            // Measurement level properties which are available from measurement series
	            var measurementSpecificData = new Dictionary<string, object>
	            { // addendum 24-09-2018; also need to process "Designation" here in, since parsing is required
	                {"DesignationFromDesignation", IfNullReturnEmptyString(DesignationFromDesignation)},
	                {"ModuleFromDesignation", IfNullReturnEmptyString(ModuleFromDesignation)},

	                { "Remark", IfNullReturnEmptyString(Remark) },
	                { "CodeName", IfNullReturnEmptyString(ResultcodeName) },
	                { "UserName", IfNullReturnEmptyString(UserHistory?.UserName) },
	                { "MethodName", IfNullReturnEmptyString(MethodHistory?.MethodName) },
                    { "MatrixLocation", ConvertMatrixLocationToMatrixLocationForFileName(MatrixLocation) }
	            };

	            // A new dictionary is built on each read, and the seven measurement entries are
	            // copied into it before the sample fields are added. Every value has passed
	            // through one of the two helpers, so none is null. The UserName entry reads
	            // UserHistory directly and is empty when no history is available, unlike the
	            // UserName property with its fixed fallback.
	            var allData = new Dictionary<string, object>(measurementSpecificData);

	            // add sample level fields
	            var sampleFields = Sample?.SPCSampleFormFields; // virtual property accesses ef which result
	            if (sampleFields != null) // in loading of values, when requested. it is disposed on return.
	            {
	                foreach (var sampleField in sampleFields)
	                {
	                    // The key pads the field number to at least three digits: FieldNr 7 gives
	                    // Field007, and FieldNr 1234 gives Field1234.
	                    var key = $"Field{sampleField.FieldNr:000}";

	                    // A repeated field number overwrites the earlier value instead of making
	                    // Add throw, so the last field with that number wins. These keys all start
	                    // with Field, so none of them matches a measurement entry.
	                    if (allData.ContainsKey(key))
	                    {
	                        allData[key] = IfNullReturnEmptyString(sampleField.FieldItems?.ItemValue);
	                    }
	                    else
	                    {
	                        allData.Add($"Field{sampleField.FieldNr:000}",
	                            IfNullReturnEmptyString(sampleField.FieldItems?.ItemValue));
	                    }
	                }
	            }

	            // The caller gets a fresh dictionary, so changes to it do not affect this
	            // measurement or later reads.
	            return allData;
	        }
	    }

        #region IEnvironmentForExpressionEvaluators implementation
        /// <summary>
        /// Starts as an empty list rather than null, and only SetSPCResults(IList) replaces it. It
        /// does not follow the MRES_MeasurementResults navigation collection.
        /// </summary>
        public IList<ISPCMeasurementResult> SPCMeasurementResults { get; private set; } = new List<ISPCMeasurementResult>();
        #endregion
    }

    #endregion
}
