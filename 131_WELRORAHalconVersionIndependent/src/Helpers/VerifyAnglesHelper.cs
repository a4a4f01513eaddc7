namespace WELRORA.Halcon.VersionIndependent.Helpers
{
    /// <summary>Checks a find angle range (degrees) against the teached range.</summary>
    public static class VerifyAnglesHelper
    {
        /// <summary>
        /// Empty when the find range lies within the teach range, or the teach range is a full
        /// turn or more; otherwise the reason, for display.
        /// </summary>
        public static string VerifyAngle(double findAngleStart, double findAngleExtend, double teachAngleStart, double teachAngleExtend)
        {
            if (teachAngleExtend >= 360)
            {
                return string.Empty;
            }
            if (findAngleStart < teachAngleStart)
            {
                return string.Format("The find angle start {0} ° lies before the teach angle start {1} °.", findAngleStart, teachAngleStart);
            }
            if (findAngleStart + findAngleExtend > teachAngleStart + teachAngleExtend)
            {
                return string.Format("The find angle end {0} ° lies beyond the teach angle end {1} °.",
                    findAngleStart + findAngleExtend, teachAngleStart + teachAngleExtend);
            }
            return string.Empty;
        }
    }
}
