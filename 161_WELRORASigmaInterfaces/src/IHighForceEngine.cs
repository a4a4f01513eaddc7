/*
 * Defines a per-axis motion engine that reports back through a separate handler. The caller
 * registers an IHighForceEngineEventHandler, then commands moves and gets actual-position and
 * in-position callbacks for each axis.
 */
using System.ComponentModel.Composition;


namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// This is a byte-sized axis selector, and 255 marks an unknown axis outside the 0 to 3
    /// selections.
    /// </summary>
    public enum HFMotionAxes : byte
    {
        All = 0,
        X = 1,
        Y = 2,
        Z = 3,
        Unknown = 255,
    }

    #region ForHighForceEngine
    [InheritedExport(typeof(IHighForceEngine))]
    public interface IHighForceEngine
    {
        void SetEventHandler(IHighForceEngineEventHandler highForceEngineEventHandler);

        void AxisStopAndLock(HFMotionAxes motionAxis);
        void SetAbsPosition(HFMotionAxes motionAxis, double targetPositionInMeter);

        void MoveAbsPosition(HFMotionAxes motionAxis, double targetPosition);

        /// <summary>
        /// Prepare and Execute come in pairs: the Prepare call sets the move's target and speed,
        /// and the matching Execute call starts the move.
        /// </summary>
        void PrepareMoveRelPosition(HFMotionAxes motionAxis, double distanceInMeter, double speedInMeterPerSec);
        void ExecuteMoveRelPosition(HFMotionAxes motionAxis);
        void PrepareMoveAbsPosition(HFMotionAxes motionAxis, double targetPosInMeter, double speedInMeterPerSec);
        void ExecuteMoveAbsPosition(HFMotionAxes motionAxis);


    }
    #endregion

    #region ForHighForceEngineEventHandler
    public interface IHighForceEngineEventHandler
    {
        void HandleEventActualPosition(HFMotionAxes motionAxis, double position);

        void HandleEventInPosition(HFMotionAxes motionAxis);
    }
    #endregion
}
