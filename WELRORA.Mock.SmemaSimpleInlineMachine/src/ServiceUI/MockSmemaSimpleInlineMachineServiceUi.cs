/*
 * Simulates a SMEMA line in memory, with Sigma between an upline and a downline machine. Every
 * setter, on Sigma or on either neighbour, goes through Change. Under one lock, Change updates a
 * Signal, and then HandOver moves any board that both sides of a hand-over allow. Only after the
 * lock is released are the Changed events of all the touched signals raised. The neighbour classes
 * hold this instance and share its lock and Sigma's signals, so all line state lives here.
 */
using System;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.MainLogger.Services;

namespace WELRORA.Mock.SmemaSimpleInlineMachine.ServiceUI
{
    /// <summary>
    /// The line in memory. Hand-overs: upline board available while Sigma is ready puts the board
    /// on Sigma (the upline machine has no board any more, Sigma is no longer ready); Sigma's
    /// (failed) board while the downline machine is ready moves to the downline machine (which
    /// then is no longer ready). Change handlers run on the caller's thread, after the hand-over.
    /// </summary>
    public class MockSmemaSimpleInlineMachineServiceUi : IMockSmemaSimpleInlineMachineServiceUi
    {
        private readonly object _lock = new object();
        /// <summary>
        /// All signals start false, so at start Sigma is not ready and no machine has a board.
        /// </summary>
        private readonly Signal _sigmaIsReady = new Signal();
        private readonly Signal _sigmaHasBoardAvailable = new Signal();
        private readonly Signal _sigmaHasFailedBoardAvailable = new Signal();
        private readonly MockUpline _upline;
        private readonly MockDownline _downline;

        public MockSmemaSimpleInlineMachineServiceUi()
        {
            // The neighbours keep this instance so that their setters run through Set and Change
            // and share the one lock.
            _upline = new MockUpline(this);
            _downline = new MockDownline(this);
        }

        public IMockSmemaUplineMachine UplineMachine => _upline;

        public IMockSmemaDownlineMachine DownlineMachine => _downline;

        public bool SigmaIsReady => _sigmaIsReady.Value;

        public bool SigmaHasBoardAvailable => _sigmaHasBoardAvailable.Value;

        public bool SigmaHasFailedBoardAvailable => _sigmaHasFailedBoardAvailable.Value;

        public MockSmemaInlineMachineSettings Settings { get; private set; }

        public void Initialize(MockSmemaInlineMachineSettings settings, IMainLoggerInterceptor logger)
        {
            // A null settings argument is replaced with a default instance, so Settings is not
            // null after Initialize.
            Settings = settings ?? new MockSmemaInlineMachineSettings();
        }

        public void SetSigmaIsReady(bool isReady) => Set(_sigmaIsReady, isReady);

        public void SetSigmaHasBoardAvailable(bool hasBoardAvailable) => Set(_sigmaHasBoardAvailable, hasBoardAvailable);

        public void SetSigmaHasFailedBoardAvailable(bool hasFailedBoardAvailable) => Set(_sigmaHasFailedBoardAvailable, hasFailedBoardAvailable);

        public void AddOnSigmaIsReadyChangedHandler(EventHandler handler) => _sigmaIsReady.Changed += handler;

        public void RemoveOnSigmaIsReadyChangedHandler(EventHandler handler) => _sigmaIsReady.Changed -= handler;

        public void AddOnSigmaHasBoardAvailableChangedHandler(EventHandler handler) => _sigmaHasBoardAvailable.Changed += handler;

        public void RemoveOnSigmaHasBoardAvailableChangedHandler(EventHandler handler) => _sigmaHasBoardAvailable.Changed -= handler;

        public void AddOnSigmaHasFailedBoardAvailableChangedHandler(EventHandler handler) => _sigmaHasFailedBoardAvailable.Changed += handler;

        public void RemoveOnSigmaHasFailedBoardAvailableChangedHandler(EventHandler handler) => _sigmaHasFailedBoardAvailable.Changed -= handler;

        private void Set(Signal signal, bool value) => Change(changed => signal.Set(value, changed));

        private void Change(Action<System.Collections.Generic.List<Signal>> change)
        {
            // Collects every signal that the change or the hand-over altered, each once, in the
            // order it was first altered. Events are raised outside the lock, so a handler that
            // calls a setter starts a new Change instead of seeing a half-done hand-over. For
            // example, with Sigma ready the upline sets its board to true; HandOver sets it back
            // to false and clears Sigma's ready, so both signals are raised, the upline's even
            // though its value ends where it began.
            var changed = new System.Collections.Generic.List<Signal>();
            lock (_lock)
            {
                change(changed);
                HandOver(changed);
            }
            foreach (var s in changed)
            {
                s.Raise(this);
            }
        }

