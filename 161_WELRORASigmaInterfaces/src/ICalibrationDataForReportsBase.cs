using System;

namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// Header and statistics shared by every calibration report, whatever the quantity measured.
    /// </summary>
    public interface ICalibrationDataForReportsBase
    {
        DateTime Time { get; }
        /// <summary>
        /// Date by which the next calibration is due, printed next to Time.
        /// </summary>
        DateTime DueTime { get; }
        string SoftwareVersion { get; }
        string UserName { get; }
        /// <summary>
        /// Marked as Certificate ID in HTML report
        /// </summary>
        string CertificateId { get; }
        string TesterName { get; }
        /// <summary>
        /// Marked as Tester Model in HTML report
        /// </summary>
        string TesterSerialNumber { get; }
        /// <summary>
        /// Marked as Customer Name in HTML report
        /// </summary>
        string CustomerName { get; }
        /// <summary>
        /// Statistics over the calibration entries, shown in the report.
        /// </summary>
        IStatistics Statistics { get; }
    }
}
