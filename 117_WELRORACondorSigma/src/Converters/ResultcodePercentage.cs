/*
 * Value type pairing an optional byte Percentage with a separate PercentageFailed boolean flag.
 */
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.Converters
{
    public struct ResultcodePercentage
    {
        public byte? Percentage { get; set; }
        public bool PercentageFailed { get; set; }
    }
}
