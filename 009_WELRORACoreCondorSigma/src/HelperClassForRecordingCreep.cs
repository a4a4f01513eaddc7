/*
 * Writes force samples as CSV rows that carry two time stamps: a wall-clock estimate from a
 * stopwatch started in the constructor, and the sample index divided by the sample frequency.
 * Update resyncs the estimate to the stopwatch only when calls are at least 0.5 ms apart. Within a
 * burst of closer calls it extrapolates from the last resync point by index difference. It writes
 * only rows whose estimate exceeds the last one written, and Dispose closes the writer.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mime;

namespace WELRORA.CoreCondorSigma
{
  internal class HelperClassForRecordingCreep : IDisposable
  {
    StreamWriter swRecordedForceData4MeasuringCreep;
    Stopwatch stopwatchRecordedForceData4MeasuringCreep;

    uint indexLastTimeSynced;
    double lastTimeSynced;

    TimeSpan previousElapsed;
    double previousEstimatedTime;

    public HelperClassForRecordingCreep(string path)
    {
      swRecordedForceData4MeasuringCreep = new StreamWriter(path);
      if(stopwatchRecordedForceData4MeasuringCreep == null) {
        stopwatchRecordedForceData4MeasuringCreep = new Stopwatch();
      }
      stopwatchRecordedForceData4MeasuringCreep.Restart();
      previousElapsed = stopwatchRecordedForceData4MeasuringCreep.Elapsed;
      this.swRecordedForceData4MeasuringCreep.WriteLine($"Index,Time [s] (continuous),Time [s] (since start measurement),Force [N] (temperature compensated) [N]");
    }

    public void Update(WELRORA.CondorSigma.ForceGraphData forceGraphData, double sampleFrequency)
    {
      if(this.swRecordedForceData4MeasuringCreep != null){
        double newtimePassedSinceStart;
        TimeSpan newElapsed = stopwatchRecordedForceData4MeasuringCreep.Elapsed;
        // Example: resync at 2.0 s with index 1000 at 500 Hz; a burst call with index 1010 gets
        // 2.0 + 10/500 = 2.02 s.
        if((newElapsed - previousElapsed) < TimeSpan.FromMilliseconds(0.5)){
          newtimePassedSinceStart = lastTimeSynced + (forceGraphData.Index - indexLastTimeSynced)/sampleFrequency;
        }else{
          newtimePassedSinceStart = stopwatchRecordedForceData4MeasuringCreep.Elapsed.TotalSeconds;
          lastTimeSynced = newtimePassedSinceStart;
          indexLastTimeSynced = forceGraphData.Index;
        }
        previousElapsed = newElapsed;
        // Keeps the time column strictly increasing; since the field starts at 0, a row estimated
        // at 0 s is dropped.
        if (previousEstimatedTime < newtimePassedSinceStart) {
          this.swRecordedForceData4MeasuringCreep.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1:F4},{2},{3}", forceGraphData.Index, newtimePassedSinceStart, ((double)forceGraphData.Index / sampleFrequency), forceGraphData.Force));
          previousEstimatedTime = newtimePassedSinceStart;
        }
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private bool _disposed;

    protected virtual void Dispose(bool disposing) {
      if (!_disposed) {
        if (disposing) {
          this.swRecordedForceData4MeasuringCreep.Dispose();
          _disposed = true;
        }
      }
    }
  }
}
