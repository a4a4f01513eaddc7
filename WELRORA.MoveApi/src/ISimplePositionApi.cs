namespace WELRORA.MoveApi
{
    /// <summary>
    /// Reading the current stage position.
    /// </summary>
    public interface ISimplePositionApi
    {
        /// <summary>
        /// The current position; with updateNowAndWait it is read from the machine first, with
        /// applyConcentricityCorrection it is corrected for a rotating sensor's concentricity.
        /// </summary>
        Position GetPosition(bool updateNowAndWait = false, bool applyConcentricityCorrection = true);

        /// <summary>
        /// The position as the axes report it, before GetPosition clips it; the flags as for
        /// <see cref="GetPosition"/>.
        /// </summary>
        Position GetPositionRaw(bool updateNowAndWait = false, bool applyConcentricityCorrection = true);
    }
}
