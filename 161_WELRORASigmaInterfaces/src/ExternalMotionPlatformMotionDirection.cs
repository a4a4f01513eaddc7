namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Defines motion direction.
    /// </summary>
    public enum ExternalMotionPlatformMotionDirection : byte
    {
        /// <summary>
        /// Stored as a byte. None is 0, Neg is 1 and Pos is 2.
        /// </summary>
        None = 0,
        Neg,
        Pos,
    }
}
