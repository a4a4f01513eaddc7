using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// One measurement of a V3xSample: its value, pass or fail, whether it counts (Enabled), and
    /// its grading as a result code number within a result code group.
    /// </summary>
    [ComVisible(false)]
    public partial class V3xMeasurement
    {
        public double Value { get; set; }
        public EnResult Result { get; set; }
        public bool Enabled { get; set; }
        public int ResultCodeGroup { get; set; }
        public int ResultCode { get; set; }

        public V3xMeasurement()
        {
        }

        public V3xMeasurement(V3xMeasurement m)
        {
            Value = m.Value;
            Result = m.Result;
            Enabled = m.Enabled;
            ResultCodeGroup = m.ResultCodeGroup;
            ResultCode = m.ResultCode;
        }
    }
}
