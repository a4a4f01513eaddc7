/*
 * Job queue for control jobs that can also move one queued job to the head.
 */
namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
	public interface IControlJobQueue : IJobQueue<ControlJobObject>
	{
        ControlJobObject HeadOfQueue { get; }
        void SetHeadOfQueue(ControlJobObject job);
	}
}
