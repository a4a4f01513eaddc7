/*
 * Camera exception that carries an application error code for incorrect user data.
 */
using System;

namespace WELRORA.xuEye
{
	[Serializable]
	public class IDSIncorrectUserDataException : uEyeCameraException
	{
		public IDSIncorrectUserDataException(string message, ApplicationErrors applicationError) : base(message, applicationError)
		{
		}
	}
}
