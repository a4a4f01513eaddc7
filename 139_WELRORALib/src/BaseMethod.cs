namespace WELRORA.Lib {
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;
using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// Base class for all types of methods.
/// </summary>
/// <remarks>
/// Description : Derive from this class to instantiate a new type of measurement method.
/// </remarks>
[Serializable, XmlInclude(typeof(MethodShear)), XmlInclude(typeof(MethodScriptedVb)),
ComVisible(false), XmlInclude(typeof(MethodPull)), XmlInclude(typeof(MethodCalibrate)),
XmlInclude(typeof(MethodPeel))]
public abstract class BaseMethod {
	#region PublicMembers
		
	/// <summary>
	/// Fires when the measurement progress changes.
	/// </summary>
	public event ProgressChangedEventHandler ProgressChanged;

	/// <summary>
	/// Fires when the method name changes.
	/// </summary>
	public event EventHandler<NameChangedEventArgs> NameChanged;

	/// <summary>
	/// A list of applicable data tables.
	/// </summary>
	public List<string> NamesUserTables = new List<string>();

	/// <summary>
	/// The group of applicable result codes.
	/// </summary>
	public ResultCodeGroup ResultCodeGroup { get; set; }

	/// <summary>
	/// Contains the machine dependent settings for this method.
	/// </summary>
	/// <remarks>
	/// Description : A method can be saved independently of a test directory; this
	/// TableOfMachineDependentProperties is saved with the method.
	/// </remarks>
	public SerializableDictionary<int, MachineDependentProperties> TableOfMachineDependentProperties = new SerializableDictionary<int, MachineDependentProperties>();

	#endregion
	#region ProtectedMembers

	/// <summary>
	/// Signals a stop after completion of the current measurement.
	/// </summary>
	[XmlIgnore]
	protected volatile bool gracefulStopRequested;

	/// <summary>
	/// Signals a critical stop.
	/// </summary>
	[XmlIgnore]
	protected volatile bool methodAbortRequested;		

	#endregion
	#region PrivateMembers

	/// <summary>
	/// Backing field for Name. The setter raises NameChanged on every assignment, even when the
	/// value is unchanged or null.
	/// </summary>
	private string _name;
	#endregion

	#region Property

	/// <summary>
	/// This setting limits the force to which the tool can be pushed.
	/// </summary>
	/// <remarks>
	/// Description:
	/// -Expressed as fraction of the range.
	///
	/// Type            : double not nullable
	/// Default Value   : See GetDefaultToolProtectionLimit().
	///
	/// </remarks>
	public double defaultToolProtectionLimit { get; set; }

	/// <summary>
	/// Name of this method.
	/// </summary>
	public string Name {
		get { return _name; }
		set {
			_name = value;
			// With no subscribers the change is silent. A handler attached later does not get the
			// current name.
			if(null != NameChanged)
				NameChanged(this,
					new NameChangedEventArgs(_name) );
		}
	}

	/// <summary>
	/// Name of the method type.
	/// </summary>
	public string MeasurementType { get { return GetType().Name; } }
	
	/// <summary>
	/// Provides a convenient way to select a measurement unit.
	/// </summary>
	/// <remarks>
	/// Description : 
	/// Not yet implemented.
	/// </remarks>
	public List<MeasurementUnitRequirements> PreferredMeasurementUnits { get; set; }

	#endregion

	#region Constructor

	/// <summary>
	/// Default constructor.
	/// </summary>
	protected BaseMethod() : this(null) {}
		
	/// <summary>
	/// Constructor with the method name.
	/// </summary>
	/// <param name="name">Name of the method as shown to the user on the homescreen.</param>
	protected BaseMethod(string name) {
		// This goes through the setter, so NameChanged is raised here. No handler can be attached
		// yet during construction, so nobody sees it.
		Name = name;
		// Every new method starts with the placeholder group index 0, "None", so ResultCodeGroup
		// is non-null right after construction.
		ResultCodeGroup = new ResultCodeGroup { Description = "None", IndexResultCodeGroup = 0 };
	}

	#endregion

	/// <summary>
	/// String representation of the class.
	/// </summary>
	/// <returns>Simple concatenation of fields and properties.</returns>
	public override string ToString() { return Utils.AnyClassToString(this); }

	#region DynamicOrSignalProperties

	/// <summary>
	/// Path to the config file.
	/// </summary>
	[XmlIgnore]
	public string PathName { get; set; }

	/// <summary>
	/// Event handler that is called after a change to the instance.
	/// </summary>
	/// <remarks>
	/// Description:
	/// -Does nothing by default.
	/// </remarks>
	public virtual void Update() {}
		
	#endregion

	#region FireEvent
	/// <summary>
	/// Called in case of a measurement progress change.
	/// </summary>
	/// <param name="msg">Message that describes the change.</param>
	protected void ReportProgress(string msg) { 
		// The percentage is always 0 here; only the message carries information.
		ReportProgress(new ProgressChangedEventArgs(0, msg)); 
	}

	/// <summary>
	/// Internal call to do the event handling.
	/// </summary>
	/// <param name="e">Progress change arguments.</param>
	protected void ReportProgress(ProgressChangedEventArgs e) {
		// With no subscribers the progress report is dropped.
		if(null != ProgressChanged)
			ProgressChanged(this, e);
	}	
	#endregion

	#region UserControlMethod

	/// <summary>
	/// Method specific user control instance with DataContext set to this instance.
	/// </summary>
	/// <param name="ownerWindow">WPF window instance, useful in case other windows need to be triggered.</param>
	/// <param name="machineParameters">Machine parameters instance for access to machine resources.</param>
	/// <returns>The method dependend user control associated with the method.</returns>
	/// <remarks>
	/// Description:
	/// -Called in WindowEditMethod.
	/// </remarks>
	public virtual System.Windows.Controls.UserControl GetUserControlMethod(System.Windows.Window ownerWindow, MachineParameters machineParameters) {
		// Types without their own panel land here and return null, so callers must accept a null
		// control.
		System.Diagnostics.Trace.WriteLine(String.Format("method of type '{0}' does not yet have a user control defined", GetType().Name));
		return null;
	}
	#endregion
		
	#region Ctl_Windows
	/// <summary>
	/// Window containing all controls to edit an instance of this class.
	/// </summary>
	/// <param name="ownerWindow">WPF window instance, useful in case other windows need to be triggered.</param>
	/// <param name="dirForMethods">Directory of the test in which this method shall be edited
	/// or empty (for KBase method instance).</param>
	/// <param name="machineParameters">Machine parameters instance for access to machine resources.</param>
	/// <returns>The window to edit this method.</returns>
	public virtual System.Windows.Window GetWindowMethod(Window ownerWindow, string dirForMethods,
		MachineParameters machineParameters) {
		// The generic editor window is used for every type that does not override this.
		return new WindowEditMethod(ownerWindow, this, dirForMethods, machineParameters);
	}
	#endregion

	#region Control
		
	/// <summary>
	/// Called in case a test needs to be performed.	
	/// </summary>
	/// <param name="simpleTester">Simple tester instance that contains pointers to all the axis in this system and functions
	/// that operate on these instances.</param>
	/// <param name="baseMeasurementUnit">Hardware that contains any measurement result processing capabilities.</param>
	/// <param name="baseMeasurement">Root instance of all data route outlets between device and the hard drive.</param>
	/// <returns>True on success.</returns>
	public virtual bool Exec(ISimpleTester simpleTester, IBaseMeasurementUnit baseMeasurementUnit,
		BaseMeasurement baseMeasurement) {
		System.Diagnostics.Trace.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,
			"{0}.Exec('{1}')", GetType().Name, Name));

		// Reset the flag to abort test before the end of a test
		gracefulStopRequested = false;
		// Both flags are cleared before Init, so a stop requested during an earlier run does not
		// end this one.
		methodAbortRequested = false;

		// baseMeasurement must be non-null; this call throws a NullReferenceException otherwise.
		baseMeasurement.Init(this, simpleTester, baseMeasurementUnit);
		// The base always reports success. Derived types decide for themselves when to return
		// false.
		return true;
	}

	/// <summary>
	/// Called in case of equipment error while performing a test.
	/// </summary>
	/// <remarks>
	/// Description:
	/// -Base implementation sets the flags gracefulStopRequested
	///  and methodAbortRequested.
	/// </remarks>
	public virtual void Abort() {
		System.Diagnostics.Trace.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,
			"{0}.Abort()", GetType().Name));
		// The graceful flag is set too, so loops that only check gracefulStopRequested also stop
		// on an abort.
		gracefulStopRequested = true;
		methodAbortRequested = true;
	}
	
	/// <summary>
	/// Called from objects that need to stop testing after completion of the current measurement.
	/// </summary>
	public virtual void StopTestingGracefully() {
		System.Diagnostics.Trace.WriteLine(String.Format(System.Globalization.CultureInfo.InvariantCulture,
			"{0}.StopTestingGracefully()", GetType().Name));
		// Only the graceful flag is set, so the current measurement runs to completion.
		gracefulStopRequested = true;
	}

	/// <summary>
	/// Called from an object that inits a MeasurementUnit.
	/// </summary>
	/// <param name="simpleTester">This object contains pointers to all the axis in this system and functions
	/// that operate on these instances.</param>
	/// <param name="measurementUnit">Object identifying the measurement device.</param>
	public virtual void InitializeForMeasurement(ISimpleTester simpleTester,
		IBaseMeasurementUnit measurementUnit) {
		// This is the same reset as in Exec, so stop requests from before initialisation are
		// discarded.
		gracefulStopRequested = false;
		methodAbortRequested = false;
	}
	
	/// <summary>
	/// Called to validate a measurement.
	/// </summary>
	/// <param name="m">Current measurement to validate.</param>
	/// <remarks>
	/// Description:
	/// -Does nothing by default.
	/// </remarks>
	public virtual void ValidateMeasurement(BaseMeasurement m) {}

	/// <summary>
	/// Creates an instance of a supported measurement type.
	/// </summary>
	/// <returns>The measurement instance.</returns>
	public virtual BaseMeasurement GetMeasurement() { return new MeasurementForce(); }

	/// <summary>
	/// Supplies the sample that will act as a container for this type of method.
	/// </summary>
	/// <returns>The sample instance.</returns>
	public virtual BaseSample GetSample() { return null; }
	#endregion

	#region StaticMethods
	/// <summary>
	/// Calculates the default limit to which a tool can be pushed.
	/// </summary>
	/// <param name="expectedForceRange">The maximum force we expect to encounter in this test in Newtons.</param>
	/// <returns>The calculated default limit.</returns>
	protected static double GetDefaultToolProtectionLimit(double expectedForceRange) {
		// The bounds are exclusive. Ranges strictly between 20 and 400 get 1/20, and everything
		// else (including 20, 400, zero and negatives) gets 1/10. For example, 100 gives 5, 20
		// gives 2, 400 gives 40 and 8 gives 0.8.
		if (expectedForceRange > 20d && expectedForceRange < 400d)
			return expectedForceRange / 20d;
		return expectedForceRange / 10d;
	}

	#endregion
	/// <summary>
	/// Serialize this instance as an .XML file.
	/// </summary>
	/// <param name="file">Absolute path and file where the instance will be serialized.</param>
	public void Save(string file) {
		// XmlSerializer writes the public fields and read/write properties. Events, the get-only
		// MeasurementType and the [XmlIgnore] members are left out. A new derived method type must
		// be listed in an XmlInclude on BaseMethod, or it cannot be serialized through this class.
		Utils.XmlWrite(file, this, null, "WELRORA Measurement Method");
	}

	#region Utilities

	/// <summary>
	/// Holds name change properties.
	/// </summary>
	/// <remarks>
	/// Description:
	/// -Used internally by BaseMethod.
	/// </remarks>
	public class NameChangedEventArgs : EventArgs {
		/// <summary>
		/// The test method name, exposed as read-only field.
		/// </summary>
		public readonly string Name;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="name">Name of this method as shown to the user on the home screen.</param>
		public NameChangedEventArgs(string name) {
			Name = name;
		}
	}
	#endregion
}
}