        /// <summary>
        /// Moves the boards that may move now; called under the lock after every change.
        /// </summary>
        private void HandOver(System.Collections.Generic.List<Signal> changed)
        {
            // An upline board moves only while Sigma is ready; Sigma's board flags are not set
            // here, because Sigma sets them itself.
            if (_sigmaIsReady.Value && _upline.BoardAvailable.Value)
            {
                _upline.BoardAvailable.Set(false, changed);
                _sigmaIsReady.Set(false, changed);
            }
            // Runs in the same pass, after the upline check. A failed board takes precedence: with
            // both Sigma flags set, the downline gets HasFailedBoard and both flags are cleared.
            if (_downline.Ready.Value && (_sigmaHasBoardAvailable.Value || _sigmaHasFailedBoardAvailable.Value))
            {
                // Read before the flags are cleared below, because it decides which downline flag
                // is set.
                var failed = _sigmaHasFailedBoardAvailable.Value;
                _sigmaHasBoardAvailable.Set(false, changed);
                _sigmaHasFailedBoardAvailable.Set(false, changed);
                _downline.Ready.Set(false, changed);
                (failed ? _downline.HasFailedBoard : _downline.HasBoard).Set(true, changed);
            }
        }

        private class Signal
        {
            public bool Value { get; private set; }

            public event EventHandler Changed;

            public void Set(bool value, System.Collections.Generic.List<Signal> changed)
            {
                // Setting the current value changes nothing and is not listed, so no event is
                // raised for it.
                if (Value == value)
                {
                    return;
                }
                Value = value;
                // A signal altered twice in one change, such as the upline board being set and
                // then taken, is listed only once.
                if (!changed.Contains(this))
                {
                    changed.Add(this);
                }
            }

            /// <summary>
            /// Runs on the thread that made the change. Handlers get no value and read Value, which
            /// holds the state after the whole hand-over.
            /// </summary>
            public void Raise(object sender) => Changed?.Invoke(sender, EventArgs.Empty);
        }

        private class MockUpline : IMockSmemaUplineMachine
        {
            private readonly MockSmemaSimpleInlineMachineServiceUi _line;

            public MockUpline(MockSmemaSimpleInlineMachineServiceUi line)
            {
                _line = line;
            }

            public Signal BoardAvailable { get; } = new Signal();

            public bool IsBoardAvailable() => BoardAvailable.Value;

            public bool IsSigmaReady() => _line.SigmaIsReady;

            public void SetBoardAvailable(bool isBoardAvailable) => _line.Set(BoardAvailable, isBoardAvailable);

            public void AddOnBoardAvailableChangedHandler(EventHandler handler) => BoardAvailable.Changed += handler;

            public void RemoveOnBoardAvailableChangedHandler(EventHandler handler) => BoardAvailable.Changed -= handler;

            /// <summary>
            /// These attach to Sigma's own ready signal, the same event that
            /// AddOnSigmaIsReadyChangedHandler uses.
            /// </summary>
            public void AddOnSigmaReadyChangedHandler(EventHandler handler) => _line._sigmaIsReady.Changed += handler;

            public void RemoveOnSigmaReadyChangedHandler(EventHandler handler) => _line._sigmaIsReady.Changed -= handler;
        }

        private class MockDownline : IMockSmemaDownlineMachine
        {
            private readonly MockSmemaSimpleInlineMachineServiceUi _line;

            public MockDownline(MockSmemaSimpleInlineMachineServiceUi line)
            {
                _line = line;
            }

            public Signal Ready { get; } = new Signal();

            public Signal HasBoard { get; } = new Signal();

            public Signal HasFailedBoard { get; } = new Signal();

            public bool IsReady() => Ready.Value;

            public bool HasBoardAvailable() => HasBoard.Value;

            public bool HasFailedBoardAvailable() => HasFailedBoard.Value;

            /// <summary>
            /// Getting ready means the downline machine has passed its previous board on.
            /// </summary>
            public void SetIsReady(bool isReady)
            {
                // Clearing the board flags and setting Ready in one Change lets HandOver pass
                // Sigma's waiting board at once. For example, Sigma holds a failed board and the
                // downline still has its last failed one. SetIsReady(true) clears HasFailedBoard
                // and sets Ready, then HandOver clears Ready and sets HasFailedBoard again, so
                // each is raised once. SetIsReady(false) keeps the boards.
                _line.Change(changed =>
                {
                    if (isReady)
                    {
                        HasBoard.Set(false, changed);
                        HasFailedBoard.Set(false, changed);
                    }
                    Ready.Set(isReady, changed);
                });
            }

            public void AddOnMachineIsReadyChangedHandler(EventHandler handler) => Ready.Changed += handler;

            public void RemoveOnMachineIsReadyChangedHandler(EventHandler handler) => Ready.Changed -= handler;

            public void AddOnHasBoardAvailableChangedHandler(EventHandler handler) => HasBoard.Changed += handler;

            public void RemoveOnHasBoardAvailableChangedHandler(EventHandler handler) => HasBoard.Changed -= handler;

            public void AddOnHasFailedBoardAvailableChangedHandler(EventHandler handler) => HasFailedBoard.Changed += handler;

            public void RemoveOnHasFailedBoardAvailableChangedHandler(EventHandler handler) => HasFailedBoard.Changed -= handler;
        }
    }
}
