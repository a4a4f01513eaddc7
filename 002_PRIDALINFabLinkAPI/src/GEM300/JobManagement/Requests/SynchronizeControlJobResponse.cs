using System;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a control job synchronize response.
    /// </summary>
    public class SynchronizeControlJobResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Creates a response for a synchronize request.  This is used when synchronization is enabled in <see cref="JobSynchronizeOptions"/>.
        /// </summary>
        /// <param name="request">The request to create the response for.</param>
        public static SynchronizeControlJobResponse FromRequest(SynchronizeControlJobRequest request)
        {
            // A null request throws instead of producing a default reply.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // The reply always acknowledges and keeps the state the request reported.
            return new SynchronizeControlJobResponse(acknowledge: true)
            {
                State = request.State
            };
        }

        /// <summary>
        /// Initializes the <see cref="SynchronizeControlJobResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public SynchronizeControlJobResponse(bool acknowledge) : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets the job state should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public ControlJobState State { get; set; }
    }
}
