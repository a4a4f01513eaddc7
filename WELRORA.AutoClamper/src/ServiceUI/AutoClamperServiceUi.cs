/*
 * Wraps the clamper protocol service. A motion sends its command and blocks on a
 * TaskCompletionSource, which the protocol's result callback completes; other commands and
 * registrations pass straight through. Initialize must run first because every member uses
 * _protocol. Each motion kind has its own pending-result field: Move installs it under _lock
 * before sending, and Complete takes and clears it under the same lock. A result with no waiter is
 * therefore dropped, and each waiter is completed at most once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.AutoClamper.Models;
using WELRORA.AutoClamperProtocol.ServiceUI;

namespace WELRORA.AutoClamper.ServiceUI
{
    /// <summary>
    /// The clamper over its protocol service. Home, Clamp and Unclamp send the command and block
    /// until the device's result event; a failed result throws <see cref="AutoClamperException"/>.
    /// The other commands are sent without waiting. The identification callback runs after the
    /// device's initial data exchange, with the identity read then.
    /// </summary>
    public class AutoClamperServiceUi : IAutoClamperServiceUi
    {
        /// <summary>
        /// Guards swaps of the three pending-result fields, which both Move and the result
        /// callbacks change.
        /// </summary>
        private readonly object _lock = new object();
        private IAutoClamperProtocolServiceUi _protocol;
        private Action<string, string, string, string> _onIdentificationMessage;
        private TaskCompletionSource<bool> _homingResult;
        private TaskCompletionSource<bool> _clampingResult;
        private TaskCompletionSource<bool> _unclampingResult;
        /// <summary>
        /// Set by SetUnclampTargetPosition and read when Unclamp sends; it is 0 until set.
        /// </summary>
        private uint _unclampTargetPosition;

        public IReadOnlyDictionary<AutoClamperErrors, PlcErrorTypes> ErrorTypesMap { get; } =
            new Dictionary<AutoClamperErrors, PlcErrorTypes>
            {
                { AutoClamperErrors.HomingFailed, PlcErrorTypes.Error },
                { AutoClamperErrors.ClampingFailed, PlcErrorTypes.Error },
                { AutoClamperErrors.UnclampingFailed, PlcErrorTypes.Error },
            };

        public void Initialize(IAutoClamperProtocolServiceUi protocol)
        {
            _protocol = protocol;
            // Each lambda passes its own field by ref, so Complete clears exactly that motion's
            // pending source.
            _protocol.RegisterCallbackHomingResultEvent(result => Complete(ref _homingResult, result));
            _protocol.RegisterCallbackClampingResultEvent(result => Complete(ref _clampingResult, result));
            _protocol.RegisterCallbackUnclampingResultEvent(result => Complete(ref _unclampingResult, result));
            // The identification callback field is read when the exchange happens, so a callback
            // registered after Initialize is still called. A completed task is returned because
            // nothing here is awaited.
            _protocol.RegisterOnInitialDataExchange(() =>
            {
                _onIdentificationMessage?.Invoke(GetDeviceCompany(), GetDeviceModel(), GetDeviceSerialNumber(), GetDeviceSoftwareVersion());
                return Task.FromResult(0);
            });
        }

        public void SetUnclampTargetPosition(double unclampTargetPosition)
        {
            // Negative values become 0, and halves round to even: 12.5 gives 12, 13.5 gives 14,
            // and -3 gives 0.
            _unclampTargetPosition = (uint)Math.Round(Math.Max(0, unclampTargetPosition));
        }

        public string GetDeviceCompany() => _protocol.GetDeviceCompany();

        public string GetDeviceModel() => _protocol.GetDeviceModel();

        public string GetDeviceSerialNumber() => _protocol.GetDeviceSerialNumber();

        public string GetDeviceSoftwareVersion() => _protocol.GetDeviceSoftwareVersion();

        public void RegisterCallbackIdentificationMessage(Action<string, string, string, string> callback) => _onIdentificationMessage = callback;

        public void RegisterCallbackPowerStateChangedEvent(Action<bool> callback) => _protocol.RegisterCallbackPowerStateChangedEvent(callback);

        public void RegisterCallbackErrorInfoEvent(Action<int> callback) => _protocol.RegisterCallbackErrorInfoEvent(callback);

        public void RegisterCallbackLogEvent(Action<byte, string> callback) => _protocol.RegisterCallbackLogEvent(callback);

        public void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback) => _protocol.RegisterCallbackReportErrorEvent(callback);

        public void SendPowerOnCommand() => _protocol.SendPowerOnCommandAsync();

        public void SendPowerOffCommand() => _protocol.SendPowerOffCommandAsync();

        public void SendGetErrorInfoCommand() => _protocol.SendGetErrorInfoCommandAsync();

        public void SendClearErrorsCommand() => _protocol.SendClearErrorsCommandAsync();

        public void SendAbortMotionCommand() => _protocol.SendAbortMotionCommandAsync();

        public void Home(CancellationToken cancellationToken) =>
            Move(ref _homingResult, _protocol.SendHomeCommandAsync, AutoClamperErrors.HomingFailed, cancellationToken);

        public void Clamp(CancellationToken cancellationToken) =>
            Move(ref _clampingResult, _protocol.SendClampCommandAsync, AutoClamperErrors.ClampingFailed, cancellationToken);

        public void Unclamp(CancellationToken cancellationToken) =>
            Move(ref _unclampingResult, () => _protocol.SendUnclampCommandAsync(_unclampTargetPosition), AutoClamperErrors.UnclampingFailed, cancellationToken);

        /// <summary>
        /// The completion is installed before sending, so a result that arrives before send()
        /// finishes is not lost. If the token is cancelled, either wait throws
        /// OperationCanceledException and the field stays set until a result or the next motion
        /// replaces it. A false result throws AutoClamperException with the given error.
        /// </summary>
        private void Move(ref TaskCompletionSource<bool> result, Func<Task> send, AutoClamperErrors error, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<bool>();
            lock (_lock)
            {
                result = completion;
            }
            send().Wait(cancellationToken);
            completion.Task.Wait(cancellationToken);
            if (!completion.Task.Result)
            {
                throw new AutoClamperException(error);
            }
        }

        /// <summary>
        /// Takes and clears the pending source in one locked step, so a repeated result event finds
        /// null and is ignored. The completion itself happens outside the lock.
        /// </summary>
        private void Complete(ref TaskCompletionSource<bool> result, bool success)
        {
            TaskCompletionSource<bool> completion;
            lock (_lock)
            {
                completion = result;
                result = null;
            }
            completion?.TrySetResult(success);
        }
    }

    /// <summary>
    /// A motion of the clamper reported failure.
    /// </summary>
    public class AutoClamperException : Exception
    {
        /// <summary>
        /// The message names the error, e.g. "Auto clamper: ClampingFailed".
        /// </summary>
        public AutoClamperException(AutoClamperErrors error)
            : base($"Auto clamper: {error}")
        {
            Error = error;
        }

        public AutoClamperErrors Error { get; }
    }
}
