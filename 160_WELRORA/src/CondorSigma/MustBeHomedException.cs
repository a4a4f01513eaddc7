/*
 * Defines a serializable tester exception. Its message constructors tag it with the
 * MustBeHomedException application error and CannotTest severity, and the serialization
 * constructor passes the stored state to the base class.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
	[Serializable]
	public class MustBeHomedException : GenericTesterException
	{
		private const TesterApplicationErrors defaultError = TesterApplicationErrors.MustBeHomedException;
		private const ErrorSeverity defaultSeverity = ErrorSeverity.CannotTest;

		/// <summary>
		/// Unlike the message constructors, this sets neither the error code nor ErrorSeverity, so
		/// both stay as the base class leaves them.
		/// </summary>
		public MustBeHomedException() { }
		public MustBeHomedException(string message)
			: base(message,TesterApplicationErrors.MustBeHomedException)
		{
			ErrorSeverity = ErrorSeverity.CannotTest;
		}
		public MustBeHomedException(string message, Exception inner)
			: base(message,TesterApplicationErrors.MustBeHomedException, inner)
		{
			ErrorSeverity = ErrorSeverity.CannotTest;
		}
		protected MustBeHomedException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
		}
	}
}
