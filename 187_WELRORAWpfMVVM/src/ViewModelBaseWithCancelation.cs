using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace WELRORA.Wpf.MVVM
{
    /// <summary>
    /// View model base for work that the user can cancel: WrapAroundCancelation(Async) runs the work
    /// with a fresh cancelation token (GetCancelationToken), Cancel cancels it, and the work ends
    /// quietly when it stops with OperationCanceledException (ThrowIfCancelellationRequested).
    /// </summary>
    public abstract class ViewModelBaseWithCancelation : ViewModelBase
    {
        private readonly object _cancelationLock = new object();
        private CancellationTokenSource _cancelationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Cancels the work that runs now.
        /// </summary>
        protected virtual void Cancel()
        {
            lock (_cancelationLock)
            {
                _cancelationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Token of the work that runs now; cancelled by Cancel.
        /// </summary>
        protected CancellationToken GetCancelationToken()
        {
            lock (_cancelationLock)
            {
                return _cancelationTokenSource.Token;
            }
        }

        /// <summary>
        /// Throws OperationCanceledException when Cancel was called for the work that runs now.
        /// </summary>
        protected void ThrowIfCancelellationRequested()
        {
            GetCancelationToken().ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Runs the action with a fresh cancelation token; a cancelation ends it without error.
        /// </summary>
        protected void WrapAroundCancelation(Action action)
        {
            ResetCancelation();
            try
            {
                action();
            }
            catch (OperationCanceledException)
            {
                Trace.WriteLine(GetType().Name + ": cancelled");
            }
        }

        /// <summary>
        /// Runs the asynchronous action with a fresh cancelation token; a cancelation ends it without error.
        /// </summary>
        protected async Task WrapAroundCancelationAsync(Func<Task> action)
        {
            ResetCancelation();
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Trace.WriteLine(GetType().Name + ": cancelled");
            }
        }

        private void ResetCancelation()
        {
            lock (_cancelationLock)
            {
                if (_cancelationTokenSource.IsCancellationRequested)
                {
                    _cancelationTokenSource = new CancellationTokenSource();
                }
            }
        }
    }
}
