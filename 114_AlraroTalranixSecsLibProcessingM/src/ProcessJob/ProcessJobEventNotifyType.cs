/*
 * Two notification kinds for process job events, numbered 0 and 1.
 */
namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
	public enum ProcessJobEventNotifyType
	{
		ProcessJobWaitingForMaterial = 0,
		ProcessJobStateChanges = 1
	}
}
