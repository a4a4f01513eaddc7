/*
 * A plain value type carrying one measurement result: an index, a label, a type name, the measured
 * value, and its Row, Column and Angle. Because it is a struct, copies are independent.
 */
using System;
using WELRORA.Halcon;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    public struct MeasurementData : IImageMeasurementToolkitData
    {
        public int Index { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
        public double Value { get; set; }
        public double Row { get; set; }
        public double Column { get; set; }
        public double Angle { get; set; }
    }
    
}
