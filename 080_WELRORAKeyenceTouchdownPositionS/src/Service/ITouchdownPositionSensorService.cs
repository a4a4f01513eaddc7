/*
 * Defines the contract for the touchdown sensor service that the bootstrap container binds to
 * TouchdownPositionSensorService. It covers initialization from a GT2PositionSensor model, a
 * container builder and a device communicator, then connection and state-change registration. It
 * also covers touchdown and current position access, version queries, and clamping, force-limit,
 * detection, tool-protection, nulling and calibration operations.
 */
using System;
using System.Threading;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.NuGet.Communicators.Models;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Keyence.TouchdownPositionSensor.Service
{
    public interface ITouchdownPositionSensorService
    {
        /// <summary>
        /// The communicator is write-only here, so callers can replace the device link but never
        /// read it back.
        /// </summary>
        ICommunicatorServiceBase CommunicatorToDevice { set; }

        void InitializePositionSensor(GT2PositionSensor positionSensor, GenericContainerBuilder sigmaMainNugetPackageModuleContainer, ICommunicatorServiceBase communicatorToDevice, CancellationToken cancellationToken);
        void Connect(CancellationToken cancellationToken);
        void RegisterStateChange(Func<StateRequest, StateResponse> handler);
        void SetTouchdownPosition(double triggerPosition);
        double GetTouchdownPosition();
        double GetCurrentPosition();
        void GetVersionInfo();

        void SetMaxTouchdownLevel(double maxLevelInM);

        bool ToolClamped { get; }
        /// <summary>
        /// The provider is passed as a read-only reference.
        /// </summary>
        void SetClampingProvider(in IClampingProvider clampingProvider);
        void ClampTool(bool clamp);

        void SetTouchdownForceLimit(double landingForce);
        void EnableTouchdownDetection(bool enable);

        void EnableToolProtection(bool enable);
        double GetClampDistanceCorrection();
        double GetCurrentClampDistance();

        void NullTouchdownSensor();

        /// <summary>
        /// Takes four separate calibration coefficients in the order f0 to f3.
        /// </summary>
        void SetTouchdownCalibrationData(double f0, double f1, double f2, double f3);
    }
}
