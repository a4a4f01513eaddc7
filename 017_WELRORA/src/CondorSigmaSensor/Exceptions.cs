using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaSensor
{
	#region class ForceSensorException
	/// <summary>
	/// Exception thrown by the classes of this assembly.
	/// </summary>
	[Serializable]
	public class ForceSensorException : WELRORAApplicationException
	{
		/// <summary>
		/// Every exception of this assembly reports the ForceSensor category; only the number
		/// inside the category varies.
		/// </summary>
		const ErrorCategory errorCategory = ErrorCategory.ForceSensor;

		/// <summary>
		/// Creates a new exception.
		/// </summary>
		public ForceSensorException() : base() { }

		/// <summary>
		/// Creates a new exception with initialised properties.
		/// </summary>
		/// <param name="message">The message describing the error code.</param>
		/// <param name="errorNumber">The individual error code within the category.</param>
		public ForceSensorException(string message, ApplicationErrorsForceSensor errorNumber) : base (message, errorCategory, (int)errorNumber) {}

		/// <summary>
		/// Creates a new exception with initialised properties and nested exception.
		/// </summary>
		/// <param name="message">The message describing the error code.</param>
		/// <param name="errorNumber">The individual error code within the category.</param>
		/// <param name="inner">A nested exception.</param>
		public ForceSensorException(string message, ApplicationErrorsForceSensor errorNumber, Exception inner) : base (message, errorCategory, (int)errorNumber, inner) {}
	}
	#endregion

	/// <summary>
	/// Is thrown if P-Axis is not configured before it is used.
	/// </summary>
	[Serializable]
	public class PAxisConfigurationException : ForceSensorException
	{
		/// <summary>
		/// Always carries the fixed message and the PAxisConfigurationException code, so callers
		/// can identify it by code as well as by type.
		/// </summary>
		public PAxisConfigurationException() : base ("P - Axis not yet defined", ApplicationErrorsForceSensor.PAxisConfigurationException) { }
	}
}
