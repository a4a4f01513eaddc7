/*
 * Wraps a set of Substrate objects for one bulk create request.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement.Requests
{
    public sealed class CreateSubstratesRequest
    {
        public CreateSubstratesRequest(IEnumerable<Substrate> substrates)
        {
            // ToList snapshots the sequence at this point, so later changes to the caller's
            // collection are not seen. A null argument throws.
            Substrates = substrates.ToList();
        }

        public IList<Substrate> Substrates { get; }
    }
}
