/*
 * Extends IForceReaderExtended with recorded force graph data, measurement events and a current
 * index. It also adds switches for non-destructive testing, using force and hold limits, and for
 * fallback detection at a force threshold.
 */
using System.Collections.Generic;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public interface IForceMeasurements : IForceReaderExtended
    {
        uint GetCurrentIndex();
        void ForceGraphDataClear();
        List<ForceGraphData> ForceGraphDatas { get; }
        List<IMeasurementEvent> MeasurementEvents { get; }
        void EnableNonDestructive(double maxSensorForce, double holdForce, double holdTime, bool isPullTest);
        void DisableNonDestructive();
        bool EndOfTestEventRaised();
        void EnableFallback(double forceThreshold, bool expectNegativeForces);
        void DisableFallback();
        bool EnableDeepAccessTest { get; }
    }
}
