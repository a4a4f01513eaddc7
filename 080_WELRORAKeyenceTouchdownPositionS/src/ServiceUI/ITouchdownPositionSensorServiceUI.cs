/*
 * Defines the UI-facing sensor contract. It adds the IExternalTouchdownProvider and
 * ITouchdownProvider members to initialization, connection, state-change registration, touchdown
 * and current position access, version queries and the maximum touchdown level.
 */
using System;
using System.Threading;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Keyence.TouchdownPositionSensor.ServiceUI
{
    public interface ITouchdownPositionSensorServiceUI : IExternalTouchdownProvider, ITouchdownProvider
    {
        /// <summary>
        /// Unlike the core service initializer, this one takes no communicator argument.
        /// </summary>
        void InitializePositionSensor(GT2PositionSensor positionSensor, GenericContainerBuilder sigmaMainNugetPackageModuleContainer, CancellationToken cancellationToken);
        void Connect(CancellationToken token);
        void RegisterStateChange(Func<StateRequest, StateResponse> handler);
        void SetTouchdownPosition(double triggerPositionInM);
        double GetTouchdownPosition();
        double GetCurrentPosition();
        void GetVersionInfo();

        void SetMaxTouchdownLevel(double maxLevelInM);
    }
}
