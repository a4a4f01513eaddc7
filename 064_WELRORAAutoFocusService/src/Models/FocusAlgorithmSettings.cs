namespace WELRORA.AutoFocusService.Services
{
    /// <summary>
    /// How a camera's focus search decides it has passed the sharpest position: the slope of the
    /// focus values over the last NumberEntriesForTrendCalculation frames falls below
    /// DownwardTrendThreshold.
    /// </summary>
    public class FocusAlgorithmSettings
    {
        public int NumberEntriesForTrendCalculation { get; set; }

        public double DownwardTrendThreshold { get; set; }
    }
}

namespace WELRORA.AutoFocusService.Interfaces
{
    /// <summary>One frame of a focus search: its focus value and the Z positions around its exposure.</summary>
    internal class FocusEntryModel
    {
        public double FocusValue { get; set; }

        public double ZPositionBefore { get; set; }

        public double ZPositionAfter { get; set; }
    }
}
