/*
 * Singleton that manages trace data collection. It answers S2F23 trace initialize requests from
 * the host, keeps the accepted TraceInstances keyed by TraceID, and runs one sampling thread per
 * distinct sample period that calls Sample on every instance with that period. Instances raise
 * reports, which are queued; a separate consume thread turns each one into an S6F1 trace data send
 * and keeps its transaction id until the host's S6F2 reply arrives through PostSecsMessage. Every
 * enqueue, every dequeue and every pass over the instance map takes the manager's lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Alraro.Logger;

using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Common;


namespace Alraro.Talranix.SecsLib.Gem.Behavior.TraceReports
{
    public class TraceManagement : IMessageConsumer
    {
        #region Public
        /// <summary>
        /// The instance is created on first access, and its constructor also starts the consume
        /// thread.
        /// </summary>
        public static TraceManagement Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TraceManagement();
                }
                return instance;
            }
        }

        /// <summary>
        /// Sets both stop flags and wakes the consume thread. It then gives the consume thread and
        /// each thread stored in _threads up to one second to end before calling Abort.
        /// </summary>
        public void Dispose()
        {
            _consumeThreadStop = true;
            _traceThreadStop = true;
            _waitHandle.Set();

            if (_consumeThread != null)
            {
                _consumeThread.Join(1000);
                _consumeThread.Abort();
            }

            if (_threads != null && _threads.Count > 0)
            {
                foreach (Thread thread in _threads.Values)
                {
                    thread.Join(1000);
                    thread.Abort();
                }
            }
        }
        #endregion

        #region Private
        private TraceManagement()
        {
            logger = LogManager.GetInstance().CreateLogger("TraceManagement");
            _traceInstances = new Dictionary<UInt32, TraceInstance>();
            _threads = new Dictionary<TimeSpan, Thread>();
            // This event is auto-reset: each Set releases one wait of the consume thread, which
            // then drains the whole queue.
            _waitHandle = new AutoResetEvent(false);
            _reports = new Queue<TraceReport>();

            StartConsumeThread();

            _openTransactions = new List<UInt32>();

            logger.Debug("Created trace management module");
        }

        private void ProcessMessage(Transaction transaction)
        {
            // S2F23 primary => trace initialize
            // S2F24 secondary => trace initialize acknowledge

            // S6F1 secondary => trace data send

            try
            {
                // A transaction that is not open is checked for an S6F2 reply to a trace data
                // send.
                if (transaction.IsOpen)
                {
                    if (transaction.Primary.IsMessage((Byte)2, (Byte)23))
                    {
                        logger.Info("Process Trace Initialized Message");

                        ListItem items = transaction.Primary.Item as ListItem;

                        // The body is read by position: id, sample period, total samples,
                        // reporting group size, then the variable list.
                        UInt32 id = UInt32.Parse(items[0].ToString());
                        TimeSpan period = Converter.StringToTimeSpan(items[1].ToString());
                        
                        // Periods under 10 ms are refused with InvalidPeriod before the rest of
                        // the body is parsed.
                        if (period.TotalMilliseconds < 10)
                        {                            
                            logger.Debug("Period is below 10ms - Send InvalidPeriod");
                            SendAck(transaction, EquipmentAcknowledgeCode.TDACK_InvalidPeriod);
                            return;
                        }

                        UInt32 totalSamples = UInt32.Parse(items[2].ToString());
                        UInt32 reportGroupSize = UInt32.Parse(items[3].ToString());

                        // && binds tighter than ||, so this refuses a group size of 0, or a group
                        // size above a nonzero total. For example, total 5 with group 6 is
                        // refused, while total 0 with group 6 passes.
                        if (reportGroupSize < 1 || reportGroupSize > totalSamples && totalSamples > 0)
                        {
                            logger.Debug("ReportingGroupSize < 1 - Send InvalidREPSGZ");
                            SendAck(transaction, EquipmentAcknowledgeCode.TDACK_InvalidREPSGZ);
                            return;
                        }

                        ListItem variables = items[4] as ListItem;
                        List<UInt32> list = new List<UInt32>();
                        foreach (Item variable in variables.Items)
                        {
                            // An empty item, or an SVID missing from the variable collection,
                            // refuses the whole request with UnknownSVID, so none of its variables
                            // are registered.
                            if (variable.Length == 0)
                            {
                                logger.Debug("Send UnknownSVID");
                                SendAck(transaction, EquipmentAcknowledgeCode.TDACK_UnknownSVID);
                                return;
                            }

                            UInt32 svId = UInt32.Parse(variable.ToString());
                            if (EquipmentConfiguration.Instance.VariableCollection.ContainsKey(new UInt4Item(svId)))
                            {
                                list.Add(svId);
                                logger.Debug("Added SVID {0} to trace", svId);
                            }
                            else
                            {
                                logger.Debug("SVID {0} not found - Send UnknownSVID", svId);
                                SendAck(transaction, EquipmentAcknowledgeCode.TDACK_UnknownSVID);
                                return;
                            }
                        }

                        // The new instance is stored only when its id is unknown; for a known id
                        // the existing instance is stopped or restarted instead.
                        TraceInstance ti = new TraceInstance(id, period, totalSamples, reportGroupSize, list);
                        ti.NewReportEvent += instance_NewReportEvent;

                        lock (this)
                        {
                        if (_traceInstances.ContainsKey(id))
                        {
                            
                            // A total of 0 for a known id stops that trace, and its sampling
                            // thread removes it on the next pass.
                            if (totalSamples == 0)
                            {
                                _traceInstances[id].SetFinished();
                                logger.Info("Trace with ID {0} stopped", id);
                            }

                            if (totalSamples > 0)
                            {
                                _traceInstances[id].Restart(period, totalSamples, reportGroupSize, list);
                                logger.Info("Trace with ID {0} restarted", id);
                            }
                        }
                        else
                        {
                            if (totalSamples > 0)
                            {
                                _traceInstances.Add(id, ti);
                                logger.Info("Added trace with ID {0}", id);
                            }
                            else
                            {
                                logger.Warning("Trace is ignored because ID {0} not known and TOTSMP {1} invalid", id, totalSamples);
                            }
                        }
                        }

                        // Every request that passes validation is acknowledged with NoError,
                        // including one that was ignored because its id was unknown and its total
                        // was 0.
                        SendAck(transaction, EquipmentAcknowledgeCode.TDACK_NoError);

                        // There is one sampling thread per distinct period. A new one starts only
                        // when no thread is recorded for the period, or when the previous thread
                        // cleared its entry to null on exit.
                        if (!_threads.ContainsKey(period) ||
                            _threads[period] == null)
                        {
                            Thread tt = new Thread (() => TraceThread(period));
                            _threads[period] = tt;
                            tt.Start();
                        }

                    }
                }
                else
                {
                    // An S6F2 reply removes the matching id from _openTransactions, and a nonzero
                    // first acknowledge byte is logged as an error.
                    if (transaction.Secondary.IsMessage((Byte)6, (Byte)2))
                    {
                        lock (_openTransactions)
                        {
                            if (_openTransactions.Contains(transaction.TransactionId.TransactionId))
                            {
                                _openTransactions.Remove(transaction.TransactionId.TransactionId);
                            }
                            else
                            {
                                logger.Error("Cannot ack tds -> transaction id unknown!");
                            }
                        }

                        BinaryItem ack = transaction.Secondary.Item as BinaryItem;
                        if (ack.Data[0] != 0)
                        {
                            logger.Error("ACK tds error for transaction with id " + transaction.TransactionId.TransactionId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Sampling loop for one period, which is passed in as a boxed TimeSpan. Each pass samples
        /// every instance with that period under the manager's lock, then removes finished
        /// instances and unhooks their report event. The thread then sleeps for the period, so the
        /// spacing between samples is the period plus the time the pass took.
        /// </summary>
        private void TraceThread(object data)
        {
            try
            {
                Boolean restart = false;
                TimeSpan t = (TimeSpan)data;
                List<UInt32> remove = new List<UInt32>();
                do
                {
                    lock (this)
                    {                      
                       
                        foreach (TraceInstance ti in _traceInstances.Values)
                        {                            
                            if (ti.DataSamplePeriod == t)
                            {
                                // Finished instances are dropped without sampling; otherwise
                                // Sample takes one sample and returns true when it was the last.
                                // Sample may raise NewReportEvent, whose handler locks the manager
                                // again on this same thread; this works because Monitor locks are
                                // reentrant.
                                if (ti.Finished || ti.Sample()) 
                                {
                                    remove.Add(ti.TraceID);
                                }
                                else
                                {
                                    restart = true;
                                }
                            }
                        }

                        // Removal waits until after the loop because a Dictionary cannot be
                        // changed while it is being enumerated.
                        foreach (UInt32 i in remove)
                        {
                            _traceInstances[i].NewReportEvent -= instance_NewReportEvent;                            
                            _traceInstances.Remove(i);
                        }

                        remove.Clear();

                        // While restart is still false, no instance with this period has been
                        // sampled without finishing. The entry is then cleared so that a later
                        // S2F23 with this period starts a fresh thread.
                        if (!restart)
                        {
                            _threads[t] = null;
                        }
                    }
                    // The cast truncates fractional milliseconds, so a period of 10.7 ms sleeps 10
                    // ms.
                    Thread.Sleep((int)t.TotalMilliseconds);
                } while (restart && !_traceThreadStop); 
            }
            catch (ThreadAbortException)
            {                
            }
        }
        /// <summary>
        /// The S2F24 reply is always attached to the transaction, but it is sent only while
        /// communication is established.
        /// </summary>
        private void SendAck(Transaction transaction, EquipmentAcknowledgeCode code)
        {
            transaction.AddSecondary(TraceInitializeAcknowledgeMessage.Create(new BinaryItem((Byte)code)));
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                _messageHandler.SendMessage(transaction);
            }
        }

        private void StartConsumeThread()
        {
            if (_consumeThread == null)
            {
                _consumeThread = new Thread(ConsumeThread);
                _consumeThread.Start();
            }
        }

        /// <summary>
        /// Waits for a report signal, then dequeues and handles reports until the queue is empty. A
        /// report is not sent when no handler is set or communication is down. Otherwise its
        /// transaction id is recorded before sending, so the S6F2 reply can be matched.
        /// </summary>
        private void ConsumeThread()
        {
            try
            {
                do
                {
                    _waitHandle.WaitOne();

                    while (_reports.Count > 0)
                    {
                        TraceReport tr = null;
                        lock (this)
                        {
                            tr = _reports.Dequeue();
                        }

                        if (_messageHandler != null)
                        {
                            TraceDataSendMessage tds = TraceDataSendMessage.Create(tr);
                            Transaction t = _messageHandler.CreateTransaction(MessageIdentifier.DataCollectionIdentifier, tds);

                            if (CommunicationStateModel.Instance.IsCommunicating)
                            {
                                lock (_openTransactions)
                                {
                                    _openTransactions.Add(t.TransactionId.TransactionId);
                                }
                                _messageHandler.SendMessage(t);
                            }
                        }
                    }
                } while (!_consumeThreadStop);
            }
			catch (ThreadAbortException)
			{
				// Rethrows the abort so the thread terminates.
				throw;
			}
        }
        #endregion

        #region IMessageConsumer Members

        public void SetMessageHandler(MessageHandler handler)
        {
            _messageHandler = handler;
        }

        public void PostSecsMessage(Transaction transaction)
        {
            ProcessMessage(transaction);
        }

        public MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.DataCollectionIdentifier;
        }
        #endregion

        /// <summary>
        /// Returns a snapshot list taken under the lock; the TraceInstance objects themselves are
        /// shared, not copied.
        /// </summary>
        public List<TraceInstance> GetCurrentTraces()
        {
            List<TraceInstance> ret = new List<TraceInstance>();
            lock (this)
            {
                foreach (TraceInstance ti in _traceInstances.Values)
                {
                    ret.Add(ti);
                }
            }
            return ret;
        }
        #region EventHandling

        /// <summary>
        /// Runs on the sampling thread that called Sample; it queues the report and wakes the
        /// consume thread.
        /// </summary>
        private void instance_NewReportEvent(Object sender, TraceReportEventArgs e)
        {
            lock (this)
            {
                _reports.Enqueue(e.Report);
                _waitHandle.Set();
            }
        }
        #endregion

        #region Fields
        private static TraceManagement instance = null;

        private ILogger logger = null;
        private MessageHandler _messageHandler = null;

        /// <summary>
        /// Keyed by sample period; a null value means the thread for that period has finished.
        /// </summary>
        private Dictionary<TimeSpan, Thread> _threads;
        Dictionary<UInt32, TraceInstance> _traceInstances;

        Boolean _consumeThreadStop = false;
        Boolean _traceThreadStop = false;

        AutoResetEvent _waitHandle;
        Queue<TraceReport> _reports;
        Thread _consumeThread;

        /// <summary>
        /// Transaction ids of S6F1 sends that are still waiting for their S6F2 reply; access is
        /// guarded by locking the list itself.
        /// </summary>
        List<UInt32> _openTransactions;
        #endregion
    }
}
