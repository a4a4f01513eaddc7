namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
	/// <summary>
	/// The generic job queue for process jobs.
	/// </summary>
	public interface IProcessJobQueue : IJobQueue<ProcessJobObject>
	{
	}
}
