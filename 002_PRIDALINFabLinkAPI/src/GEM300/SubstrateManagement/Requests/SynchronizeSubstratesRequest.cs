namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the request to synchronize substrates.
    /// </summary>
    public class SynchronizeSubstratesRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizeSubstratesRequest"/> class.
        /// </summary>
        /// <param name="substrates">The substrates.</param>
        internal SynchronizeSubstratesRequest(IReadOnlyDictionary<string, SynchronizeSubstrateData> substrates)
        {
            // The dictionary is stored by reference and is not checked for null; its keys are
            // substrate IDs.
            this.Substrates = substrates;
        }

        /// <summary>
        /// Gets the substrates.
        /// The key is the substate's ID.
        /// </summary>
        public IReadOnlyDictionary<string, SynchronizeSubstrateData> Substrates { get; }
    }
}
