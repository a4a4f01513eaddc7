using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.Events;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Gem.Behavior.ProcessRecipe;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Alarms
{
    /// <summary>
    /// Implements the alarm sub-state machine. Behaviors and GUI programmer can use the functions SetAlarm and
    /// ClearAlarm to alter the alarm state. If the state global model is in MASTER state this 
    /// will be reported to host.
    /// </summary>
    public class AlarmStateModel : StateModel
    {
        /// <summary>
        /// Created on first access to Instance and then reused.
        /// </summary>
        private static AlarmStateModel instance;

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static AlarmStateModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AlarmStateModel();
                }
                return instance;
            }
        }

        /// <summary>
        /// Reset just before each S5F2 send and set by the message handler when the matching reply
        /// arrives.
        /// </summary>
        private ManualResetEvent alarmSent = new ManualResetEvent(false);
        private Transaction m_transactionEq;


        private enum SubStates
        {
            Idle,
            SendAlarm,
            WaitForResponse,
            RaiseEvent
        }

        /// <summary>
        /// Holds pending set or clear reports in call order. SetAlarm and ClearAlarm enqueue under
        /// a lock, and StateSendAlarm dequeues under a lock.
        /// </summary>
        private Queue<AlarmSetState> sendAlarm;

        /// <summary>
        /// Creates the sub-state machine and the states.
        /// Idle: Waits for new actions.
        /// Send Alarm: Sends a new alarm to host.
        /// WaitForResponse: Waits for confirmation from host.
        /// Raise event: Raises a GEM event.
        /// </summary>
        private AlarmStateModel()
        {
            logger = Alraro.Logger.LogManager.GetInstance().CreateLogger("AlarmStateModel");
            sendAlarm = new Queue<AlarmSetState>();
           
            // Host replies and host requests both arrive through this handler.
            MessageReceivedEvent += new EventHandler<MessageEventArgs>(EventStateModel_MessageReceivedEvent);

            AddState(new State((int)SubStates.Idle, new StateDelegate(StateIdle)));
            AddState(new State((int)SubStates.SendAlarm, new StateDelegate(StateSendAlarm)));
            AddState(new State((int)SubStates.WaitForResponse, new StateDelegate(StateWaitForResponse)));
            AddState(new State((int)SubStates.RaiseEvent, new StateDelegate(StateRaiseEvent)));

            // The machine starts in Idle and leaves it only when the queue has reports.
            TriggerTransition((int)SubStates.Idle);
            logger.Debug("Created alarm state module");

        }

        /// <summary>
        /// Raised when new alarm is being send to the host. If a function subscribes to this event
        /// te function can change the alarm text if the alarm was raised due a limit event or 
        /// another event that's text can change.
        /// </summary>
        public event EventHandler<AlarmReportSendEventArgs> AlarmReportSendEvent;
        /// <summary>
        /// Raises the event AlarmReportSendEvent.
        /// </summary>
        protected virtual void OnAlarmReportSendEvent(AlarmReportSendEventArgs e)
        {
            if (AlarmReportSendEvent != null)
            {
                AlarmReportSendEvent(this, e);
            }
        }

        void EventStateModel_MessageReceivedEvent(object sender, MessageEventArgs e)
        {
            
            // A message counts as the alarm reply only in WaitForResponse, on a closed transaction
            // whose secondary is S5F2. Anything else is treated as a host request.
            if ((CurrentState.Key == (int)SubStates.WaitForResponse) && !e.Transaction.IsOpen && e.Transaction.Secondary.IsMessage(5, 2))
            {
                // A reply with no report in flight returns to Idle and raises no collection event.
                if (currentSendAlarm == null)
                {
                    logger.Error("Invalid message");
                    TriggerTransition((int)SubStates.Idle);
                    return;
                }
                // Set releases the wait in StateWaitForResponse before RaiseEvent is entered.
                alarmSent.Set();
                TriggerTransition((int)SubStates.RaiseEvent);
            }
            else
            {
                try
                {
                    // Only open transactions are host primaries that still expect a reply.
                    if (e.Transaction.IsOpen)
                    {
                        // message is Setup Alarm
                        if (e.Transaction.Primary.IsMessage(5, 3))
                        {
                            // Read message
                            ListItem areq = (ListItem)((EnableAlarmSendMessage)e.Transaction.Primary).Item;
                            // The top bit of the first byte of areq[0] decides the action: 0x80 or
                            // 0x81 enables, and 0x00 or 0x7F disables.
                            BinaryItem alid = (BinaryItem)areq[0];
                            // Stays false for an unknown alarm id, so the acknowledge reports
                            // failure.
                            bool allok = false;
                            // Check conditions
                            if (areq[1].Length == 0)
                            {
                                // Enable or disable all alarms
                                foreach (Alarm alarm in EquipmentConfiguration.Instance.AlarmCollection.Values)
                                {
                                    // An empty id in areq[1] applies the enable or disable to
                                    // every configured alarm.
                                    alarm.Enabled = ((alid.Data[0] & 0x80) == 0x80);
                                }
                                allok = true;
                            }
                            else
                            {
                                // If no alarm matches, no alarm changes.
                                Alarm alarm = EquipmentConfiguration.Instance.AlarmCollection.GetAlarm(areq[1]);
                                if (alarm != null)
                                {
                                    alarm.Enabled = ((alid.Data[0] & 0x80) == 0x80);
                                    allok = true;
                                }
                            }

                            // Send acknowledge
                            e.Transaction.AddSecondary(EnableAlarmAcknowledgeMessage.Create(allok));
                            logger.Debug(e.Transaction.Secondary.ToShortString());
                            m_messageHandler.SendMessage(e.Transaction, 5000);
                        }
                        // Message is list allarms
                        else if (e.Transaction.Primary.IsMessage(5, 5))
                        {
                            List<Alarm> reportAlarms;
                            // An empty request lists every alarm. Otherwise only the one requested
                            // alarm is listed.
                            if (((ListAlarmsRequestMessage)e.Transaction.Primary).Item.Length == 0)
                            {
                                reportAlarms = new List<Alarm>(EquipmentConfiguration.Instance.AlarmCollection.GetAllAlarms());
                            }
                            else
                            {
                                reportAlarms = new List<Alarm>();
                                reportAlarms.Add(EquipmentConfiguration.Instance.AlarmCollection.GetAlarm(e.Transaction.Primary.Item));
                            }
                            e.Transaction.AddSecondary(ListAlarmDataMessage.Create(reportAlarms));

                            // The reply is sent only if the transaction received a secondary.
                            if (e.Transaction.Secondary != null)
                            {
                                logger.Debug(e.Transaction.Secondary.ToShortString());
                                m_messageHandler.SendMessage(e.Transaction, 5000);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is logged and no reply goes out for that request.
                    logger.Error(ex);
                }
            }

        }

        /// <summary>
        /// Clean up
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Sets an alarm in the alarm list.
        /// </summary>
        /// <param name="alarmId">The alarm identifier</param>
        public void SetAlarm(uint alarmId)
        {
            SetAlarm(EquipmentConfiguration.Instance.AlarmCollection[alarmId]);
        }

        /// <summary>
        /// Sets an alarm in the alarm list.
        /// </summary>
        /// <param name="alarm">The alarm</param>
        public void SetAlarm(Alarm alarm)
        {
            // The alarm's own state changes even when the alarm is disabled. Only enabled alarms
            // are queued for a report to the host.
            alarm.SetAlarm();
            if (alarm.Enabled)
            {
                lock (sendAlarm)
                {
                    sendAlarm.Enqueue(new AlarmSetState(alarm, true));
                }
            }
            else
            {
                logger.Debug("Alarm set but not sent because it's disabled");
            }
            // The wake-up happens even when nothing was queued.
            WakeUp();
        }

        /// <summary>
        /// Clears an alarm in the alarm list.
        /// </summary>
        /// <param name="alarmId">The alarm identifier</param>
        public void ClearAlarm(uint alarmId)
        {
            ClearAlarm(EquipmentConfiguration.Instance.AlarmCollection[alarmId]);
        }

        /// <summary>
        /// Clears an alarm in the alarm list.
        /// </summary>
        /// <param name="alarm">The alarm</param>
        public void ClearAlarm(Alarm alarm)
        {
            // A clear follows the same rule as a set: the state always changes, but the report is
            // queued only when the alarm is enabled.
            alarm.ClearAlarm();
            if (alarm.Enabled)
            {
                lock (sendAlarm)
                {
                    sendAlarm.Enqueue(new AlarmSetState(alarm, false));
                }
            }
            else
            {
                logger.Debug("Alarm cleared but not sent because it's disabled");
            }
            WakeUp();
        }

        /// <summary>
        /// Handles the Idle state
        /// </summary>
        protected void StateIdle(State state)
        {
            // Cleared so that a collection event is raised only for the report currently in
            // flight.
            currentSendAlarm = null;
            if (sendAlarm.Count > 0)
            {
                TriggerTransition((int)SubStates.SendAlarm);
            }
            else
            {
                EnableWait();
            }
        }

        private AlarmSetState currentSendAlarm;
        /// <summary>
        /// Handles the SendAlarm state.
        /// </summary>
        protected void StateSendAlarm(State state)
        {
            // Guards against an empty queue, because the count checked in Idle is read without the
            // lock.
            if (sendAlarm.Count == 0)
            {
                TriggerTransition((int)SubStates.Idle);
                return;
            }

            // Get alarm from private queue
            lock (sendAlarm)
            {
                currentSendAlarm = sendAlarm.Dequeue();
            }

            // Raise event so that others can modify alarm text.
            AlarmReportSendEventArgs e = new AlarmReportSendEventArgs(currentSendAlarm.Alarm);
            // Handlers run synchronously before the message is built, so changes they make to e go
            // into the report.
            OnAlarmReportSendEvent(e);

            // Create message and send it
            if (e.AlarmTextModified)
            {
                m_transactionEq = m_messageHandler.CreateTransaction(MessageIdentifier.AlarmReportSendMessage,
                    AlarmReportSendMessage.Create(currentSendAlarm.Alarm, e.NewAlarmDescription, currentSendAlarm.Set));
            }
            else
            {
                m_transactionEq = m_messageHandler.CreateTransaction(MessageIdentifier.AlarmReportSendMessage,
                    AlarmReportSendMessage.Create(currentSendAlarm.Alarm, currentSendAlarm.Set));
            }
            logger.Debug(m_transactionEq.Primary.ToShortString());

            // When the link is not communicating, the report is already dequeued. It is dropped,
            // and no collection event is raised.
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                // Send the message out.
                alarmSent.Reset();
                m_messageHandler.SendMessage(m_transactionEq, 5000);

                // Goto new state
                TriggerTransition((int)SubStates.WaitForResponse);
            }
            // Goto to new state
            else
            {
                TriggerTransition((int)SubStates.Idle);
            }
        }

        /// <summary>
        /// Handles the WaitForResponse state. 
        /// The MessageReceived-event of GEM stats model checked for correct response.
        /// Wait for response.
        /// </summary>
        protected void StateWaitForResponse(State state)
        {
            // On success the message handler has already moved the machine to RaiseEvent. On a
            // timeout after 5000 ms, the report is not resent and no event is raised.
            if (!alarmSent.WaitOne(5000, false))
            {
                logger.Error("Timout will waiting for S5F2");
                TriggerTransition((int)SubStates.Idle);
            }
        }

        /// <summary>
        /// Handles the RaiseEvent state. Raise event.
        /// </summary>
        protected void StateRaiseEvent(State state)
        {
            if (currentSendAlarm != null)
            {
                CollectionEvent evt;
                // A set raises the alarm's EventSet collection event and a clear raises
                // EventClear. No event is raised when the lookup returns null.
                if (currentSendAlarm.Set)
                {
                    evt = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(currentSendAlarm.Alarm.EventSet);
                }
                else
                {
                    evt = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(currentSendAlarm.Alarm.EventClear);
                }
                if (evt != null)
                {
                    EventStateModel.Instance.RaiseEvent(evt, 0);
                }
            }
            // The machine always returns to Idle, which picks up the next queued report.
            TriggerTransition((int)SubStates.Idle);
        }
    }
}
