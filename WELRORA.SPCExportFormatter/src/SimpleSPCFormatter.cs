using System.Globalization;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCExportFormatter
{
    /// <summary>
    /// Formats one measurement as one SPC line, fields separated by ';', numbers in the invariant
    /// culture: measurement number; grading result code; force (3 decimals); force in percent of the
    /// sensor's nominal value (1 decimal, 0 when the nominal value is 0); mode, "C" for continuous
    /// (pull methods) or "N" for non-continuous. Example: "12;0;10.250;51.3;N".
    /// </summary>
    public class SimpleSPCFormatter : ISPCFormatter
    {
        public string Format(int measurementNr, int gradingResult, double force, double nominalValueSensor, bool isPullMethod)
        {
            double percentOfNominal = nominalValueSensor != 0 ? force / nominalValueSensor * 100.0 : 0.0;
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2:F3};{3:F1};{4}",
                measurementNr, gradingResult, force, percentOfNominal, isPullMethod ? "C" : "N");
        }
    }
}
