/*
 * Carries the jig settings (start and end velocity, distance, buffer size, jig, axis and
 * calibration numbers, and DFDT) as a serializable object.
 */
using System;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable()]
    public class JigInfo
    {
        public double StartVelocity { get; set; }
        public double Distance { get; set; }
        public ushort BuffSize { get; set; }
        public ushort JigNumber { get; set; }
        public byte CalibrationMethod { get; set; }
        public ushort AxisNumber { get; set; }
        public double EndVelocity { get; set; }
        public double DFDT { get; set; }

        /// <summary>
        /// Defaults are set here, so an instance that a deserializer fills only partly keeps these
        /// values for every property it leaves untouched.
        /// </summary>
        public JigInfo()
        {
            StartVelocity = 500;
            Distance = 5000;
            BuffSize = 100;
            JigNumber = 1;
            CalibrationMethod = 1;
            AxisNumber = 3;
            EndVelocity = 500;
            DFDT = 1;
        }

        public override String ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
