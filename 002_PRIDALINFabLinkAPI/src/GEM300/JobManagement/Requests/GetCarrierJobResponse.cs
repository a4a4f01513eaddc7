using System.Collections.Generic;
using System.Linq;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a response to a carrier job query.
    /// </summary>
    public sealed class GetCarrierJobResponse : GetProcessJobResponseBase
    {
        /// <summary>
        /// Constructs a response.
        /// </summary>
        /// <param name="jobIdentifier">The unique identifier of this job.</param>
        /// <param name="state">The current state of the job.</param>
        /// <param name="recipeMethod">Operation mode of the recipe management functions.</param>
        /// <param name="autoStart">Determines if the process job will be eligible to automatically start at each substrate's waiting to process point.</param>
        /// <param name="recipeName">Name of the recipe intended to process the job.</param>
        public GetCarrierJobResponse(string jobIdentifier, ProcessJobState state, JobRecipeMethod recipeMethod, bool autoStart, string recipeName) : base(jobIdentifier, state, recipeMethod, autoStart, recipeName)
        {
        }

        /// <summary>
        /// Represents a list carriers in this job, with a list of substrates to be processed from each of the specified carriers.
        /// </summary>
        public IList<CarrierSlotList> Carriers { get; } = new List<CarrierSlotList>();
    }
}
