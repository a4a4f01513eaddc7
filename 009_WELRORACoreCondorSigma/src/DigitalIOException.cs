using System;
using System.Diagnostics.CodeAnalysis;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Exceptions for the Sigma CondorSigma interfaces.<br></br>
	/// </summary>
	[Serializable]
	[SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
	public class DigitalIOException : CoreCondorSigmaException
	{
		#region Constructors
		/// <summary>
		/// Constructor used by ScriptRunner to create exception.
		/// </summary>
		public DigitalIOException() { }

		/// <summary>
		/// Constructor used by ScriptRunner to rethrow exception.
		/// </summary>
		public DigitalIOException(string message, ApplicationErrors error) : base(message, error) { }

		/// <summary>
		/// Constructor used by ScriptRunner to rethrow exception.
		/// </summary>
		public DigitalIOException(string message, ApplicationErrors error, Exception inner) : base(message, error, inner) { }
		#endregion
	}
}
