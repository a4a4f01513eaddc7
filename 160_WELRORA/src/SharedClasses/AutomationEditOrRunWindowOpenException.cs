/*
 * Defines an exception that carries only a message, passed straight to the base Exception.
 */
using System;

namespace WELRORA.SharedClasses
{
	public class AutomationEditOrRunWindowOpenException : Exception
	{
		public AutomationEditOrRunWindowOpenException(string message)
			: base(message)
		{ }
	}
}
