/*
 * Camera exception carrying an application error code, derived from uEyeCameraException like its
 * siblings.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.xuEye
{
    [Serializable]
	public class ProgrammingError : uEyeCameraException
	{
		public ProgrammingError(string message, ApplicationErrors applicationError) : base(message, applicationError)
		{
		}
	}
}
