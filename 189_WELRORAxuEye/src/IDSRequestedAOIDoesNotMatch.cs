/*
 * Camera exception for a requested AOI mismatch, carrying an application error code.
 */
using System;

namespace WELRORA.xuEye
{
	[Serializable]
	public class IDSRequestedAOIDoesNotMatch : uEyeCameraException
	{
		public IDSRequestedAOIDoesNotMatch(string message, ApplicationErrors applicationError) : base(message, applicationError)
		{
		}
	}
}
