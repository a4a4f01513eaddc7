/*
 * Supplies report names; only the measurements report name can be set.
 */
namespace WELRORA.CondorSigma
{
    public interface IReportNameProvider
    {
        string MeasurementsReportName { get; set; }
        string GRRReportName { get; }
        string CalibrationReportName { get; }
    }
}
