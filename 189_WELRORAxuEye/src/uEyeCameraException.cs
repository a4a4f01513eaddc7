/*
 * Base camera exception that files every error under the IDS camera category and passes the
 * application error as an integer code, optionally with an inner exception.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.xuEye
{
	[Serializable]
	public class uEyeCameraException : WELRORAApplicationException
	{
		public uEyeCameraException()
		{
		}

		public uEyeCameraException(string message, ApplicationErrors error) : base(message, errorCategory, (int)error)
		{
		}

		public uEyeCameraException(string message, ApplicationErrors error, Exception inner) : base(message, errorCategory, (int)error, inner)
		{
		}

		/// <summary>
		/// Fixed category shared by every derived camera exception.
		/// </summary>
		private const ErrorCategory errorCategory = ErrorCategory.IdsCamera;
	}
}
