/*
 * Declares the tweezer open/close states and a small internal record that pairs a position and a
 * raw force reading with a force value.
 */
using System;
using WELRORA.CommunicationsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Tweezer
{
    public enum TweezerOpenState
    {
        Unknown,
        Closing,
        Closed,
        Opening,
        Opened
    }

    struct PositionForce
    {
        public short PositionInCounts;
        public short ForceInADCounts;
        public Double Force;
    }
}
