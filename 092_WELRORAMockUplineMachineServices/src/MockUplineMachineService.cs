namespace WELRORA.Mock.UplineMachine.Services
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using global::WELRORA.ApplicationService.Models;
    using global::WELRORA.Mock.UplineMachine.Models;
    using global::WELRORA.NuGet.MainLogger.Services;

    /// <summary>
    /// Provides the mock upline machine service implementation.
    /// </summary>
    /// <seealso cref="IMockUplineMachineService" />
    /// <seealso cref="System.IDisposable" />
    internal class MockUplineMachineService : IMockUplineMachineService, IDisposable
    {
        /// <summary>
        /// The cancellation token source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The upline machine model.
        /// </summary>
        private UplineMachineModel _model;

        /// <summary>
        /// The settings.
        /// </summary>
        private MockUplineMachineSettings _settings;

        /// <summary>
        /// The logger.
        /// </summary>
        private IMainLoggerInterceptor _logger;

        /// <summary>
        /// To detect redundant calls to dispose.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Occurs when an on sigma ready has been changed event was raised.
        /// </summary>
        private event EventHandler OnSigmaReadyChangedEventHandler;

        /// <summary>
        /// Occurs when an on board available has been changed event was raised.
        /// </summary>
        private event EventHandler OnBoardAvailableChangedEventHandler;

        /// <summary>
        /// Initializes the mock upline machine with specific upline machine mode.
        /// </summary>
        /// <param name="settings">The mock upline machine settings.</param>
        /// <param name="model">The upline machine model.</param>
        /// <param name="logger">The logger.</param>
        public void Initialize(MockUplineMachineSettings settings, UplineMachineModel model, IMainLoggerInterceptor logger)
        {
            this._settings = settings;
            this._model = model;
            this._logger = logger;

            // Starting with a board waiting makes the first ready signal take the T3 path.
            // Initialize must run before any other member, because they all dereference _model.
            this._model.UplineMachineHasBoardAvailable = true;
            this.OnBoardAvailableChanged();
        }

        /// <summary>
        /// Called when the sigma ready has been changed.
        /// </summary>
        /// <param name="ready">if set to <c>true</c> the sigma is ready; otherwise, <c>false</c>.</param>
        public async Task OnSigmaReady(bool ready)
        {
            // The state is stored before handlers run, so IsSigmaReady already returns the new
            // value inside them. The event fires even when the value is unchanged.
            this._model.SigmaReady = ready;
            this.OnSigmaReadyChanged();

            // A false signal only records the state and notifies listeners. No board is moved.
            if (this._model.SigmaReady)
            {
                // Task.Run keeps the blocking waits off the caller's thread. The returned task
                // completes only after the board is loaded, so with T6 = 5 and T7 = 2 and no board
                // waiting, awaiting this takes about 7 seconds.
                await Task.Run(this.SimulatePuttingABoardOnTheSigma).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Adds an event handler for the on sigma ready changed event.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddOnSigmaReadyChangedHandler(EventHandler handler)
            => this.OnSigmaReadyChangedEventHandler += handler;

        /// <summary>
        /// Removes an event handler for the on sigma ready changed event.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveOnSigmaReadyChangedHandler(EventHandler handler)
            => this.OnSigmaReadyChangedEventHandler -= handler;

        /// <summary>
        /// Adds an event handler for the on board available changed event.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void AddOnBoardAvailableChangedHandler(EventHandler handler)
            => this.OnBoardAvailableChangedEventHandler += handler;

        /// <summary>
        /// Removes an event handler for the on board available changed event.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void RemoveOnBoardAvailableChangedHandler(EventHandler handler)
            => this.OnBoardAvailableChangedEventHandler -= handler;

        /// <summary>
        /// Sets the board available flag.
        /// </summary>
        /// <param name="isBoardAvailable">Set to <c>true</c> if the board is available.</param>
        public void SetBoardAvailable(bool isBoardAvailable)
        {
            this._model.UplineMachineHasBoardAvailable = isBoardAvailable;
            // Listeners are notified even if the flag did not change.
            this.OnBoardAvailableChanged();
        }

        /// <summary>
        /// Determines whether board is available.
        /// </summary>
        /// <returns><c>true</c> if board is available; otherwise, <c>false</c>.</returns>
        public bool IsBoardAvailable()
            => this._model.UplineMachineHasBoardAvailable;

        /// <summary>
        /// Determines whether sigma is ready.
        /// </summary>
        /// <returns><c>true</c> if sigma is ready; otherwise, <c>false</c>.</returns>
        public bool IsSigmaReady()
            => this._model.SigmaReady;

        /// <summary>
        /// Simulates the upline machine put a board on the sigma.
        /// </summary>
        private void SimulatePuttingABoardOnTheSigma()
        {
            // Each simulation creates its own source and stores it in the field, so Dispose can
            // reach the one that is currently waiting.
            var cancellationTokenSource = new CancellationTokenSource();
            this._cancellationTokenSource = cancellationTokenSource;

            try
            {
                var ct = cancellationTokenSource.Token;

                this._logger.Logger.Information($"{nameof(this._model.UplineMachineHasBoardAvailable)} = {this._model.UplineMachineHasBoardAvailable}");

                // The path is chosen once, on entry. A SetBoardAvailable call during a wait does
                // not switch branches.
                if (this._model.UplineMachineHasBoardAvailable)
                {
                    this._logger.Logger.Information($"Simulate that it takes uplineMachine.T3 ({this._settings.T3:F0} [s]) to put the board onto the Sigma");
                    // This blocks a thread-pool thread for T3 seconds and returns early only if
                    // the source is cancelled. The result is ignored, so the board is marked taken
                    // either way.
                    ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(this._settings.T3));
                    this._model.UplineMachineHasBoardAvailable = false;
                    // This event is raised on the thread-pool thread, not on the caller's thread.
                    // Handlers that touch thread-bound objects must marshal themselves.
                    this.OnBoardAvailableChanged();
                }
                else
                {
                    // T6 is read from the model while T3 and T7 come from settings, so T6 follows
                    // whatever value the model holds at this moment.
                    this._logger.Logger.Information($"Simulate that it takes uplineMachine.T6 ({this._model.T6:F0} [s]) get a board available");
                    ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(this._model.T6));
                    this._model.UplineMachineHasBoardAvailable = true;
                    this.OnBoardAvailableChanged();

                    this._logger.Logger.Information($"Simulate that it takes uplineMachine.T7 ({this._settings.T7:F0} [s]) to put the board onto the Sigma");
                    ct.WaitHandle.WaitOne(TimeSpan.FromSeconds(this._settings.T7));
                    this._model.UplineMachineHasBoardAvailable = false;
                    this.OnBoardAvailableChanged();
                }
            }
            finally
            {
                // Clearing the field means a later Dispose finds null and does not touch this
                // source again. A field that already holds a newer run's source is kept.
                Interlocked.CompareExchange(ref this._cancellationTokenSource, null, cancellationTokenSource);
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Called when the sigma is ready changed.
        /// </summary>
        private void OnSigmaReadyChanged()
            => this.OnSigmaReadyChangedEventHandler?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Called when the board availability changed.
        /// </summary>
        private void OnBoardAvailableChanged()
            => this.OnBoardAvailableChangedEventHandler?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                try
                {
                    // The running simulation disposes its own source in its finally block.
                    this._cancellationTokenSource?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }

                // The flag is set only on the disposing path, so a call with false leaves the
                // instance disposable later.
                this._disposed = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method.
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
