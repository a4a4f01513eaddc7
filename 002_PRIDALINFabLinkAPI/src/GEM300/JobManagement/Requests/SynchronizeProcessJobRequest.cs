using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a process job synchronize request.
    /// </summary>
    public class SynchronizeProcessJobRequest
    {
        /// <summary>
        /// Only the identifier is checked. Recipe name and the three sequences are stored as given
        /// and may be null, for example when a substrate job has no carriers.
        /// </summary>
        internal SynchronizeProcessJobRequest(
            string jobIdentifier,
            ProcessJobState state,
            bool autoStart,
            JobRecipeMethod recipeMethod,
            string recipeName,
            IEnumerable<RecipeParameter> recipeParameters,
            IEnumerable<CarrierSlotList> carriers,
            IEnumerable<string> substrates)
        {
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
            State = state;
            AutoStart = autoStart;
            RecipeMethod = recipeMethod;
            RecipeName = recipeName;
            RecipeParameters = recipeParameters;
            Carriers = carriers;
            Substrates = substrates;
        }

        /// <summary>
        /// Gets the identifier of the associated process job.
        /// </summary>
        public String JobIdentifier { get; }
        /// <summary>
        /// Gets the state of the process job.
        /// </summary>
        public ProcessJobState State { get; }

        /// <summary>
        /// Gets the value indicating if the process program is started automatically if the equipment becomes available for the job.
        /// </summary>
        public Boolean AutoStart { get; }

        /// <summary>
        /// Gets the recipe method.
        /// </summary>
        public JobRecipeMethod RecipeMethod { get; }

        /// <summary>
        /// Gets the process job recipe (process program name).
        /// </summary>
        public String RecipeName { get; }

        /// <summary>
        /// Gets the recipe parameters defined for the process job.
        /// </summary>
        public IEnumerable<RecipeParameter> RecipeParameters { get; }

        /// <summary>
        /// Gets the carriers used in a carrier process job.
        /// </summary>
        public IEnumerable<CarrierSlotList> Carriers { get; }

        /// <summary>
        /// Gets the substrates used in a substrate process job.
        /// </summary>
        public IEnumerable<String> Substrates { get; }
    }
}
