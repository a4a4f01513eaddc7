using System.Collections.Generic;

using PRIDALIN.FabLink.API.GEM300.Common;

namespace PRIDALIN.FabLink.API.GEM300.JobManagement.Requests
{
    /// <summary>
    /// Represents the data of a process job to synchronize.
    /// </summary>
    public class SynchronizeProcessJobsData
    {
        /// <summary>
        /// Gets or sets the state of the process job.
        /// </summary>
        public ProcessJobState State { get; set; }

        /// <summary>
        /// Gets or sets the value indicating if the process program is started automatically if the equipment becomes available for the job.
        /// </summary>
        public bool AutoStart { get; set; }

        /// <summary>
        /// Gets or sets the recipe method.
        /// </summary>
        public JobRecipeMethod RecipeMethod { get; set; }

        /// <summary>
        /// Gets or sets the process job recipe (process program name).
        /// </summary>
        public string RecipeName { get; set; }

        /// <summary>
        /// Gets or sets the recipe parameters defined for the process job.
        /// </summary>
        public IEnumerable<RecipeParameter> RecipeParameters { get; set; }

        /// <summary>
        /// Gets or sets the carriers used in a carrier process job.
        /// </summary>
        public IEnumerable<CarrierSlotList> Carriers { get; set; }

        /// <summary>
        /// Gets or sets the substrates used in a substrate process job.
        /// </summary>
        public IEnumerable<string> Substrates { get; set; }
    }
}
