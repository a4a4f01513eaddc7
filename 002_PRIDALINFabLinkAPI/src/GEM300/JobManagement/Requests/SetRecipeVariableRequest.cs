using System;
using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents a process job set recipe variable request.
    /// </summary>
    public sealed class SetRecipeVariableRequest
    {
        /// <summary>
        /// Creates an instance of the <see cref="SetRecipeVariableRequest"/> class.
        /// </summary>
        /// <param name="jobIdentifier">The identifier of the associated process job.</param>
        public SetRecipeVariableRequest(String jobIdentifier)
        {
            // Only the identifier is checked; the recipe parameter list starts empty and may stay
            // empty.
            if (String.IsNullOrWhiteSpace(jobIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(jobIdentifier));

            JobIdentifier = jobIdentifier;
        }

        /// <summary>
        /// Gets the identifier of the associated process job.
        /// </summary>
        public String JobIdentifier { get; }

        /// <summary>
        /// Gets the recipe parameters to update.
        /// </summary>
        public IList<RecipeParameter> RecipeParameters { get; } = new List<RecipeParameter>();
    }
}
