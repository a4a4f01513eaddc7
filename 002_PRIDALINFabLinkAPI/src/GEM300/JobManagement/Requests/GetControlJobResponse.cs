using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a received response to a get control job request.
    /// </summary>
    public sealed class GetControlJobResponse : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Creates a get control job response with <see cref="ResponseBase{TAcknowledge}.Reject"/> 
        /// set to <b>false</b> and all others properties of this instance set to default values.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the control job.</param>
        public static GetControlJobResponse ForSuccess(string jobIdentifier, ControlJobState state, bool startMethod, ProcessJobOrder processOrderManagement)
        {
            // The fifth argument is the acknowledge flag, so success always passes true; the
            // material-out, carrier and process-job lists start empty and are filled in after
            // construction.
            return new GetControlJobResponse(jobIdentifier, state, startMethod, processOrderManagement, true);
        }

        /// <summary>
        /// Creates a get control job response with <see cref="ResponseBase{TAcknowledge}.Reject"/> 
        /// set to <b>true</b> and all others properties of this instance set to default values.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the control job.</param>
        public static GetControlJobResponse ForFailure(string jobIdentifier)
        {
            // Failure still needs a non-blank identifier, because the constructor checks it;
            // state, start method and order get fixed placeholder values that callers should not
            // read when the response is rejected.
            return new GetControlJobResponse(jobIdentifier, ControlJobState.Queued, false, ProcessJobOrder.Arrival, false);
        }

        /// <summary>
        /// Private, so the two factory methods are the only way to build this response; the
        /// acknowledge flag goes to the base class.
        /// </summary>
        private GetControlJobResponse(string jobIdentifier, ControlJobState state, bool autoStart, ProcessJobOrder processOrderManagement, bool acknowledge)
            : base(acknowledge)
        {
            // The check runs for both outcomes, so a failure reply cannot be built for a blank job
            // identifier either.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            State = state;
            AutoStart = autoStart;
            ProcessOrderManagement = processOrderManagement;
        }

        /// <summary>
        /// Gets the identifier of the control job.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets the state of the control job.
        /// </summary>
        public ControlJobState State { get; }

        /// <summary>
        /// Gets value indicating if items added to queued control jobs are automatically started.
        /// If <b>true</b> the associated control job is started when a process job is added.
        /// </summary>
        /// <remarks>
        /// The control job <see cref="AutoStart"/> property is not used in control jobs that are in the
        /// <see cref="ControlJobState.Executing"/> state such as when <see cref="ProcessOrderManagement"/> is
        /// set to <see cref="ProcessJobOrder.Arrival"/> because control jobs with only one carrier are automatically
        /// queued then executed when process jobs are added.
        /// </remarks>
        public Boolean AutoStart { get; }

        /// <summary>
        /// Gets the material out order list.
        /// </summary>
        public IList<MaterialOutByCarrier> MaterialOutByCarrier { get; } = new List<MaterialOutByCarrier>();

        /// <summary>
        /// Gets how the control job manages the process order of process jobs assigned to it.
        /// </summary>
        public ProcessJobOrder ProcessOrderManagement { get; }

        /// <summary>
        /// Gets the input carrier specification list.
        /// </summary>
        public IList<String> CarrierInputSpecification { get; } = new List<String>();

        /// <summary>
        /// Gets the information about process jobs assigned to the control job.
        /// </summary>
        public IList<ProcessJobInControlJob> ProcessJobs { get; } = new List<ProcessJobInControlJob>();
    }
}
