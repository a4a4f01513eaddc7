/*
 * Holds one batch location's identifier and occupation state as a read-only pair. The public
 * constructor takes the state directly, while the internal one reads it from a LocationData
 * record.
 */
using PRIDALIN.FabLink.API.Internal;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    public class BatchLocation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchLocation"/> class.
        /// </summary>
        /// <param name="batchLocationIdentifier"></param>
        /// <param name="occupationState"></param>
        public BatchLocation(
            string batchLocationIdentifier,
            BatchLocationOccupationState occupationState)
        {
            Identifier = batchLocationIdentifier;
            OccupationState = occupationState;
        }

        internal BatchLocation(
            string batchLocationIdentifier,
            LocationData locationData)
        {
            Identifier = batchLocationIdentifier;
            // A null BatchLocationState falls back to the enum's default value instead of
            // throwing, so a record without that state still yields a BatchLocation.
            OccupationState = locationData.BatchLocationState ?? default;

        }

        public BatchLocationOccupationState OccupationState { get; }
        public string Identifier { get; }
    }
}
