/*
 * A serializable exception whose only constructor passes a message and an ApplicationErrorsDb
 * value straight to its base class.
 */
using System;
using WELRORA.SharedClasses;

namespace WELRORA.DatabaseFunctionality
{
	[Serializable]
	public class CannotFindMethodException : CollectedDatabaseFunctionsException
	{
		public CannotFindMethodException(string msg, ApplicationErrorsDb error) : base(msg, error)
		{
		}
	}
}
