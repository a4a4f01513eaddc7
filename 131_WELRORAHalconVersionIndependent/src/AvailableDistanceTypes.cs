/*
 * Keeps one shared, static list of the four distance types on offer, each pairing a TypeNr from 0
 * to 3 with description and tooltip texts taken from Resources.
 */
using System.Collections.Generic;

namespace WELRORA.Halcon.VersionIndependent
{
    public struct DistanceType
    {
        // Data type is number of 'distance type'
        public int TypeNr { get; set; }

        public string Description { get; set; }

        public string ToolTip { get; set; }
    }

    public static class AvailableDistanceTypes
    {
        /// <summary>
        /// Entries are in TypeNr order, so a list index equals its TypeNr; the getter hands out the
        /// same mutable List on every call.
        /// </summary>
        public static List<DistanceType> DistanceTypes { get; } = new List<DistanceType>()
        {
            new DistanceType() { TypeNr = 0, Description = Resources.DistanceType_Shortest, ToolTip = Resources.DistanceType_Shortest_Tooltip },
            new DistanceType() { TypeNr = 1, Description = Resources.DistanceType_Center, ToolTip = Resources.DistanceType_Center_Tooltip },
            new DistanceType() { TypeNr = 2, Description = Resources.DistanceType_Manhattan_Shortest, ToolTip = Resources.DistanceType_Manhattan_Tooltip },
            new DistanceType() { TypeNr = 3, Description = Resources.DistanceType_Manhatten_Center, ToolTip = Resources.DistanceType_Manhatten_Center_Tooltip }
        };

    }
}
