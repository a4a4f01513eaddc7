using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Measurement data used in the calculation tool toolkit.
    /// </summary>
    public struct MeasurementData : IImageMeasurementToolkitData
    {
        /// <summary>
        /// Index of the measurement.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Label used for the calculation tool.
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Type of measurement.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Value measured.
        /// </summary>
        public double Value { get; set; }
        /// <summary>
        /// Row/y position of the value.
        /// </summary>
        public double Row { get; set; }
        /// <summary>
        /// Col/x position of the value.
        /// </summary>
        public double Column { get; set; }
        /// <summary>
        ///  Angle at which value starts.
        /// </summary>
        public double Angle { get; set; }
    }
}
