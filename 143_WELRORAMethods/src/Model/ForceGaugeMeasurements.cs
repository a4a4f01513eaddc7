using System;
using WELRORA.Methods.Helpers;

namespace WELRORA.Methods.Model
{
    /// <summary>
    /// One gauge reading with the interval during which it was received.
    /// </summary>
    public struct ForceGaugeMeasurements
    {
        public DateTime Start
        {
            get;
            set;
        }
        public DateTime End
        {
            get;
            set;
        }
        public double Milliseconds
        {
            get
            {
                // Start minus End, so the value is negative or zero when End follows Start.
                return (Start - End).TotalMilliseconds;
            }
        }

        public double MeasurementInNewton
        {
            get;
            set;
        }

        public void SetMeasurement(string rawMeasurement)
        {
            this.MeasurementInNewton = MeasurementStringParserHelper.RawMeasurementStringToNewtonValue(rawMeasurement);
        }
    }
}
