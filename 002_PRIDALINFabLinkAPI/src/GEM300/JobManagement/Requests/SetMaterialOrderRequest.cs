namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a process job set material order request.
    /// </summary>
    public sealed class SetMaterialOrderRequest
    {
        /// <summary>Creates a process job set material order request.</summary>
        public SetMaterialOrderRequest(JobMaterialOrder materialOrder) => MaterialOrder = materialOrder;

        /// <summary>
        /// Stored as given, with no check.
        /// </summary>
        public JobMaterialOrder MaterialOrder { get; }
    }
}
