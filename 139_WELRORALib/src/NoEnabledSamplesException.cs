/*
 * Declares an ArgumentException subtype whose only constructor takes no arguments.
 */
using System;

namespace WELRORA.Lib
{
	public class NoEnabledSamplesException : ArgumentException
	{
		/// <summary>
		/// Passes nothing to the base, so ArgumentException's default message applies.
		/// </summary>
		public NoEnabledSamplesException()
		{
		}
	}
}
