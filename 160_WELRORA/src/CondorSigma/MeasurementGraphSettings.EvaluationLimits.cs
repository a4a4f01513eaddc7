namespace WELRORA.CondorSigma
{
    public partial class MeasurementGraphSettings
    {
        /// <summary>
        /// Whether a sample lies in the part of the graph the settings limit the evaluation to:
        /// with LimitXAxis its time (s) within DomainMinX..DomainMaxX, with LimitYAxis its force
        /// (N) within DomainMinY..DomainMaxY. Without limits every sample counts.
        /// </summary>
        public bool ValidateValue(double force, double distance, double time)
        {
            if (LimitXAxis && (time < DomainMinX || time > DomainMaxX))
                return false;
            if (LimitYAxis && (force < DomainMinY || force > DomainMaxY))
                return false;
            return true;
        }
    }
}
