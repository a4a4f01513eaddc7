namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Defines motion direction.
    /// </summary>
    public enum ExternalMotionPlatformMotionDirection : byte
    {
        /// <summary>
        /// Stored as a byte. None is 0, Neg is 1, Pos is 2 and CurrentMotion (the direction the axis
        /// is moving in now, as 016's MotionDirection) is 3.
        /// </summary>
        None = 0,
        Neg,
        Pos,
        CurrentMotion,
    }
}
