using WELRORA.SigmaInterfaces;

namespace WELRORA.MoveApi
{
  public partial interface ISimpleMoveApi : ISimplePositionApi, IWrapAroundJoystick
  {
    /// <summary>
    /// Takes no speed argument. The speed is chosen by the implementation.
    /// </summary>
    void GotoPositionMaxSpeed(Position position);
    void GotoPositionMaxSpeed(PositionWithEnabledAxes position);

    void MoveToSensorSpecificPosition(BasePELVILIAVector vector, string positionName);

    /// <summary>
    /// Runs the action with the joysticks disabled, and enables them again afterwards. While the
    /// machine is busy (and no automation runs) the action is skipped, unless disRegardMachineBosy.
    /// </summary>
    void WrapAroundJoyStick(System.Action action, bool waitOnDisabling = true, bool waitOnEnabling = true, bool disRegardMachineBosy = false);
  }
}
