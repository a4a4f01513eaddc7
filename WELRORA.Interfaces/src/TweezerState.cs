using System.Runtime.Serialization;

namespace WELRORA.Interfaces
{
    /// <summary>
    /// State of a tweezer (its positioning, and whether it can be reached at all). Callers name some
    /// states differently; those names are aliases with the same value. Only the first names are data
    /// members, so an alias travels over the pipe under its first name.
    /// </summary>
    [DataContract]
    public enum TweezerState
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Idle,
        [EnumMember] Opening,
        [EnumMember] Opened,
        [EnumMember] Closing,
        [EnumMember] Closed,
        [EnumMember] Stopped,
        /// <summary>
        /// Moving to its home position (fully open).
        /// </summary>
        [EnumMember] GoingHome,
        Homing = GoingHome,
        /// <summary>
        /// Finding its end positions (ends fully open).
        /// </summary>
        [EnumMember] CalibratingPositions,
        Calibrating = CalibratingPositions,
        /// <summary>
        /// No connection to the tweezer or to the program that controls it.
        /// </summary>
        [EnumMember] Disconnected,
        eDisconnected = Disconnected,
        /// <summary>
        /// Connected, but the tweezer's motor has no power.
        /// </summary>
        [EnumMember] Nopower,
        [EnumMember] Error,
    }
}
