using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Builds match conditions for List.Find and the like over the SPC collections.
    /// </summary>
    public class Predicates
    {
        /// <summary>
        /// For searching result code in arrays.
        /// </summary>
        /// <param name="indexnr">nr of the item to be return.</param>
        /// <returns>if item nr equal with indexnr </returns>
        public static Predicate<ISPCResultcode> ByResultcodeIndexNr(long indexnr)
        {
            // indexnr is a long, so Index is widened for the compare.
            return rcod => rcod.Index == indexnr;
        }

        /// <summary>
        /// Matches only when both the group number and the key match.
        /// </summary>
        public static Predicate<ISPCResultcode> ByResultcodeGroupandKeyNr(int groupnr, byte keynr)
        {
            return rcod => rcod.GroupNr == groupnr && rcod.Key == keynr;
        }

        public static Predicate<ISPCUserGroups> ByUserGroupNr(byte groupnr)
        {
            return ugrp => ugrp.UserGroupNr == groupnr;
        }
    }
}
