/*
 * Tests the auto clamper service against a stub protocol, and tests the PLC error list view model.
 * The stub records each motion command and then raises the matching result callback with its
 * Result flag on a worker thread, so the service learns the outcome only through the registered
 * event. The error list test reports the same error twice and then deactivates it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.AutoClamper.Models;
using WELRORA.AutoClamper.ServiceUI;
using WELRORA.AutoClamperProtocol.ServiceUI;
using WELRORA.NuGet.Communication;
using WELRORA.NuGet.MainExceptionHandler.ExceptionHandler;
using WELRORA.NuGet.MainLogger.Services;
using Xunit;

namespace WELRORA.CondorSigma.Tests
{
    /// <summary>
    /// The auto clamper service over its protocol: a motion waits for the device's result event.
    /// The protocol here answers every motion command with the result it is given.
    /// </summary>
    public class AutoClamperServiceTests
    {
        [Fact]
        public void ClampWaitsForTheResultAndAFailedUnclampThrows()
        {
            var protocol = new AnsweringProtocol();
            IAutoClamperServiceUi clamper = new AutoClamperServiceUi();
            clamper.Initialize(protocol);
            // A negative unclamp target. The last assertion shows what reaches the protocol.
            clamper.SetUnclampTargetPosition(-5);

            clamper.Clamp(CancellationToken.None);
            Assert.Equal("Clamp", protocol.LastCommand);

            protocol.Result = false;
            // The failed unclamp event surfaces as an AutoClamperException carrying
            // UnclampingFailed.
            var error = Assert.Throws<AutoClamperException>(() => clamper.Unclamp(CancellationToken.None));
            Assert.Equal(AutoClamperErrors.UnclampingFailed, error.Error);
            // The -5 target set above reaches the protocol as 0.
            Assert.Equal(0u, protocol.UnclampTarget);
        }

        [Fact]
        public void ErrorListKeepsAnErrorUntilItIsReportedDeactivated()
        {
            var list = new ViewModelErrorList(null);
            list.UpdateErrorList(PlcErrorTypes.Error, 2, PlcErrorReportType.Activated, "a");
            // A second activation with type Error and number 2 replaces the first instead of
            // adding an entry, so only message b is left.
            list.UpdateErrorList(PlcErrorTypes.Error, 2, PlcErrorReportType.Activated, "b");
            Assert.Equal("b", Assert.Single(list.Errors).Message);

            list.UpdateErrorList(PlcErrorTypes.Error, 2, PlcErrorReportType.Deactivated, "b");
            Assert.Empty(list.Errors);
        }

        /// <summary>
        /// Stands in for the device protocol. Motion sends return at once, and the result comes
        /// later through the callback.
        /// </summary>
        private class AnsweringProtocol : IAutoClamperProtocolServiceUi
        {
            /// <summary>
            /// Filled by the Register methods. Answer raises the one that matches the command.
            /// </summary>
            private Action<bool> _homing, _clamping, _unclamping;

            /// <summary>
            /// Read inside the worker task when the result is raised, not when the command is sent.
            /// </summary>
            public bool Result { get; set; } = true;
            public string LastCommand { get; private set; }
            public uint UnclampTarget { get; private set; }

            public void RegisterCallbackHomingResultEvent(Action<bool> callback) => _homing = callback;
            public void RegisterCallbackClampingResultEvent(Action<bool> callback) => _clamping = callback;
            public void RegisterCallbackUnclampingResultEvent(Action<bool> callback) => _unclamping = callback;

            public Task SendHomeCommandAsync() => Answer("Home", _homing);
            public Task SendClampCommandAsync() => Answer("Clamp", _clamping);

            public Task SendUnclampCommandAsync(uint targetPosition)
            {
                // Records the target so the test can check what the service passed.
                UnclampTarget = targetPosition;
                return Answer("Unclamp", _unclamping);
            }

            private Task Answer(string command, Action<bool> result)
            {
                LastCommand = command;
                // The result is raised on another thread after the send returns, so the service
                // must wait for the event rather than for the returned task.
                Task.Run(() => result(Result));
                // An already completed task, so the send itself never waits or fails.
                return Task.FromResult(0);
            }

            /// <summary>
            /// The remaining interface members do nothing, or return null or a completed task.
            /// </summary>
            public void Initialize(ICommunicationServiceAsync communicator, IMainLoggerInterceptor logger, IMainExceptionHandlerInterceptor exceptionHandler) { }
            public void RegisterOnInitialDataExchange(Func<Task> onInitialDataExchangeAsync) { }
            public void RegisterCallbackLogEvent(Action<byte, string> callback) { }
            public void RegisterCallbackReportErrorEvent(Action<short, byte, string> callback) { }
            public void RegisterCallbackPowerStateChangedEvent(Action<bool> callback) { }
            public void RegisterCallbackErrorInfoEvent(Action<int> callback) { }
            public Task SendPowerOnCommandAsync() => Task.FromResult(0);
            public Task SendPowerOffCommandAsync() => Task.FromResult(0);
            public Task SendGetErrorInfoCommandAsync() => Task.FromResult(0);
            public Task SendClearErrorsCommandAsync() => Task.FromResult(0);
            public Task SendAbortMotionCommandAsync() => Task.FromResult(0);
            public void CancelMessageProcessing() { }
            public string GetDeviceCompany() => null;
            public string GetDeviceModel() => null;
            public string GetDeviceSerialNumber() => null;
            public string GetDeviceSoftwareVersion() => null;
        }
    }
}
