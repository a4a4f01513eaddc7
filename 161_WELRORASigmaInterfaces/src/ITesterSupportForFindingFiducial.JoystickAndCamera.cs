namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// While finding a fiducial the tester core's camera views also run their moves around the
    /// joystick (PerformAction/PerformActionAsync), fine-tune the camera offset and find the focus.
    /// </summary>
    public partial interface ITesterSupportForFindingFiducial : IPerformActionAroundJoystick, ICameraControlBasic
    {
    }
}
