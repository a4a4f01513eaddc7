/*
 * Contract for control job management: events for command and create requests, a switch for using
 * control jobs, adding and listing jobs, and state transitions and commands with no job, a job ID
 * or a job object.
 */
using System;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
	public interface IControlJobManagement
	{
		event EventHandler<ControlJobCommandEventArgs> ControlJobCommandRequest;
		event EventHandler<ControlJobAckEventArgs> ControlJobCreateRequest;

		bool UseControlJobs { get; set; }

		void AddControlJob(ControlJobObject job);
        IEnumerable<ControlJobObject> GetAllControlJobs();

		bool StateTransition(ControlJobState to);
		bool StateTransition(ControlJobState to, ControlJobObject job);

		bool PerformCommand(Data.ControlJobCommand command);
		bool PerformCommand(Data.ControlJobCommand command, string jobID);
		bool PerformCommand(Data.ControlJobCommand command, ControlJobObject job);
	}
}
