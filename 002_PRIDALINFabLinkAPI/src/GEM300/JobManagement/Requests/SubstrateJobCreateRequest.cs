using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a substrate process job create request.
    /// </summary>
    public sealed class SubstrateJobCreateRequest : ProcessJobCreateRequestBase
    {
        /// <summary>
        /// Creates an instance of the <see cref="SubstrateJobCreateRequest"/> class.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the process job.</param>
        /// <param name="recipeMethod">How the recipe is to be downloaded and identified.</param>
        /// <param name="recipeName">The process job recipe (process program name).</param>
        public SubstrateJobCreateRequest(String jobIdentifier, JobRecipeMethod recipeMethod, String recipeName)
            : base(jobIdentifier, recipeMethod, recipeName)
        {
        }

        /// <summary>
        /// Gets the substrates to process.
        /// </summary>
        public IList<String> Substrates { get; } = new List<String>();
    }
}
