/*
 * Reports, given an enable flag, whether slow-speed mode is active.
 */
namespace WELRORA.CondorSigma
{
  public interface ISafetyOverrideWithSlowSpeedMode
  {
    bool SlowSpeedModeActive(bool slowSpeedModeEnable);
  }
}
