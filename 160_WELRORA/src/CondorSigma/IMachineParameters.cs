using MathNet.Numerics.LinearAlgebra;
using System;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
  public interface IMachineParameters : IMachineParametersSensorsWithFilters, IMachineParametersCamera, IMachineParametersResourceDir
  {
    event EventHandler<UserChangedEventArgs> UserChanged;

    /// <summary>
    /// parameters to determine how the concentricity is corrected.
    /// </summary>
    IDetermineConcentricityCorrectionParameters SelectedAlgorithmToDetermineConcentricityCorrectionParameters { get; }

    /// <summary>Current user of the adjustment</summary>
    User CurrentUser { get; }

    EnOperatorLevel OperatorLevel { get; }

    /// <summary>By UserControl ManualControlStages, may not be part of this interface ...</summary>
    OperatorJoystickSpeedLevel OperatorJoystickSpeedLevel { get; }

    /// <summary>directory for the results as configured in Sigma</summary>
    string ResultsDir { get; }

    string XYTableMapDataDir { get; }

    /// <summary>directory for backup of the automatically written settings ...</summary>
    string AutomaticBackupsDir { get; }

    /// <summary>
    /// ResultCode and ResultcodePercentage are both settable, so they are written here as well as
    /// read.
    /// </summary>
    ISPCResultcode ResultCode { get; set; }
    /// <summary>
    /// Nullable byte, so null is distinct from 0, and a set value lies in 0 to 255.
    /// </summary>
    byte? ResultcodePercentage { get; set; }

    BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(String serialNumber, StagePosition stagePosition);
    /// <summary>
    /// The setter takes stagePosition before serialNumber, the reverse of the getter's order.
    /// </summary>
    void SetSensorSpecificOffsetFromToolToCamera(StagePosition stagePosition, String serialNumber, BaseXYZPVector offset);
    IEvaluator Evaluator { get; }

    ISensorSpecificInfo GetSensorSpecificInfo(string serialNumber);
    String AdditionalInfoForMeasurement { get; }

    /// <summary>
    /// Writes the configuration to file. Changed values are not saved until this is called.
    /// </summary>
    void SaveConfigurationFile();
  }
}
