using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a base class of the request created when a process job is created.
    /// </summary>
    public class ProcessJobCreateRequestBase
    {
        /// <summary>
        /// Private protected, so only derived create requests in this assembly can call it; both
        /// the identifier and the recipe name must be non-blank.
        /// </summary>
        private protected ProcessJobCreateRequestBase(String jobIdentifier, JobRecipeMethod recipeMethod, String recipeName)
        {
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            if (String.IsNullOrWhiteSpace(recipeName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(recipeName));

            // AutoStart defaults to false, and the pause event and recipe parameter lists start
            // empty, so callers set or fill them after construction.
            JobIdentifier = jobIdentifier;
            RecipeMethod = recipeMethod;
            RecipeName = recipeName;
        }

        /// <summary>
        /// Gets the identifier of the process job.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets how the recipe is to be downloaded and identified.
        /// </summary>
        public JobRecipeMethod RecipeMethod { get; }

        /// <summary>
        /// Gets the process job recipe (process program name).
        /// </summary>
        public String RecipeName { get; }

        /// <summary>
        /// Gets or sets the value indicating if the process program is started automatically if the equipment becomes available for the job.
        /// </summary>
        public Boolean AutoStart { get; set; }

        /// <summary>
        /// Gets the pause event list.
        /// </summary>
        public IList<Int32> PauseEvents { get; } = new List<Int32>();

        /// <summary>
        /// Gets the recipe parameters defined for the process job.
        /// </summary>
        public IList<RecipeParameter> RecipeParameters { get; } = new List<RecipeParameter>();
    }
}
