/*
 * Contract for process job management: events for create and command requests, adding and listing
 * jobs, state transitions and commands with no job, a job ID or a job object, and notices that
 * material arrived, given by material ID or by carrier.
 */
using System;
using System.Collections.Generic;

using Alraro.Talranix.SecsLib.CarrierManagement;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
	public interface IProcessJobManagement
	{
		event EventHandler<ProcessJobAckEventArgs> ProcessJobCreateRequest;
		event EventHandler<ProcessJobCommandEventArgs> ProcessJobCommandRequest;

		void AddProcessJob(ProcessJobObject job);
        IEnumerable<ProcessJobObject> GetAllProcessJobs();

		bool StateTransition(ProcessJobState to);
		bool StateTransition(ProcessJobState to, ProcessJobObject job);

		bool PerformCommand(Data.ProcessJobCommand command);
		bool PerformCommand(Data.ProcessJobCommand command, string jobID);
		bool PerformCommand(Data.ProcessJobCommand command, ProcessJobObject job);

		void MaterialArrived(string mtlID);
		void MaterialArrived(CarrierObject carrier);
	}
}
