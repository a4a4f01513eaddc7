/*
 * Holds one substrate location's identifier and occupation state as a read-only pair. The public
 * constructor takes the state directly, while the internal one reads it from a LocationData
 * record.
 */
using PRIDALIN.FabLink.API.Internal;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    public class SubstrateLocation
    {
        /// <summary>
        /// Create a SubstrateLocation object needed for RegisterSubstrateLocations().
        /// </summary>
        /// <param name="substrateLocationIdentifier"></param>
        /// <param name="occupationState"></param>
        public SubstrateLocation(
            string substrateLocationIdentifier,
            SubstrateLocationOccupationState occupationState)
        {
            Identifier = substrateLocationIdentifier;
            OccupationState = occupationState;
        }

        internal SubstrateLocation(
            string substrateLocationIdentifier,
            LocationData locationData)
        {
            Identifier = substrateLocationIdentifier;
            // A null SubstrateLocationState becomes the enum's default value, so a record without
            // that state still constructs.
            OccupationState = locationData.SubstrateLocationState ?? default;
        }

        public SubstrateLocationOccupationState OccupationState { get; }
        public string Identifier { get; }
    }
}
