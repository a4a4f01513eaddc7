/*
 * Defines byte-backed command and event codes for the HighForceEngine group, so every value must
 * fit in 0 to 255.
 */
namespace WELRORA.TesterInterface
{
    using WELRORA.UtilsManaged;

    public enum commandGroupHighForceEngine : byte
    {
        /// <summary>
        /// Update HFE's internal position request.
        /// </summary>
        PositionUpdate = 1,
        InPosition = 2
    }

    public enum eventGroupHighForceEngine : byte
    {
        /// <summary>
        /// Event codes start at zero, while command codes start at one.
        /// </summary>
        RequestPosition = 0,
        PrepareMoveRelative = 1,
        ExecuteMoveRelative = 2,
        PrepareMoveAbsolute = 3,
        ExecuteMoveAbsolute = 4
    }
}
