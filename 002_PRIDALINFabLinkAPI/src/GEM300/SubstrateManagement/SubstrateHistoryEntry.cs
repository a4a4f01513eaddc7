/*
 * Records one stay of a substrate at a location, with the entry and exit times kept as plain
 * strings and never parsed.
 */
using System;

namespace PRIDALIN.FabLink.API.GEM300.SubstrateManagement
{
    public class SubstrateHistoryEntry
    {
        public SubstrateHistoryEntry()
        {
            // The parameterless form leaves all three fields empty rather than null.
            TimeOut = TimeIn = LocationIdentifier = string.Empty;
        }

        public SubstrateHistoryEntry(string locationIdentifier, string timeIn)
        {
            if (string.IsNullOrWhiteSpace(locationIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(locationIdentifier));
            if (string.IsNullOrWhiteSpace(timeIn))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(timeIn));

            LocationIdentifier = locationIdentifier;
            TimeIn = timeIn;
            // TimeOut stays empty until the caller sets it; it is the only field that can change
            // after construction.
            TimeOut = string.Empty;
        }

        public string LocationIdentifier { get; }
        public string TimeIn { get; }
        public string TimeOut { get; set; }
    }
}
