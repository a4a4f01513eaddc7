/*
 * Simulates a downline machine's readiness in response to board-availability signals from the
 * Sigma. State lives in a shared DownlineMachineModel, and changes are announced through three
 * private events. Initialize must run first, because the state and query methods use the model and
 * logger without null checks. OnSigmaHasBoardAvailable blocks the calling thread for the model's
 * T2, T8 and T9 delays. During those waits it publishes its token source in a field, so Dispose
 * can cancel the wait early. Subscribers attach through the Add and Remove handler methods rather
 * than the events themselves.
 */
using System;
using System.Threading;
using WELRORA.Mock.DownlineMachine.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.DownlineMachine.Services
{
    internal class MockDownlineMachineService : IMockDownlineMachineService, IDisposable
    {
        /// <summary>
        /// Holds the token source of the most recent OnSigmaHasBoardAvailable call, or null once
        /// that call finishes; Dispose reads it to cut a wait short.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private DownlineMachineModel _model;
        private IMainLoggerInterceptor _logger;
        private bool _disposed;

        public void Initialize(DownlineMachineModel model, IMainLoggerInterceptor logger)
        {
            _model = model;
            _logger = logger;
        }

        /// <summary>
        /// The board event fires before any wait. A board arriving while the machine is not ready
        /// gives a T2 wait, then readiness. A board leaving while the machine is ready gives
        /// not-ready after T8 and ready again after T9, so the ready event fires twice. Example: T8
        /// = 3 and T9 = 5 block about 8 seconds, with events at roughly 3 s and 8 s.
        /// </summary>
        public void OnSigmaHasBoardAvailable(bool boardAvailable)
        {
            _model.SigmaHasBoardAvailable = boardAvailable;
            OnHasBoardAvailableChanged();

            var cancellationTokenSource = new CancellationTokenSource();
            // Each call overwrites the field, so Dispose cancels only the latest call's waits.
            _cancellationTokenSource = cancellationTokenSource;

            try
            {
                var cancellationToken = cancellationTokenSource.Token;

                if (_model.SigmaHasBoardAvailable)
                {
                    _logger.Logger.Information($"{nameof(_model.DownlineMachineIsReady)} = {_model.DownlineMachineIsReady}");

                    // Already ready, so there is nothing to simulate and no ready event fires; the
                    // finally block still clears the field.
                    if (_model.DownlineMachineIsReady)
                        return;

                    _logger.Logger.Information(
                        $"Simulate that it takes downlineMachine.T2 ({_model.T2:F0} [s]) to get ready to accept a board from the Sigma");

                    // WaitOne returns on timeout or cancellation and its result is ignored, so
                    // cancelling only shortens the delay; the state change after it still happens.
                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_model.T2));

                    _model.DownlineMachineIsReady = true;
                    OnMachineIsReadyChanged();

                    return;
                }

                _logger.Logger.Information($"{nameof(_model.DownlineMachineIsReady)} = {_model.DownlineMachineIsReady}");

                // A board leaving while the machine is not ready changes nothing beyond the flag
                // and event set at the top.
                if (_model.DownlineMachineIsReady)
                {
                    _logger.Logger.Information(
                        $"Sigma no longer has a board so the downline machine can start processing. Simulate that it takes downlineMachine.T8 ({_model.T8:F0} [s]) to start processing");

                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_model.T8));

                    _model.DownlineMachineIsReady = false;

                    OnMachineIsReadyChanged();

                    _logger.Logger.Information(
                        $"Simulate that it takes downlineMachine.T9 ({_model.T9:F0} [s]) to finish processing and become ready again");

                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(_model.T9));

                    _model.DownlineMachineIsReady = true;
                    OnMachineIsReadyChanged();
                }
            }
            finally
            {
                // A field that already holds a newer call's source is kept.
                Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Raised on whichever thread runs SetIsReady or the simulated transitions, synchronously,
        /// so slow handlers delay the simulation.
        /// </summary>
        private event EventHandler OnMachineIsReadyChangedEventHandler;

        private void OnMachineIsReadyChanged()
        {
            OnMachineIsReadyChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private event EventHandler OnHasBoardAvailableChangedEventHandler;

        private void OnHasBoardAvailableChanged()
        {
            OnHasBoardAvailableChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private event EventHandler OnHasFailedBoardAvailableChangedEventHandler;

        private void OnHasFailedBoardAvailableChanged()
        {
            OnHasFailedBoardAvailableChangedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only stores the flag and raises its event; no delay or readiness change follows.
        /// </summary>
        public void OnSigmaHasFailedBoardAvailable(bool value)
        {
            _model.SigmaHasFailedBoardAvailable = value;
            OnHasFailedBoardAvailableChanged();
        }

        public void AddOnMachineIsReadyChangedHandler(EventHandler handler)
        {
            OnMachineIsReadyChangedEventHandler += handler;
        }

        public void RemoveOnMachineIsReadyChangedHandler(EventHandler handler)
        {
            OnMachineIsReadyChangedEventHandler -= handler;
        }

        public void AddOnHasBoardAvailableChangedHandler(EventHandler handler)
        {
            OnHasBoardAvailableChangedEventHandler += handler;
        }

        public void RemoveOnHasBoardAvailableChangedHandler(EventHandler handler)
        {
            OnHasBoardAvailableChangedEventHandler -= handler;
        }

        public void AddOnHasFailedBoardAvailableChangedHandler(EventHandler handler)
        {
            OnHasFailedBoardAvailableChangedEventHandler += handler;
        }

        public void RemoveOnHasFailedBoardAvailableChangedHandler(EventHandler handler)
        {
            OnHasFailedBoardAvailableChangedEventHandler -= handler;
        }

        public bool IsReady() => _model.DownlineMachineIsReady;

        public bool HasBoardAvailable() => _model.SigmaHasBoardAvailable;

        public bool HasFailedBoardAvailable() => _model.SigmaHasFailedBoardAvailable;

        /// <summary>
        /// Raises the ready event even when the value is unchanged.
        /// </summary>
        public void SetIsReady(bool isReady)
        {
            _model.DownlineMachineIsReady = isReady;
            OnMachineIsReadyChanged();
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Copies the field to a local so a concurrent finally that nulls it cannot cause a
                // null dereference between the check and Cancel; the catch covers a source
                // disposed after the copy.
                var cancellationTokenSource = _cancellationTokenSource;
                try
                {
                    // The waiting call disposes its own token source in its finally block.
                    cancellationTokenSource?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
