using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Request to create a control job; the carrier, process job and material-out lists start empty
    /// and are filled after construction.
    /// </summary>
    public sealed class ControlJobCreateRequest
    {
        /// <summary>
        /// Only the identifier is validated; the required lists are not checked for content here.
        /// </summary>
        public ControlJobCreateRequest(
            string jobIdentifier, 
            bool autoStart, 
            ProcessJobOrder processOrderManagement)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
            this.AutoStart = autoStart;
            this.ProcessOrderManagement = processOrderManagement;
        }

        public string JobIdentifier { get; }

        public bool AutoStart { get; }

        public ProcessJobOrder ProcessOrderManagement { get; }

        /// <summary>
        /// Required list of carrier IDs to be included in the job, and the expected source of each.
        /// </summary>
        public IList<string> CarrierInputSpecification { get; } = new List<string>();

        /// <summary>
        /// Required list of details about Process Jobs for the control job.
        /// </summary>
        public IList<ProcessJobInControlJob> ProcessJobs { get; } = new List<ProcessJobInControlJob>();

        /// <summary>
        /// Required map of carriers from the  Control Job keyed by the destination.
        /// </summary>
        public IList<MaterialOutByCarrier> MaterialOutByCarrier { get; } = new List<MaterialOutByCarrier>();

        /// <summary>
        /// Adds a process job request to a control job request for a given ID.
        /// </summary>
        /// <param name="jobIdentifier">The ID of a job to add to job control.</param>
        public void AddProcessJob(string jobIdentifier)
        {
            // This overload does not validate the identifier, so a blank process job identifier is
            // accepted.
            this.ProcessJobs.Add(new ProcessJobInControlJob() { ProcessJobIdentifier = jobIdentifier });
        }

        /// <summary>
        /// Adds a process job request to a control job request based on detailed specifications.
        /// </summary>
        /// <param name="jobDetails">The additional job details of a job to be added to job control.</param>
        public void AddProcessJob(ProcessJobInControlJob jobDetails)
        {
            // A null jobDetails is added to the list as is.
            this.ProcessJobs.Add(jobDetails);
        }
    }
}
