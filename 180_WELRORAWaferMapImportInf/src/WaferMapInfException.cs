/*
 * Exception for wafer-map interface errors, carrying a fixed error category and a numeric error
 * code.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.WaferMapImportInf
{
	[Serializable]
	public class WaferMapInfException : WELRORAApplicationException
	{
		private const ErrorCategory errorCategory = ErrorCategory.WaferMapInfException;


		/// <summary>
		/// The error enum is passed on as an int code.
		/// </summary>
		internal WaferMapInfException(string message, ApplicationErrors error) : base(message, errorCategory, (int)error) { }
	}
}
