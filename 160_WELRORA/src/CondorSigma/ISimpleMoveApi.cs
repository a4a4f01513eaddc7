using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
  public interface ISimpleMoveApi : ISimplePositionApi, IWrapAroundJoystick
  {
    /// <summary>
    /// Takes no speed argument. The speed is chosen by the implementation.
    /// </summary>
    void GotoPositionMaxSpeed(Position position);
    void GotoPositionMaxSpeed(PositionWithEnabledAxes position);

    void MoveToSensorSpecificPosition(BasePELVILIAVector vector, string positionName);
  }
}
