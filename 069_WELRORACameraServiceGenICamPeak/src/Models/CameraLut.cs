namespace WELRORA.CameraService.GenICam.Peak.Models
{
    /// <summary>
    /// A colour look-up table file: one curve for all channels (ChannelsEqual 1) or one per
    /// colour. A curve gives the output brightness (0..1) at evenly spaced input brightnesses.
    /// </summary>
    public class CameraLut
    {
        public int ChannelsEqual { get; set; }
        public CameraLutCurve All { get; set; }
        public CameraLutCurve Red { get; set; }
        public CameraLutCurve Green { get; set; }
        public CameraLutCurve Blue { get; set; }
    }

    /// <summary>
    /// The points of a curve, in order from input 0 (P0) to input 1 (P16).
    /// </summary>
    public class CameraLutCurve
    {
        public double P0 { get; set; }
        public double P1 { get; set; }
        public double P2 { get; set; }
        public double P3 { get; set; }
        public double P4 { get; set; }
        public double P5 { get; set; }
        public double P6 { get; set; }
        public double P7 { get; set; }
        public double P8 { get; set; }
        public double P9 { get; set; }
        public double P10 { get; set; }
        public double P11 { get; set; }
        public double P12 { get; set; }
        public double P13 { get; set; }
        public double P14 { get; set; }
        public double P15 { get; set; }
        public double P16 { get; set; }
    }
}
