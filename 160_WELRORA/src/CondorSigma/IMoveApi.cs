using System;
using WELRORA.SigmaInterfaces;

namespace WELRORA.MoveApi
{
  /// <summary>
  /// This interface was created e.g. for better mock objects.
  /// </summary>
  public interface IMoveApi : ICameraControl, ICameraControlBasic, IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable, IMoveZ, ILinearMoveApi, ISimpleMoveApi, IRotationalMoveApi, ITesterSupportForFindingFiducial
  {
    event EventHandler<PositionChangedEventArgs> PositionChanged;

    /// <summary>
    /// Read-only, and it changes only through UpdateSafeZHeight.
    /// </summary>
    double SafeZHeight { get; }

    /// <summary>Updates safe Z height from SendZHeight</summary>
    void UpdateSafeZHeight();

    /// <summary>
    /// The special position is chosen by its name string.
    /// </summary>
    void GotoNamedSpecialPosition(string nameOfSpecialPosition);

    /// <summary>
    /// We don't want to park, when we are close to the CleanPosition, or close to the zHeight
    /// </summary>
    bool ParkingMakesSense();

    /// <summary>
    /// Park - Clean - Park
    /// </summary>
    void PerformPark();

    /// <summary>
    /// not used (?) 2016-06-19
    /// </summary>
    void CheckIfAllMovesAreAllowed();

    /// <summary>
    /// xySimultanously is nullable, so null is a third choice beside true and false in these
    /// overloads.
    /// </summary>
    void GotoPositionWithFlyHeight(Position targetPosition, double flyHeight, bool? xySimultanously);
    void GotoPositionWithFlyHeight(PositionWithEnabledAxes targetPosition, Velocity velocity, double flyHeight, bool optimizeForCameraPosition, bool? xySimultanously);
    /// <summary>
    /// This overload takes currentPosition from the caller instead of finding it. Passing a stale
    /// value misplaces the path.
    /// </summary>
    void GotoPositionWithFlyHeight(PositionWithEnabledAxes targetPosition, Position currentPosition, Velocity velocity, double flyHeight, bool optimizeForCameraPosition, bool? xySimultanously);

    /// <summary>
    /// Move two or more linear axes (defines by enabled axes in targetPosition) at the same time
    /// Note: operator safety is responsibility of the caller, this method just does the move.
    /// </summary>
    void GotoPositionMultipleAxesSimultanously(PositionWithEnabledAxes targetPosition, Position currentPosition, Velocity velocity);
    /// <summary>
    /// Same move as the overload above but without a caller-supplied current position. Operator
    /// safety still rests with the caller.
    /// </summary>
    void GotoPositionMultipleAxesSimultanously(PositionWithEnabledAxes targetPosition, Velocity velocity);

    /// <summary>
    /// Moves X and Y only, at a single speed for both.
    /// </summary>
    void GotoPositionXYOnlyAndSimultanously(Position targetPosition, double speed);

    void GotoPosition(Position targetPosition);
    void GotoPosition(Position targetPosition, Velocity velocity);


    /// <summary>
    /// Uses only the axes enabled in targetPosition.
    /// </summary>
    void GotoPosition(PositionWithEnabledAxes targetPosition, Velocity velocity);

    /// <summary>
    /// Nullable flag, unlike the bool in the overload below.
    /// </summary>
    void GotoPosition(PositionWithEnabledAxes targetPosition, Velocity velocity, bool? xySimultanously);

    /// <summary>
    /// Moves position as fast as possible but with a timeout so that servo amplifiers are not overheating.
    /// </summary>
    void GotoPosition(PositionWithEnabledAxes targetPosition, double speed, bool xySimultanously);

    /// <summary>
    /// Move attached ultrasonic sensor toward target.
    /// </summary>
    /// <param name="distance">in meters</param>
    void MoveRelativeXY(double distance, double speed, double angle);

    /// <summary>
    /// Move attached ultrasonic sensor toward target.
    /// </summary>
    /// <param name="distance">in meters</param>
    void MoveRelativePELVILIA(double distance, double speedXY, double speedZ, double angle);

    /// <summary>
    /// Location for the XY table map data, next to XYTableMapDataDir in the machine parameters.
    /// </summary>
    string LocationXYTableMapData { get; set; }
  }
}
