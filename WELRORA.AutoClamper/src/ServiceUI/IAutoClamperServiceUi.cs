using System;
using System.Collections.Generic;
using System.Threading;
using WELRORA.AutoClamper.Models;
using WELRORA.AutoClamperProtocol.ServiceUI;
using WELRORA.Communication.Protocol;

namespace WELRORA.AutoClamper.ServiceUI
{
    /// <summary>
    /// The auto clamper: homes, clamps and unclamps (each waits for the device's result), switches
    /// power and reports the device's identity, power state, errors and log.
    /// </summary>
    public interface IAutoClamperServiceUi : IIdentifiableDevice
    {
        /// <summary>
        /// The severity of each error id the device reports.
        /// </summary>
        IReadOnlyDictionary<AutoClamperErrors, PlcErrorTypes> ErrorTypesMap { get; }

        void Initialize(IAutoClamperProtocolServiceUi protocol);

        /// <summary>
        /// Where Unclamp moves to, in the device's position counts (not negative).
        /// </summary>
        void SetUnclampTargetPosition(double unclampTargetPosition);

        void RegisterCallbackIdentificationMessage(Action<string, string, string, string> callback);

        void RegisterCallbackPowerStateChangedEvent(Action<bool> callback);

        void RegisterCallbackErrorInfoEvent(Action<int> callback);

        void RegisterCallbackLogEvent(Action<byte, string> callback);

        void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback);

        void SendPowerOnCommand();

        void SendPowerOffCommand();

        void SendGetErrorInfoCommand();

        void SendClearErrorsCommand();

        void SendAbortMotionCommand();

        void Home(CancellationToken cancellationToken);

        void Clamp(CancellationToken cancellationToken);

        void Unclamp(CancellationToken cancellationToken);
    }
}
