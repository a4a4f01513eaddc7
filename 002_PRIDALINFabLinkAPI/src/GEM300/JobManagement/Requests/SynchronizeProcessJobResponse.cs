using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a process job synchronize response.
    /// </summary>
    public class SynchronizeProcessJobResponse : ResponseBase<bool>
    {
        /// <summary>
        /// Creates a response for a synchronize request.  This is used when synchronization is enabled in <see cref="JobSynchronizeOptions"/>.
        /// </summary>
        /// <param name="request">The request to create the response for.</param>
        public static SynchronizeProcessJobResponse FromRequest(SynchronizeProcessJobRequest request)
        {
            // A null request throws instead of producing a default reply.
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            // Echoes the request, so the reply always acknowledges and accepts the incoming data
            // as it is. The sequences are shared, not copied, and a null in the request replaces
            // the empty defaults below.
            return new SynchronizeProcessJobResponse(acknowledge: true)
            {
                State = request.State,
                AutoStart = request.AutoStart,
                RecipeMethod = request.RecipeMethod,
                RecipeName = request.RecipeName,
                RecipeParameters = request.RecipeParameters,
                Carriers = request.Carriers,
                Substrates = request.Substrates
            };
        }

        /// <summary>
        /// Initializes the <see cref="SynchronizeProcessJobResponse"/> class.
        /// </summary>
        /// <param name="acknowledge">Acknowledge or Reject.</param>
        public SynchronizeProcessJobResponse(bool acknowledge) : base(acknowledge)
        {
        }

        /// <summary>
        /// Gets the job state should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public ProcessJobState State { get; set; }

        /// <summary>
        /// Gets the recipe method should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public JobRecipeMethod RecipeMethod { get; set; }

        /// <summary>
        /// Gets or sets the value indicating if the process program is started automatically if the equipment becomes available for the job should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public Boolean AutoStart { get; set; }

        /// <summary>
        /// Gets the recipe name should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public String RecipeName { get; set; } = String.Empty;

        /// <summary>
        /// Gets the recipe parameters should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public IEnumerable<RecipeParameter> RecipeParameters { get; set; } = new List<RecipeParameter>();

        /// <summary>
        /// Gets the carrier and slot pairs should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public IEnumerable<CarrierSlotList> Carriers { get; set; }

        /// <summary>
        /// Gets the substrate data should the synchronize data differ from that of what FabLink has.
        /// </summary>
        public IEnumerable<String> Substrates { get; set; }
    }
}
