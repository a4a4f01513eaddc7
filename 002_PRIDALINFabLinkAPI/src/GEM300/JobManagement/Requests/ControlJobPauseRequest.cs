using System;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to Pause the EquipmentOperations of a Control Job with the intent to resume it in-state in the future.
    /// </summary>
    public sealed class ControlJobPauseRequest
    {
        /// <summary>
        /// Rejects a null, empty or whitespace identifier with ArgumentException.
        /// </summary>
        public ControlJobPauseRequest(string jobIdentifier)
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));
            }
            this.JobIdentifier = jobIdentifier;
        }

        public string JobIdentifier { get; }
    }
}
