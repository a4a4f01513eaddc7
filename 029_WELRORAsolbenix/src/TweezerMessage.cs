/*
 * Declares plain enums for motor state, manual or automatic profile, close and open running modes,
 * tool kind and tweezer tip kind, with no logic.
 */
using System.Runtime.InteropServices;

namespace WELRORA.solbenix
{
    [ComVisible(false)]
    public enum MotorState
    {
        /// <summary>
        /// None is -1, so a default-initialized MotorState is Idle (0), not None.
        /// </summary>
        None = -1,
        Idle = 0,
        Busy = 1,
    }

    [ComVisible(false)]
    public enum EnProfile
    {
        Manual = 0,
        Automatic = 1,
    }

    [ComVisible(false)]
    public enum CloseRunningMode
    {
        CloseTilExplicitlyStopped = 0,
        Automatic = 1,
        CloseWhileMaintainingForce = 2,
    }

    [ComVisible(false)]
    public enum OpenRunningMode
    {
        OpenTilExplicitlyStopped = 0,
        Automatic = 1,
    }

    public enum ToolType
    {
        /// <summary>
        /// Values are powers of two, 1, 2 and 4, unlike the sequential numbering of the other
        /// enums.
        /// </summary>
        ShearTool = 1,
        Pendle = 2,
        Tweezer = 4,
    }

    public enum TweezerTipType
    {
        None = 0,
    }
}
