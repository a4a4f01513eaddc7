using System;
using WELRORA.UtilsManaged;
using System.Xml.Serialization;

namespace WELRORA.Lib
{
    /// <summary>
    /// Calibration jig settings stored in the sensor record from version 1.12 (StartVelocity,
    /// Distance, BuffSize) and 1.14 (the rest).
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class JigInfo
    {
        /// <summary>
        /// start Velovity in um/s
        /// </summary>
        public double StartVelocity { get; set; }

        /// <summary>
        /// measurement distance during calibration in um
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// one dimensional array of ADC values with BufferSize (number of elements)
        /// </summary>
        public ushort BuffSize { get; set; }

        /// <summary>
        /// jig number (ID)
        /// </summary>
        public ushort JigNumber { get; set; }

        /// <summary>
        /// calibration method for V4 jig style (currently not used)
        /// </summary>
        public byte CalibrationMethod { get; set; }

        /// <summary>
        /// axis number of the hydraulic cylinder used for the calibmeas
        /// </summary>
        public ushort AxisNumber { get; set; }

        /// <summary>
        /// end velocity in um/s
        /// </summary>
        public double EndVelocity { get; set; }

        /// <summary>
        /// dx/dt used for calibmeas - distance of one ADU
        /// </summary>
        public double DFDT { get; set; }

        // Methods
        public JigInfo()
        {
            // With these defaults the 5000 um distance at 500 um/s takes 10 s.
            StartVelocity = 500d;
            Distance = 5000d;
            // BuffSize is written as a 16-bit value, so it is limited to 0..65535.
            BuffSize = 100;
            JigNumber = 1;
            CalibrationMethod = 1;
            AxisNumber = 3;
            EndVelocity = 500d;
            DFDT = 1d;
        }

        /// <summary>
        /// Text form of every property via Utils.AnyClassToString, used inside CalibrationInfo's
        /// own ToString.
        /// </summary>
        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
