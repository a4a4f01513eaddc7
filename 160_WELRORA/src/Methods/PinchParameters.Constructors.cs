namespace WELRORA.Methods
{
    /// <summary>
    /// Constructors of PinchParameters: the default one and a copy (used when a method is cloned).
    /// </summary>
    public partial class PinchParameters
    {
        public PinchParameters()
        {
        }

        public PinchParameters(PinchParameters source)
        {
            if (source == null)
                return;
            Force = source.Force;
            HoldTime = source.HoldTime;
            CloseMaximally = source.CloseMaximally;
            ClosingDistance = source.ClosingDistance;
            OpenMaximally = source.OpenMaximally;
            OpeningDistance = source.OpeningDistance;
        }
    }
}
