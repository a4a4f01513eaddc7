namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Defines motor axes.
    /// </summary>
    public enum ExternalMotionPlatformMotionAxes : byte
    {
        /// <summary>
        /// Stored as a byte. All is 0, X to P are 1 to 4, and Unknown is 255.
        /// </summary>
        All = 0,
        X,
        Y,
        Z,
        P,
        Unknown = 255,
    }
}
