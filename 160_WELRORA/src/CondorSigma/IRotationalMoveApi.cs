/*
 * Declares absolute and relative rotational-axis moves; the relative overloads can add a speed, an
 * XY vector, a speed correction factor and a calibration flag.
 */
namespace WELRORA.MoveApi
{
  public interface IRotationalMoveApi
  {
    void RotationalAxisMoveAbsolute(double position);

    void RotationalAxisMoveRelative(double distance);

    void RotationalAxisMoveRelative(double distanceInDegrees, double rotSpeed);

    /// <summary>
    /// Only these two overloads return a double.
    /// </summary>
    double RotationalAxisMoveRelative(double distance, BaseXYVector ccParams, double rotSpdCorrFactor, bool doCalibration);
    double RotationalAxisMoveRelative(double distanceInDegrees, BaseXYVector ccParams, double rotSpeed, double rotSpdCorrFactor, bool doCalibration);

    void SetRotationalVelocityCorrectionFactor(double rotSpdCorrFactor);
  }
}
