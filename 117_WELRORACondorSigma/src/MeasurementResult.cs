/*
 * Holds one measured value together with its sequence number.
 */
using WELRORA.CondorSigma;

namespace WELRORA.CondorSigma
{
    internal struct MeasurementResult
    {
        public int SeqNr { get; set; }
        public double Value { get; set; }
    }
}
