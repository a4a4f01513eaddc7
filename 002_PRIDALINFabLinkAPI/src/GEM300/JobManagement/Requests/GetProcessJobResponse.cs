using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents an entry in the response received for a get process job request.
    /// </summary>
    public class GetProcessJobResponseBase : ResponseWithErrorBase<bool>
    {
        /// <summary>
        /// Entries built through this constructor are always acknowledged, and both the identifier
        /// and the recipe name must be non-blank.
        /// </summary>
        private protected GetProcessJobResponseBase(
            string jobIdentifier,
            ProcessJobState state,
            JobRecipeMethod recipeMethod,
            bool autoStart,
            string recipeName
        ) : base(true)
        {
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            if (String.IsNullOrWhiteSpace(recipeName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(recipeName));

            JobIdentifier = jobIdentifier;
            State = state;
            RecipeMethod = recipeMethod;
            AutoStart = autoStart;
            RecipeName = recipeName;
        }

        /// <summary>
        /// Used for a reply with no job data: identifier and recipe name are empty strings rather
        /// than null, and the other values keep their defaults.
        /// </summary>
        internal GetProcessJobResponseBase(bool acknowledge) : base(acknowledge)
        {
            JobIdentifier = String.Empty;
            RecipeName = String.Empty;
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
        /// Gets the recipe method.
        /// </summary>
        public JobRecipeMethod RecipeMethod { get; }

        /// <summary>
        /// Gets the value indicating if the process program is started automatically if the equipment becomes available for the job.
        /// </summary>
        public Boolean AutoStart { get; }

        /// <summary>
        /// Gets the process job recipe (process program name).
        /// </summary>
        public String RecipeName { get; }

        /// <summary>
        /// Gets the recipe parameters defined for the process job.
        /// </summary>
        public IList<RecipeParameter> RecipeParameters { get; } = new List<RecipeParameter>();
    }

    /// <summary>
    /// Represents a substrate process job.
    /// </summary>
    public sealed class GetSubstrateJobResponse : GetProcessJobResponseBase
    {
        /// <summary>
        /// All checks happen in the base constructor; the substrate list starts empty and is filled
        /// in after construction.
        /// </summary>
        internal GetSubstrateJobResponse(
            string jobIdentifier,
            ProcessJobState state,
            JobRecipeMethod recipeMethod,
            bool autoStart,
            string recipeName
            ) : base(jobIdentifier, state, recipeMethod, autoStart, recipeName)
        {
        }

        /// <summary>
        /// Gets the substrates to process.
        /// </summary>
        public IList<String> Substrates { get; } = new List<String>();
    }
}
