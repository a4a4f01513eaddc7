/*
 * Holds the state, start mode, recipe and material of one process job as plain settable
 * properties, the shape the XmlSerializer can store.
 */
using System.Collections.Generic;
using PRIDALIN.FabLink.API.GEM300.JobManagement;

namespace PRIDALIN.FabLink.API.Internal
{
    /// <summary>What the tool keeps of a process job between runs (persistent storage).</summary>
    public class ProcessJobData
    {
        public ProcessJobState State { get; set; }
        public bool AutoStart { get; set; }
        public JobRecipeMethod RecipeMethod { get; set; }
        public string RecipeName { get; set; }
        /// <summary>
        /// RecipeParameters starts as an empty dictionary, while Carriers and Substrates start null
        /// until set.
        /// </summary>
        public SerializableDictionary<string, object> RecipeParameters { get; set; } = new SerializableDictionary<string, object>();
        public SerializableDictionary<string, List<string>> Carriers { get; set; }
        public List<string> Substrates { get; set; }
    }
}
