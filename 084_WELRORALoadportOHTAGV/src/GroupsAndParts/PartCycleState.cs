/*
 * Tracks one machine cycle as the device reports it: ready, done, action, and a state string and
 * number. Ready and Done are also exposed as manual-reset wait handles, so other threads can block
 * until the device reports them. ParseMessage updates the properties key by key and, for Ready and
 * Done, sets or resets the matching event in step with the flag. ReadyToLoad drives Ready the same
 * way for callers outside parsing. MaxWaitTime and ActionApplicable are configured by the owner
 * and not by messages, and Dispose releases both handles.
 */
using System;
using System.Threading;

using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.LoadportProtocol;

using Newtonsoft.Json.Linq;

using WELRORA.Loadport_OHT_AGV.Models;

using WELRORA.UtilsManaged;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class PartCycleState : BindableBase, IPart, IHasJsonMessageParser, IDisposable
    {
        /// <summary>
        /// Plain auto-property with no change notification; the owner sets it at construction, and
        /// device messages do not touch it.
        /// </summary>
        public bool ActionApplicable { get; set; }

        public double MaxWaitTime
        {
            get => _maxWaitTime;
            set
            {
                if (_maxWaitTime != value)
                {
                    _maxWaitTime = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool Ready
        {
            get => _ready;
            private set
            {
                if (_ready != value)
                {
                    _ready = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool Done
        {
            get => _done;
            private set
            {
                if (_done != value)
                {
                    _done = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool Action
        {
            get => _action;
            private set
            {
                if (_action != value)
                {
                    _action = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string StateStr
        {
            get => _stateStr;
            private set
            {
                if (_stateStr != value)
                {
                    _stateStr = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int StateNum
        {
            get => _stateNum;
            private set
            {
                if (_stateNum != value)
                {
                    _stateNum = value;
                    RaisePropertyChanged();
                }
            }
        }

        public void ParseMessage(JObject partObject)
        {
            foreach (var message in partObject)
            {
                string category = message.Key;

                try
                {
                    switch (category)
                    {
                        case "Ready":
                            // Goes through ReadyToLoad so that the flag and ReadyEvent cannot
                            // drift apart.
                            ReadyToLoad((bool)message.Value);
                            break;

                        case "Done":
                            Done = (bool)message.Value;
                            // Manual-reset: while Done is true, every wait on DoneEvent returns at
                            // once until a false value resets it. Set is called even if Done was
                            // already true, because only the notification is suppressed, not this
                            // branch.
                            if (Done)
                                DoneEvent.Set();
                            else
                                DoneEvent.Reset();
                            break;

                        case "Action":
                            Action = (bool)message.Value;
                            break;

                        // nameof ties the protocol key to the property name "StateStr", so
                        // renaming the property changes the key the device must send.
                        case nameof(StateStr):
                            StateStr = (string)message.Value;
                            break;

                        case nameof(StateNum):
                            // Explicit conversion; a non-integer or out-of-range value throws and
                            // is caught below.
                            StateNum = (int)message.Value;
                            break;

                        default:
                            {
                                throw new LoadportException(category, ApplicationErrors.ProtocolIssueNoSuchKey);
                            }
                    }

                }
                catch (Exception ex)
                {
                    // The failure is logged and that key skipped, so one bad key does not stop the
                    // remaining ones.
                    GloballyAvailableLogAndExceptionHandler.Handle(ex);
                }
            }
        }

        /// <summary>
        /// For example, ReadyToLoad(false) clears Ready and resets ReadyEvent, so later waits block
        /// again until a true arrives.
        /// </summary>
        public void ReadyToLoad(bool ready)
        {
            Ready = ready;
            if (Ready)
                ReadyEvent.Set();
            else
                ReadyEvent.Reset();
        }

        /// <summary>
        /// disposedValue makes a second Dispose a no-op, so the handles are released only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DoneEvent?.Dispose();
                    ReadyEvent?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Created unsignalled as a ManualResetEvent. Set releases all waiters and stays signalled
        /// until Reset.
        /// </summary>
        public EventWaitHandle DoneEvent { get; private set; } = new ManualResetEvent(false);

        public EventWaitHandle ReadyEvent { get; private set; } = new ManualResetEvent(false);

        #region Private Fields
        double _maxWaitTime;

        bool _ready;

        bool _done;

        bool _action;

        string _stateStr;

        int _stateNum;

        bool disposedValue;
        #endregion Private Fields
    }
}
