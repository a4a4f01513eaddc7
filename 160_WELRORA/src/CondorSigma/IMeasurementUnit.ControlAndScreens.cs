/*
 * Covers the part of the measurement unit contract for events, start-up and shutdown, clamping,
 * touchdown and tool protection, rotational moves and the unit's screens. It joins the other
 * partial IMeasurementUnit declarations as one interface, which also inherits IMuCommandParser and
 * IRotatingAxisControl. It declares members only and holds no state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WELRORA.BaseClasses;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// What the tester core (009) asks of its measurement unit (which also parses its events and
    /// drives the rotational axis): clamping, touchdown detection and
    /// tool protection, the rotational axis, set-up and simulation, and the unit's screens.
    /// </summary>
    public partial interface IMeasurementUnit : IMuCommandParser, IRotatingAxisControl
    {
        /// <summary>
        /// These three events carry their own event-argument types, so handlers get typed data
        /// instead of polling the flags below.
        /// </summary>
        event EventHandler<TouchdownSensorFiredEventArgs> TouchdownOccurred;
        event EventHandler<MuStateChangedChangedEventArgs> StateChanged;
        event EventHandler<SensorMayMoveDownEventArgs> SensorMayMoveDownStateChanged;

        bool HasTDSensor { get; }
        bool ToolClamped { get; }
        /// <summary>
        /// Unlike HasTDSensor and ToolClamped, callers can also set this flag.
        /// </summary>
        bool SurfaceDetectedLatch { get; set; }

        /// <summary>
        /// The CancellationToken lets the caller stop start-up. The backup and firmware directories
        /// are passed in rather than looked up by the unit.
        /// </summary>
        void Initialize(CancellationToken cancellationToken, string backupDirectory, string firmwareDir);
        void InitializeRMUWithDefaultsForSimulation(string directoryWithDefaultSensors);
        void Exit();
        void Abort();
        int Park();
        void SetHomingState(bool newState);
        void ResetRelativePositions();
        void CheckTweezerAssignment(IEnumerable<string> tweezerSerialNumbers);
        void CompleteConfigurationBackup(string destinationDirectory);

        void ClampTool(bool clamp);
        double GetClampDistanceCorrection();
        double GetCurrentClampDistance();
        void EnableTouchdownDetection(bool enable);
        void EnableToolprotection(bool enable);
        void SetTouchdownForceLimit(double forceLimit);
        /// <summary>
        /// Unlike SetTouchdownForceLimit, this one takes a wait flag that the caller chooses.
        /// </summary>
        void SetToolprotectForceLimit(double forceLimit, bool wait);
        void SetExternalTouchdownProvider(IExternalTouchdownProvider externalTouchdownProvider);
        void SetSlowSpeedModeProvider(ISlowSpeedModeProvider slowSpeedModeProvider);
        /// <summary>
        /// Returns a temperature as a double and also hands back the raw reading in AD counts
        /// through the out parameter.
        /// </summary>
        double RetrieveSensorTemperature(out ushort temperatureInADCounts);

        double GetMaxRotationalAxisSpeed(RotationalAxis rotationalAxis);
        /// <summary>
        /// The units are in the parameter names: degrees for positions and degrees per second for
        /// speeds.
        /// </summary>
        void GotoAbsPositionRotational(RotationalAxis rotationalAxis, double positionInDegrees, double speedInDegreesPerSec);
        /// <summary>
        /// Unlike the absolute move, this takes no RotationalAxis argument and can run
        /// asynchronously through its async flag.
        /// </summary>
        void GotoRelPosition(double distanceInDegrees, double speedInDegreesPerSec, bool async);
        void RotateSlowlyAlongWorkArea(double minPosition, double maxPosition, double speed);
        /// <summary>
        /// The first three out values have the same shape as the arguments of
        /// RotateSlowlyAlongWorkArea: minimum position, maximum position and speed.
        /// </summary>
        void GetDefaultParametersCleanToolProcedure(out double minPosition, out double maxPosition, out double speed, out double maxSpeed);

        /// <summary>
        /// The screen methods return WPF elements that the caller places in its own windows. Their
        /// collaborators are passed in rather than looked up by the unit.
        /// </summary>
        string GetSummary();
        UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator);
        UIElement GetUserControlProductionAid();
        UIElement GetUserControlProperties(ISensorController sensorController, IForceReader forceReader, IApplyLoadProvider applyLoadProvider, IUserRightsEvaluator userRightsEvaluator, IMachineParametersSensorsWithFilters machineParametersSensorsWithFilters);
        UIElement GetSetup(ITouchdownExecution touchdownExecution, ISensorController sensorController, ITester tester, IBusyIndicator busyIndicator);
        UIElement GetSetupSensors(IBusyIndicator busyIndicator, string sensorDirectory, ISensorController sensorController, IMachineParameters machineParameters, IApplyLoadProvider applyLoadProvider);
    }
}
