/*
 * Runs the passive side of the E84 handoff as a polling state machine on its own long-running
 * task. Initialize starts the loop. Every 250 ms the loop moves to the state picked in the
 * previous pass, runs that state's entry actions once, and picks the next state from the active
 * inputs and the load and unload flags. Outside code writes the active inputs and the Start, Stop,
 * Load and Unload flags, which the loop reads on its next pass. After each pass,
 * SendChangedPassiveCmds raises PassiveCmds with the outputs that changed, and Dispose ends the
 * loop and waits for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.Loadport_OHT_AGV.Models;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    /// <summary>
    /// PortA = Active  = Loadport
    /// PortP = Passive = Robot
    /// </summary> 
    public class E84HandoffPassive : IE84HandoffPassive, IDisposable
    {
        #region /// Enums and structs ///
        /// <summary>
        /// _nextState becomes _state only at the start of the following pass. Every step therefore
        /// costs at least one 250 ms pass: from Init to the VS_0 entry of WaitActiveValid takes
        /// three passes.
        /// </summary>
        private enum StateType
        {
            Stopped,
            Init,
            StartConditions, 
            WaitActiveValid,   
            WaitForMachineState,
            ReadyUnload,      
            ReadyLoad,          
            Transfer,          
            WaitForReadyReset,  
            TransferBusy,       
            TransferCompleted,  
            CycleEnd,           
        } 
        
        /// <summary>
        /// Inputs from the active side, written by PartActive through the public setters below and
        /// read only by the loop.
        /// </summary>
        private struct Active
        {
            public bool Valid;  public bool CS_0;  public bool CS_1; 
            public bool TR_REQ; public bool BUSY;public bool COMPT; 
            public bool CONT;   public bool AM_AVBL;
        }
        /// <summary>
        /// A struct, so copying it into a local or into _passiveShadow takes all eight flags at
        /// once; the snapshot in SendChangedPassiveCmds relies on this.
        /// </summary>
        private struct Passive
        {
            public bool L_REQ; public bool U_REQ; public bool READY; 
            public bool HO_AVBL; public bool ES; public bool VA; 
            public bool VS_0; public bool VS_1; 
        }
        #endregion /// Enums and structs ///

        #region /// Events ///
        /// <summary>
        /// Raised on the state machine task, not on the thread that called Start or Load, with
        /// signal names mapped to values.
        /// </summary>
        public event IE84HandoffPassive.d_PassiveCmds PassiveCmds;
        protected virtual void OnPassiveCmds(object sender, IDictionary<string, bool> cmds)
        {
            PassiveCmds?.Invoke(sender, cmds);
        }
        #endregion /// Events ///

        #region /// Member functions ///
        public E84HandoffPassive()
        {
        }

        #region /// IDisposable Support ///
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting _exitThread lets the loop finish its current pass, so Wait can block for up to
        /// one sleep plus one pass. If Initialize was never called the task is null and only the
        /// flags change.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _exitThread = true;

                _taskStateMachine?.Wait();               

                if (disposing)
                {
                    _taskStateMachine?.Dispose();
                }
                _disposed = true;
            }
        }
        #endregion /// IDisposable Support ///

        public void Initialize()
        {
            // LongRunning asks for a dedicated thread, since the loop spends most of its time in
            // Thread.Sleep. An exception escaping StateMachine goes to the global handler, and the
            // loop then stays ended.
            _taskStateMachine = Task.Factory.StartNew(() =>
            {
                try
                {
                    StateMachine();
                }
                catch (Exception ex)
                {
                    GloballyAvailableLogAndExceptionHandler.Handle(ex);
                }
            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Compares the outputs with the shadow from the previous call and keeps only the differing
        /// ones, keyed by property name. For example, if a pass only raised READY, the event
        /// carries READY = true. When _getAllE84Status is set, all eight are sent regardless; when
        /// nothing differs, no event is raised.
        /// </summary>
        private void SendChangedPassiveCmds()
        {
            Dictionary<string, bool> onChangedCmds = new Dictionary<string, bool>();
            // One snapshot is compared, sent and kept as the shadow, so a signal that another thread
            // changes meanwhile is sent on the next pass instead of being taken as sent.
            var now = _passive;

            if (now.L_REQ != _passiveShadow.L_REQ || _getAllE84Status) { onChangedCmds.Add(nameof(L_REQ  ), now.L_REQ  ); }
            if (now.U_REQ != _passiveShadow.U_REQ || _getAllE84Status) { onChangedCmds.Add(nameof(U_REQ  ), now.U_REQ  ); }
            if (now.READY != _passiveShadow.READY || _getAllE84Status) { onChangedCmds.Add(nameof(READY  ), now.READY  ); }
            if (now.HO_AVBL != _passiveShadow.HO_AVBL || _getAllE84Status) { onChangedCmds.Add(nameof(HO_AVBL), now.HO_AVBL); }
            if (now.ES != _passiveShadow.ES || _getAllE84Status) { onChangedCmds.Add(nameof(ES   ), now.ES   ); }
            if (now.VA != _passiveShadow.VA || _getAllE84Status) { onChangedCmds.Add(nameof(VA   ), now.VA   ); }
            if (now.VS_0 != _passiveShadow.VS_0 || _getAllE84Status) { onChangedCmds.Add(nameof(VS_0 ), now.VS_0 ); }
            if (now.VS_1 != _passiveShadow.VS_1 || _getAllE84Status) { onChangedCmds.Add(nameof(VS_1 ), now.VS_1 ); }

            if (onChangedCmds.Count > 0)
            {
                OnPassiveCmds(this, onChangedCmds);
            }

            // The shadow is updated even when no event was raised, so each change is reported
            // once.
            _passiveShadow      = now;

            // The full-report request is one-shot and is cleared after a single report.
            _getAllE84Status    = false;
        }
        #endregion /// Member functions ///

        #region /// Interface implementation ///
        /// <summary>
        /// Takes effect at the next pass while ES is true: the loop then enters Init and runs its
        /// entry actions.
        /// </summary>
        public void Reset()
        {
            _nextState = StateType.Init;
        }

        /// <summary>
        /// Pc sends Start command then this fundtion is invoked.
        /// </summary>
        public void Start()
        {
            // ES is itself one of the outputs, so besides enabling the loop, its change is
            // reported through PassiveCmds after the next pass.
            ES = true;
        }

        /// <summary>
        /// Pc sends Stop command then this fundtion is invoked.
        /// </summary>
        public void Stop()
        {
            // On its next pass the loop takes the off branch, clears every other output and
            // returns to Stopped.
            ES = false;
        }

        public void GetE84Status()
        {
            // Takes effect at the end of the next pass, when SendChangedPassiveCmds reports all
            // eight outputs.
            _getAllE84Status = true;
        }

        public bool IsActive()
        {
            // True only while enabled and after Init has set HO_AVBL. It turns false at once on
            // Stop because ES is read directly, even though HO_AVBL clears only on the next pass.
            return ES & HO_AVBL;
        }

        public void Load(bool ready)
        {
            // Read in three places: in WaitForMachineState to choose ReadyLoad, in ReadyLoad to
            // abort when it goes false, and in WaitForReadyReset, where both flags must be false
            // to move on to TransferBusy.
            _readyToLoad = ready;
        }

        public void LoadMagazineRequest(bool l_req)
        {
            // Writes L_REQ outside the loop. Init, ReadyLoad, TransferBusy and the off branch also
            // write it, so the value lasts until one of those runs, and it is reported with the
            // next pass's changes.
            L_REQ = l_req;
        }

        public void Unload(bool ready)
        {
            // Same role as Load on the unload path. It selects ReadyUnload only while the load
            // flag is false, because load is checked first.
            _readyToUnload = ready;
        }

        public void UnloadMagazineRequest(bool u_req)
        {
            // Like LoadMagazineRequest but for U_REQ, which ReadyUnload, Init, TransferBusy and
            // the off branch also overwrite.
            U_REQ = u_req;
        }

        public bool IsDone()
        {
            // Set on entry to TransferCompleted and cleared only when WaitForMachineState picks
            // the next load or unload. It stays true through CycleEnd, StartConditions, a return
            // to Init and a Stop.
            return _done;
        }

        public string StateText()
        {
            return StateToStr();
        }
        #endregion /// Interface implementation ///

        #region /// Member properties ///
        /// <summary>
        /// Active inputs have a public setter and a private getter: outside code only writes them,
        /// and the loop reads them on its next pass.
        /// </summary>
        public bool VALID {
            private get
            {
                return _active.Valid; 
            }
            set
            {
                _active.Valid = value;
            }
        }
        public bool CS_0 {
            private get
            {
                return _active.CS_0; 
            }
            set
            {
                _active.CS_0 = value;
            }
        }
        public bool CS_1 {
            private get
            {
                return _active.CS_1; 
            }
            set
            {
                _active.CS_1 = value;
            }
        }
        public bool TR_REQ {
            private get
            {
                return _active.TR_REQ; 
            }
            set
            {
                _active.TR_REQ = value;
            }
        }
        public bool BUSY {
            private get
            {
                return _active.BUSY; 
            }
            set
            {
                _active.BUSY = value;
            }
        }
        public bool COMPT {
            private get
            {
                return _active.COMPT; 
            }
            set
            {
                _active.COMPT = value;
            }
        }
        public bool CONT {
            private get
            {
                return _active.CONT; 
            }
            set
            {
                _active.CONT = value;
            }
        }
        public bool AM_AVBL {
            private get
            {
                return _active.AM_AVBL; 
            }
            set
            {
                _active.AM_AVBL = value;
            }
        }
        /// <summary>
        /// Passive outputs are the reverse: readable by anyone, set only inside this class.
        /// </summary>
        public bool L_REQ {
            get
            {
                return _passive.L_REQ; 
            }
            private set
            {
                _passive.L_REQ = value;
            }
        }
        public bool U_REQ {
            get
            {
                return _passive.U_REQ; 
            }
            private set
            {
                _passive.U_REQ = value;
            }
        }
        public bool READY {
            get
            {
                return _passive.READY; 
            }
            private set
            {
                _passive.READY = value;
            }
        }
        public bool HO_AVBL {
            get
            {
                return _passive.HO_AVBL; 
            }
            private set
            {
                _passive.HO_AVBL = value;
            }
        }
        public bool ES {
            get
            {
                return _passive.ES; 
            }
            private set
            {
                _passive.ES = value;
            }
        }
        public bool VA {
            get
            {
                return _passive.VA; 
            }
            private set
            {
                _passive.VA = value;
            }
        }
        public bool VS_0 {
            get
            {
                return _passive.VS_0; 
            }
            private set
            {
                _passive.VS_0 = value;
            }
        }
        public bool VS_1 {
            get
            {
                return _passive.VS_1; 
            }
            private set
            {
                _passive.VS_1 = value;
            }
        }
        #endregion /// Member properties ///
        #region /// Member fields ///
        // Area we don't have to deal with.
        private bool            _disposed           = false;
        private Task            _taskStateMachine;

        // Access to E84 active (loadport side) signals
        private Active          _active;
        // Convert to shared memory if P_OHT requests data.
        private Passive         _passive;
        /// <summary>
        /// Outputs as last reported. It starts all false, so signals that are still false at the
        /// first report are not sent unless a full report is requested.
        /// </summary>
        private Passive         _passiveShadow;

        #region /// Unique internal module states ///
        private bool            _readyToLoad        = false;    // flag to proceed with load
        private bool            _readyToUnload      = false;    // flag to proceed with unload
        private bool            _done               = false;    // flag set after the Loading or Unloading is done
        private bool            _exitThread         = false;    // flag to exit when disposed
        /// <summary>
        /// Starts at Stopped while _nextState starts at Init, so the first enabled pass counts as a
        /// state change and runs the Init entry actions.
        /// </summary>
        private StateType       _state              = StateType.Stopped;   // current state
        private StateType       _nextState          = StateType.Init;   // next state 
        /// <summary>
        /// Set by GetE84Status and on Init entry, and cleared after the report it forces.
        /// </summary>
        private bool            _getAllE84Status    = false;
        #endregion /// Unique internal states ///
        #endregion /// Member fields ///

        #region /// State Machine ///
        private void StateMachine()
        {
            // Sets both the response time to input changes and the step added to timeOutCounter.
            uint intervalLoopMilliseconds   = 250;
            uint timeOutCounter             = 0;

            while (!_exitThread)
            {
                // ES gates the whole machine: while it is off, no state runs and all outputs are
                // held low.
                if (ES)
                {
                    // Keep timeout counter during same state changes.
                    bool stateChanged = _nextState != _state;
                    // _nextState was picked in the previous pass or set by Reset. When it differs,
                    // this is the first pass in the new state and the entry actions guarded by
                    // stateChanged run.
                    if (stateChanged)
                    {
                        timeOutCounter = 0;
                    }

                    _state = _nextState;

                    switch (_state)
                    {             
                        // Entry sets the idle outputs and requests a full report. Since ES is true
                        // in this branch and HO_AVBL has just been set, the check below normally
                        // moves on in the same pass.
                        case StateType.Init:
                            if (stateChanged)
                            {
                                L_REQ = U_REQ = READY = false;
                                HO_AVBL = true;
                                VA = false;
                                VS_0 = VS_1 = false;

                                _getAllE84Status = true;
                            }

                            if (ES && HO_AVBL)
                            {
                                _nextState = StateType.StartConditions;
                            }
                            break;
                        // A new cycle waits here while COMPT is still on from the previous
                        // transfer.
                        case StateType.StartConditions: // Main E84 start conditions.
                            if (!COMPT)
                            {
                                _nextState = StateType.WaitActiveValid;
                            }
                            break;
                        case StateType.WaitActiveValid:
                            if (stateChanged)
                            {
                                VS_0 = true;
                                VS_1 = false;
                            }

                            // Either CS line together with VALID is enough: CS_0 false, CS_1 true
                            // and VALID true proceeds.
                            if ( (CS_0 || CS_1) && VALID) 
                            {
                                _nextState = StateType.WaitForMachineState;
                            }
                            break;
                        case StateType.WaitForMachineState:
                            // Here and in the later states, both CS lines dropping or VALID
                            // dropping sends the machine back to Init, whose entry clears the
                            // requests, READY and the VS flags. Load is checked before unload, so
                            // with both flags set the load path wins; with neither set the state
                            // waits.
                            if ((!CS_0 && !CS_1) || !VALID)
                            {
                                _nextState = StateType.Init;
                            }
                            else if (_readyToLoad) // PC
                            {
                                _nextState = StateType.ReadyLoad;
                                _done = false;
                            }
                            else if (_readyToUnload) // PC
                            {
                                _nextState = StateType.ReadyUnload;
                                _done = false;
                            }
                            break;
                        case StateType.ReadyUnload:
                            if (stateChanged)
                            {
                                // U_REQ goes on once at entry and stays on until TransferBusy or
                                // Init clears it.
                                U_REQ = true;
                            }

                            // Clearing the unload flag through Unload(false) withdraws the request
                            // and returns to Init.
                            if ( (!CS_0 && !CS_1) || !VALID || !_readyToUnload)
                            {
                                _nextState = StateType.Init;
                            }
                            else if (TR_REQ)
                            {
                                _nextState = StateType.Transfer;
                            }
                            break;
                        // Mirrors ReadyUnload, using L_REQ and the load flag.
                        case StateType.ReadyLoad:
                            if (stateChanged)
                            {
                                L_REQ = true;
                            }

                            if ( (!CS_0 && !CS_1) || !VALID || !_readyToLoad)
                            {
                                _nextState = StateType.Init;
                            }
                            else if (TR_REQ)
                            {
                                _nextState = StateType.Transfer;
                            }
                            break;
                        case StateType.Transfer:
                            if (stateChanged)
                            {
                                // READY goes on at entry and stays on until TransferCompleted or
                                // Init clears it.
                                READY = true;
                            }

                            // From here on, TR_REQ dropping also aborts, in addition to the CS
                            // lines and VALID.
                            if ((!CS_0 && !CS_1) || !VALID || !TR_REQ)
                            {
                                _nextState = StateType.Init;
                            }
                            else if (BUSY)
                            {
                                _nextState = StateType.WaitForReadyReset;
                            }
                            break;
                        case StateType.WaitForReadyReset: // Magazine to leave or enter equipment.
                            // A drop of BUSY also aborts here. Moving forward needs the PC to have
                            // cleared both the load and unload flags, through Load(false) and
                            // Unload(false).
                            if ((!CS_0 && !CS_1) || !VALID || !TR_REQ || !BUSY)
                            {
                                _nextState = StateType.Init;
                            }
                            else if (!_readyToLoad && !_readyToUnload) 
                            {
                                _nextState = StateType.TransferBusy;
                            }
                            break;
                        case StateType.TransferBusy: // Magazine moving.
                            if (stateChanged)
                            {
                                // The request lines drop once the transfer is under way, while
                                // READY stays on.
                                L_REQ = U_REQ = false;
                            }

                            // && binds tighter than ||, so the test is (both CS lines off) or
                            // VALID off, the same abort check as before.
                            if (!CS_0 && !CS_1 || !VALID)
                            {
                                _nextState = StateType.Init;
                            }
                            else if (!BUSY && !TR_REQ && COMPT)
                            {
                                // Completion needs BUSY and TR_REQ both off with COMPT on in the
                                // same pass.
                                _nextState = StateType.TransferCompleted;
                            }
                            break;
                        case StateType.TransferCompleted:
                            if (stateChanged)
                            {
                                READY = false;
                                // IsDone turns true here, before the active side has released its
                                // signals.
                                _done = true;
                            }

                            // Leaving needs CS_0, VALID and COMPT all off in one pass. CS_1 is not
                            // part of this test, and this state has no path back to Init.
                            if (!CS_0 && !VALID && !COMPT) // Wait until signals are reset.
                            {
                                _nextState = StateType.CycleEnd;
                            }
                            break;
                        case StateType.CycleEnd:
                            _nextState = StateType.StartConditions; // Return to StartConditions(wait for CS_x == On) to stop the handshake or continue with next transfer.
                            break;
                        default:

                            break;
                        case StateType.Stopped:

                            break;
                    }
                }
                else
                {
                    // The current step is dropped. A later Start begins at Init, and its entry
                    // actions run again because _state is Stopped.
                    _state      = StateType.Stopped;
                    _nextState  = StateType.Init;

                    L_REQ = false; U_REQ = false; READY = false;
                    HO_AVBL = false;
                    VA = false; VS_0 = false; VS_1 = false;
                }

                // Runs in both branches, so the outputs cleared by Stop are reported in the same
                // pass.
                SendChangedPassiveCmds();

                Thread.Sleep((int)intervalLoopMilliseconds);

                // Saturates instead of wrapping: above uint.MaxValue - 250 the counter stops
                // growing and never rolls back to a small value.
                if (timeOutCounter <= uint.MaxValue - intervalLoopMilliseconds)
                {
                    timeOutCounter += intervalLoopMilliseconds;
                }
            }
        }

        /// <summary>
        /// Convert state byte to human readable text
        /// </summary>
        /// <returns>Current state in text format</returns>
        private string StateToStr()
        {
            // Reports _state as the loop last set it. A transition picked in this pass shows only
            // after the next pass has begun.
            switch (_state)
            {
                case StateType.Init:
                    return "Initializing E84";
                case StateType.StartConditions:
                    return "Check start conditions";
                case StateType.WaitForMachineState:
                    return "Wait for machine to be ready for load or unload";
                case StateType.ReadyUnload:
                    return "Passive equipment requests unload";
                case StateType.ReadyLoad:
                    return "Passive equipment requests load";
                case StateType.Transfer:
                    return "Transfer magazine initialized";
                case StateType.WaitForReadyReset:
                    return "Wait for magazine to leave (unload) or enter (load) passive equipment";
                case StateType.TransferBusy:
                    return "Magazine transfer in progress";
                case StateType.TransferCompleted:
                    return "Magazine transfer is done. Wait for signal reset: CS_0 = 0, VALID = 0, COMPT = 0";
                case StateType.CycleEnd:
                    return "End of cycle";
                case StateType.Stopped:
                    return "Unknown E84 passive state"; 
                case StateType.WaitActiveValid:
                    return "Wait till E84 active notifies valid";
            }
            return "";
        }
        #endregion /// State Machine ///
    }
}
