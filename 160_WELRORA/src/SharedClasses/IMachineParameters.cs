/*
 * Aggregates machine settings by combining the sensor-with-filters, camera and resource-directory
 * contracts. It adds the current user and operator level, with a user-change event and a temporary
 * elevation call. It also holds the results and backup directories, the selected result code and
 * its percentage, per-sensor offsets from tool to camera, the evaluator and configuration saving.
 */
using System;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses.Users;
using System.Windows;
using WELRORA.BaseClasses;

namespace WELRORA.SharedClasses
{
    public interface IMachineParameters : IMachineParametersSensorsWithFilters,  IMachineParametersCamera, IMachineParametersResourceDir
    {
        event EventHandler<UserChangedEventArgs> UserChanged;

        CondorSigma.User CurrentUser { get; }
        EnOperatorLevel OperatorLevel { get; }
        bool TemporarilyElevateToOperatorLevel(EnOperatorLevel operatorLevel, Window owner);
        EnOperatorLevel GetOperatorLevelForException(Exception e);
        OperatorJoystickSpeedLevel OperatorJoystickSpeedLevel { get; }
        string ResultsDir { get; }
        string XYTableMapDataDir { get; }
        string AutomaticBackupsDir { get; }
        ISPCResultcode ResultCode { get; set; }
        byte? ResultcodePercentage { get; set; }
        /// <summary>
        /// Offsets are keyed by sensor serial number and stage position.
        /// </summary>
        BaseXYZPVector GetSensorSpecificOffsetFromToolToCamera(string serialNumber, StagePosition stagePosition);
        /// <summary>
        /// The argument order differs from the getter, with the stage position before the serial
        /// number, so mixing the two calls up passes the wrong arguments.
        /// </summary>
        void SetSensorSpecificOffsetFromToolToCamera(StagePosition stagePosition, string serialNumber, BaseXYZPVector offset);
        IEvaluator Evaluator { get;  }
        CondorSigma.ISensorSpecificInfo GetSensorSpecificInfo(string serialNumber);
        string AdditionalInfoForMeasurement { get; }
        void SaveConfigurationFile();
        IDetermineConcentricityCorrectionParameters SelectedAlgorithmToDetermineConcentricityCorrectionParameters { get; }
    }
}
