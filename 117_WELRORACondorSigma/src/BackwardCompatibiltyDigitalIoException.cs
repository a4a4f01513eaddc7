/*
 * Exception type for the digital IO backward-compatibility mapping; both constructors pass the
 * message, the application error code and an optional inner exception to CondorSigmaException.
 */
using System;
using System.Windows;

using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
	public class BackwardCompatibiltyDigitalIoException : CondorSigmaException
	{
		#region Constructor Area

		public BackwardCompatibiltyDigitalIoException(string message, ApplicationErrors applicationError)
			: base(message, applicationError)
		{ }

		public BackwardCompatibiltyDigitalIoException(string message, ApplicationErrors applicationError,
			Exception inner)
			: // InnnerException
			base(message, applicationError, inner)
		{ }
		#endregion
	}
}
