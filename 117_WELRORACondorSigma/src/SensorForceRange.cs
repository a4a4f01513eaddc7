/*
 * Carries a sensor type name, an optional force in newtons and a unit label.
 */
using System;


namespace WELRORA.CondorSigma
{
    public class SensorForceRange
    {
        public string SensorType { get; set; }
        public Nullable<Double> ForceInNewton { get; set; }
        public string Unit { get; set; }
    }
}
