using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a request to create a carrier job.
    /// </summary>
    public sealed class CarrierJobCreateRequest : ProcessJobCreateRequestBase
    {
        /// <summary>
        /// Constructs a request.
        /// </summary>
        /// <param name="jobIdentifier">The unique identifier of this job.</param>
        /// <param name="recipeMethod">Recipe selection method.</param>
        /// <param name="recipeName">When recipe selection is specified, this parameter must be the name of the recipe intended for the job.
        /// When recipe selection unspecified, this parameter should be the path of the recipe inside the '.dxf' file that is:
        /// sent in the bulk data request.
        /// This parameter identifies the recipe which the new process job uses to process wafers.</param>
        public CarrierJobCreateRequest(string jobIdentifier, JobRecipeMethod recipeMethod, string recipeName)
            : base(jobIdentifier, recipeMethod, recipeName)
        {
        }

        /// <summary>
        /// Required list of carriers, including their IDs and slot lists.Substrates on slots not included in the list will not be processed in the Carrier Job.
        /// </summary>
        public IList<CarrierSlotList> Carriers { get; } = new List<CarrierSlotList>();
    }
}
