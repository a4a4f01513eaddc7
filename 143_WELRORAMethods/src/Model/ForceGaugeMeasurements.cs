/*
 * Holds one force-gauge reading: when the request was sent, when the reply ended, the time between
 * them in milliseconds, and the force in newtons.
 */
using System;
using WELRORA.Methods.Helpers;

namespace WELRORA.Methods.Model
{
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
                // End minus Start, so the value is positive or zero when End follows Start.
                return (End - Start).TotalMilliseconds;
            }
        }

        public double MeasurementInNewton
        {
            get;
            set;
        }

        /// <summary>
        /// Stores whatever number the helper parses from the raw device text; errors from the
        /// helper pass through.
        /// </summary>
        public void SetMeasurement(string rawMeasurement)
        {
            this.MeasurementInNewton = MeasurementStringParserHelper.RawMeasurementStringToNewtonValue(rawMeasurement);
        }
    }
}
