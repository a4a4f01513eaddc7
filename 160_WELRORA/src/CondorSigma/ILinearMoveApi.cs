using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.MoveApi
{
  public partial interface ILinearMoveApi
  {
    void SetLinearStageScalingFactorAxis(IAxisLinear axis, double scalingFactor);
    void SetCalibrationFactorAxis(LinearAxis axis, double calibrationFactor);
    void EnableAxis(LinearAxis axis, bool enable);

    /// <summary>
    /// move linear stages to a good position before executing an automation method
    /// with a preload.
    /// </summary>
    void PrepareStages(double expectedForce, IEnumerable<LinearAxis> linearAxes, bool forHoming = false);

    /// <summary>
    /// wait till the velocity profiler has finished executing its tasks
    /// </summary>
    /// <param name="position">in meters</param>
    void LinearAxisMoveAbsolute(LinearAxis axis, double position, bool assertWorkArea = true);
    /// <summary>
    /// This overload takes an explicit speed and has no assertWorkArea flag, unlike the one above,
    /// where the flag defaults to true.
    /// </summary>
    void LinearAxisMoveAbsolute(LinearAxis axis, double position, double speed);
    /// <summary>
    /// wait till the velocity profiler has finished executing its tasks
    /// </summary>
    /// <param name="distance">in meters</param>
    /// <param name="speed">in meters/second</param>
    void LinearAxisMoveRelative(LinearAxis axis, double distance, double speed);

    /// <summary>
    /// Start axis in motion
    /// Returns when the maximum distance is reached
    /// or when the force graph goes above startThresholdInCounts for timeAboveStartThreshold seconds and after that
    /// goes below endThresholdInCounts for timeBelowEndThreshold.
    /// When the velocity profiler has finished executing its tasks the result is returned.
    /// </summary>
    /// <param name="maxDistance">in meters</param>
    /// <param name="speed">in meters/second</param>
    /// <param name="startThresholdInCounts">in counts</param>
    /// <param name="timeAboveStartThreshold">in seconds</param> 
    /// <param name="endThresholdInCounts">in counts</param>
    /// <param name="timeBelowEndThreshold">in seconds</param>
    void LinearAxisMoveRelativeWithLiftDetection(LinearAxis axis, double maxDistance, double speed, double startThresholdInCounts, double timeAboveStartThreshold,
      double endThresholdInCounts, double timeBelowEndThreshold, out uint sampleIndexLiftDetected);

    /// <summary>
    /// Returns the position in the same unit that LinearAxisMoveAbsolute takes.
    /// </summary>
    double LinearAxisGetPosition(LinearAxis axis);

    void TestZToAutoHookHeightPreConditions();
    void MoveZToAutoHookHeight();

    /// <summary>
    /// The out values come back in x, y, z order, so keep the argument order when calling.
    /// </summary>
    void GetMaxSpeeds(out double maxxvel, out double maxyvel, out double maxzvel);
    /// <summary>
    /// Takes the speed that is currently set and returns the verified speed in its place. Callers
    /// should use the returned value.
    /// </summary>
    Velocity GetVerifiedSpeed(Velocity currentlySetSpeed);
  }
}
