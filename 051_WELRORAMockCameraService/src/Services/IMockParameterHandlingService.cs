/*
 * Gives the mock camera lookup and update of GenICam parameters by identifier.
 */
using System.Collections.Generic;
using WELRORA.NuGet.GenICam;

namespace WELRORA.Mock.CameraService.Services
{
	internal interface IMockParameterHandlingService
    {
		IEnumerable<GenICamParameter> GetAllParameters();

		GenICamParameter GetParameter(GenICamParameterId parameterId);

		/// <summary>
		/// Takes the value as an object, so its type is not checked at compile time.
		/// </summary>
		bool SetParameterValue(GenICamParameterId parameterId, object value);

	}
}
