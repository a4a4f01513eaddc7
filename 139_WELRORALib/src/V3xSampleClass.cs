using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace WELRORA.Lib
{
    /// <summary>
    /// One sample as the V3x (Condor) software records it: its number and unit, the spec and fail
    /// limits, the counts (Tot counted, Fai failed, Dis disabled), the figures of the counted
    /// measurements and the measurements themselves.
    /// </summary>
    [ComVisible(false)]
    public partial class V3xSample
    {
        public int Number { get; set; }
        public string Unit { get; set; }

        public int Tot { get; set; }
        public int Fai { get; set; }
        public int Dis { get; set; }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Avg { get; set; }
        public double StdDev { get; set; }
        public double Lcl { get; set; }
        public double Ucl { get; set; }

        public double LowerSpecLimit { get; set; }
        public double UpperSpecLimit { get; set; }
        public double LowerFailLimit { get; set; }
        public double UpperFailLimit { get; set; }

        /// <summary>
        /// Null for a sample stored without its measurements.
        /// </summary>
        public List<V3xMeasurement> measurements { get; set; }

        public V3xSample()
        {
        }

        /// <summary>
        /// Deep copy: the measurements are copied too.
        /// </summary>
        public V3xSample(V3xSample s)
        {
            Number = s.Number;
            Unit = s.Unit;
            Tot = s.Tot;
            Fai = s.Fai;
            Dis = s.Dis;
            Min = s.Min;
            Max = s.Max;
            Avg = s.Avg;
            StdDev = s.StdDev;
            Lcl = s.Lcl;
            Ucl = s.Ucl;
            LowerSpecLimit = s.LowerSpecLimit;
            UpperSpecLimit = s.UpperSpecLimit;
            LowerFailLimit = s.LowerFailLimit;
            UpperFailLimit = s.UpperFailLimit;
            measurements = s.measurements?.Select(m => new V3xMeasurement(m)).ToList();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Sample {0}: Tot = {1}, Fai = {2}, Dis = {3}", Number, Tot, Fai, Dis));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "Min = {0:F2}, Avg = {1:F2}, Max = {2:F2}, StdDev = {3:F2} [{4}]", Min, Avg, Max, StdDev, Unit));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "LCL = {0:F2}, UCL = {1:F2}, LSL = {2:F2}, USL = {3:F2}", Lcl, Ucl, LowerSpecLimit, UpperSpecLimit));
            return sb.ToString();
        }
    }
}
