namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Factors from the stage's base unit (metre) to the units shown in logs and messages.
    /// </summary>
    internal static class Constants
    {
        public const double MILLIMETERS = 1e3;
        public const double MICROMETERS = 1e6;
    }
}
