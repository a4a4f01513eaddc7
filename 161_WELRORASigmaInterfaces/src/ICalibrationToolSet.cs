/*
 * Describes a calibration tool by type, serial number, certificate ID and due date, all settable.
 */
using System;

namespace WELRORA.SigmaInterfaces
{
    public interface ICalibrationToolSet
    {
        string Type { get; set; }
        string SerialNumber { get; set; }
        string CertificateId { get; set; }
        DateTime DueTime { get; set; }
    }
}
