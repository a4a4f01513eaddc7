/*
 * Camera exception that also carries the driver's Status code, which
 * DimmerWithPCA9633LedDriver.HasDevice filters on.
 */
using System;
using uEye.Defines;

namespace WELRORA.xuEye
{
    [Serializable]
	public class StatusErrorException : uEyeCameraException
	{
		public Status Status { get; private set; }

		public StatusErrorException(string message, Status status, ApplicationErrors applicationError) : base(message, applicationError)
		{
			Status = status;
		}
	}
}
