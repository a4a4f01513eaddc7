/*
 * Extends the force reader with a sample index, clearable force graph data and measurement events,
 * plus non-destructive and fallback modes, each switched by an enable and a disable call.
 */
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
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
