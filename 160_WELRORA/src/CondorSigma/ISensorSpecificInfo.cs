/*
 * Exposes per-sensor data: a settable test count with an allowed count and a warning margin,
 * tool-change flags, positions and cleaning parameters.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.MoveApi;
namespace WELRORA.CondorSigma
{
  public interface ISensorSpecificInfo
  {
    int NrOfTests { get; set; }
    int WarningMargin { get; }
    int AllowedNrOfTests { get; }
    bool ShouldShowToolChangeWarning { get; }
    bool ToolChangeNeeded { get; }
    double CalibrationMaxWorkAreaZ { get; }
    BasePELVILIAVector TouchdownTestPosition { get; }
    SensorSpecificPosition CleanPosition { get; }
    CleanToolProcedureParameters CleanToolProcedureParameters { get; }
  }
}
