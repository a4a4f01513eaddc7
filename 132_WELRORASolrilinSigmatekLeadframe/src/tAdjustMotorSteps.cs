/*
 * Defines 32-bit step codes for a motor adjustment sequence, with zero meaning undefined.
 */
using System;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public enum tAdjustMotorSteps : UInt32
	{
		Ams_Undefined = 0,
		Ams_ControllerOn = 1,
		Ams_WaitControllerOn = 2,
		Ams_MoveToRequestedPos = 3,
		Ams_ActionReady = 4,
	}
}
