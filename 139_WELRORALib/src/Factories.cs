/*
 * Lists the concrete sample, measurement and method types, returning a new array on each call so
 * callers may change their copy.
 */
using System;
using WELRORA.Interfaces;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public static class Factories
    {
        public static Type[] GetAllSampleTypes()
        {
            return new Type[] { typeof(SampleForceMeasurements) };
        }
        public static Type[] GetAllMeasurementTypes()
        {
            return new Type[]
                {
                    typeof(MeasurementForce)
                };
        }
        public static Type[] GetAllMethodTypes()
        {
            return new Type[]
                {
                    typeof(MethodPeel),
                    typeof(MethodPull),
                    typeof(MethodShear),
                    typeof(MethodCalibrate),
                };
        }
	}
}
