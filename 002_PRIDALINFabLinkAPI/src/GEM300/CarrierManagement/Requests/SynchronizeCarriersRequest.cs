/*
 * Wraps a read-only dictionary from carrier identifier to its data; only code in the assembly can
 * create it, and the dictionary reference is stored as given.
 */
namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using System.Collections.Generic;

    /// <summary>
    ///     Synchronize carriers request.
    /// </summary>
    public class SynchronizeCarriersRequest
    {
        internal SynchronizeCarriersRequest(IReadOnlyDictionary<string, SynchronizeCarrierData> carriers)
        {
            this.Carriers = carriers;
        }

        public IReadOnlyDictionary<string, SynchronizeCarrierData> Carriers { get; }
    }
}
