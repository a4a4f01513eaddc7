/*
 * Four notification kinds for process job alerts, numbered 0 to 3.
 */
namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
	public enum ProcessJobAlertNotifyType
	{
		ProcessJobSetup = 0,
		ProcessJobProcessing = 1,
		ProcessJobProcessingComplete = 2,
		ProcessJobComplete = 3
	}
}
