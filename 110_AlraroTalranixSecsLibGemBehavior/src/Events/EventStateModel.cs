//
// EventStateModel.cs
//

using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.Control;
using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.Gem.Behavior.Events
{
    /// <summary>
    /// Event Report behavior according to GEM specification.
    /// </summary>
    public class EventStateModel : StateModel
    {
        /// <summary>
        /// States of the event send loop: Idle waits for queued reports, SendEvent sends one, and
        /// WaitForResponse chooses between sending the next report and returning to Idle.
        /// </summary>
        private enum SubStates
        {
            Idle,
            SendEvent,
            WaitForResponse
        }


        private static EventStateModel instance = null;

        /// <summary>
        /// Set when an S6F12 reply arrives and reset by RaiseEvent. A single instance is shared by
        /// all raised events, so any S6F12 releases a waiting caller.
        /// </summary>
        private ManualResetEvent eventSent = new ManualResetEvent(false);

        /// <summary>
        /// Filled by RaiseEvent and drained by StateSendEvent, always under a lock on the queue
        /// itself, so callers on other threads and the state loop do not interleave.
        /// </summary>
        private Queue<EventReportSendMessage> sendEventList = new Queue<EventReportSendMessage>();
        private Transaction m_transactionEq;

        private CollectionEvent sendEvent = null;

        /// <summary>
        /// Registers the stream 6 and stream 2 message handler, adds the three loop states and
        /// starts in Idle.
        /// </summary>
        private EventStateModel()
        {
            logger = LogManager.GetInstance().CreateLogger("EventStateModel");

            MessageReceivedEvent += new EventHandler<MessageEventArgs>(EventStateModel_MessageReceivedEvent);

            AddState(new State((int)SubStates.Idle, new StateDelegate(StateIdle)));
            AddState(new State((int)SubStates.SendEvent, new StateDelegate(StateSendEvent)));
            AddState(new State((int)SubStates.WaitForResponse, new StateDelegate(StateWaitForResponse)));

            TriggerTransition((int)SubStates.Idle);
            logger.Debug("Created event state model");
        }
        public static EventStateModel Instance
        {
            get
            {
                if (instance == null)
                    instance = new EventStateModel();
                return instance;
            }
        }
        /// <summary>
        /// A closed transaction whose secondary is S6F12 completes an event send. Open transactions
        /// are host primaries and are dispatched by stream and function: report setup goes to
        /// EnableEventReporting, DefineReport and LinkReport, and report requests are answered
        /// inline.
        /// </summary>
        private void EventStateModel_MessageReceivedEvent(object sender, MessageEventArgs e)
        {
            if (!e.Transaction.IsOpen && e.Transaction.Secondary.IsMessage(6, 12))
            {
                eventSent.Set();
            }
            else if (e.Transaction.IsOpen)
            {
                if (e.Transaction.Primary.IsMessage(2, 37))
                {
                    EnableEventReporting(e.Transaction);
                }
                else if (e.Transaction.Primary.IsMessage(2, 33))
                {
                    DefineReport(e.Transaction);
                }
                else if (e.Transaction.Primary.IsMessage(2, 35))
                {
                    LinkReport(e.Transaction);
                }
                else if (e.Transaction.Primary.IsMessage(2, 39))
                {
                    // The multi-block inquiry is always granted with code 0 and sent without
                    // checking the communication state.
                    e.Transaction.AddSecondary(MultiBlockGrantMessage.Create(new BinaryItem((byte)0)));
                    logger.Debug(e.Transaction.Secondary.ToShortString());
                    m_messageHandler.SendMessage(e.Transaction, 5000);
                }
                else if (e.Transaction.Primary.IsMessage(6, 15))
                {
                    // Event report request. An unknown collection event produces no reply at all.
                    // Otherwise the event's linked reports are gathered in link order into the
                    // reply.
                    CollectionEvent ce = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(e.Transaction.Primary.Item);
                    if (ce != null)
                    {
                        List<EventReport> reportList = new List<EventReport>();
                        foreach (UInt4Item item in ce.EventReports)
                        {
                            EventReport report = EquipmentConfiguration.Instance.EventReportCollection.GetEventReport(item);
                            reportList.Add(report);
                        }
                        e.Transaction.AddSecondary(EventReportData.Create(ce.DataId, ce.EcId, reportList));
                        logger.Debug(e.Transaction.Secondary.ToShortString());
                        if (CommunicationStateModel.Instance.IsCommunicating)
                        {
                            m_messageHandler.SendMessage(e.Transaction, 5000);
                        }
                    }
                }
                else if (e.Transaction.Primary.IsMessage(6, 17))
                {
                    CollectionEvent ce = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(e.Transaction.Primary.Item);
                    if (ce != null)
                    {
                        List<EventReport> reportList = new List<EventReport>();
                        foreach (UInt4Item item in ce.EventReports)
                        {
                            EventReport report = EquipmentConfiguration.Instance.EventReportCollection.GetEventReport(item);
                            reportList.Add(report);
                        }
                        // The annotated form gathers the same report list as the S6F15 branch, but
                        // this reply is sent without checking the communication state.
                        e.Transaction.AddSecondary(AnnotatedEventReportData.Create(ce.DataId, ce.EcId, reportList));
                        logger.Debug(e.Transaction.Secondary.ToShortString());
                        m_messageHandler.SendMessage(e.Transaction, 5000);
                    }
                }
                else if (e.Transaction.Primary.IsMessage(6, 19))
                {
                    // Individual report request. An unknown report id produces no reply.
                    EventReport report = EquipmentConfiguration.Instance.EventReportCollection.GetEventReport(e.Transaction.Primary.Item);
                    if (report != null)
                    {
                        e.Transaction.AddSecondary(IndividualReportData.Create(report));
                        logger.Debug(e.Transaction.Secondary.ToShortString());
                        m_messageHandler.SendMessage(e.Transaction, 5000);
                    }
                }
            }
        }

        /// <summary>
        /// Ties this model to stream 6 messages.
        /// </summary>
        public override MessageIdentifier GetIdentifier()
        {
            return MessageIdentifier.S06;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        
        public bool RaiseEvent(uint id)
        {
            // A timeout of 0 means the call returns once the event is queued, without waiting for
            // the host's acknowledgement.
            return RaiseEvent(id, 0);
        }

        public bool RaiseEvent(uint id, uint msec)
        {
            // The numeric id is wrapped as a UInt4Item because the event collection is keyed by
            // items.
            return RaiseEvent(EquipmentConfiguration.Instance.EventCollection[new UInt4Item(id)], msec);
        }

        public bool RaiseEvent(CollectionEvent e)
        {
            return RaiseEvent(e, 0);
        }

        /// <summary>
        /// When true, the report setup handlers change the configuration in memory but skip
        /// SaveEqConfigAsync.
        /// </summary>
        public bool DisableEventReportAutoSave { get; set;}

        /// <summary>
        /// Queues an S6F11 only when communicating, online and the event is enabled; otherwise it
        /// returns false. The online test relies on the enum's numeric order placing both online
        /// states at or above OnlineLocal. With msec 2000 and no S6F12 within 2000 ms, it returns
        /// false even though the message stays queued and is still sent.
        /// </summary>
        public bool RaiseEvent(CollectionEvent e, uint msec)
        {
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                if ((int)ControlStateModel.Instance.ControlState >= (int)GemControlState.OnlineLocal)
                {
                    if (!e.Enabled)
                    {
                        logger.Debug(string.Format("Event '{0}' disabled, not raised", e.EcId));
                        return false;
                    }
                    this.sendEvent = e;

                    lock (sendEventList)
                    {
                        // The report list and message are built at raise time, before the send
                        // loop picks the message up.
                        List<EventReport> reportList = new List<EventReport>();
                        foreach (UInt4Item item in e.EventReports)
                        {
                            EventReport report = EquipmentConfiguration.Instance.EventReportCollection.GetEventReport(item);
                            reportList.Add(report);
                        }
                        sendEventList.Enqueue(EventReportSendMessage.Create(e.DataId, e.EcId, reportList));
                    }
                    // Reset comes after the enqueue but before WakeUp. The loop cannot send this
                    // event before the reset, so a fast S6F12 cannot be cleared and make WaitOne
                    // time out.
                    eventSent.Reset();
                    WakeUp();
                    if (msec > 0)
                        if (!eventSent.WaitOne((int)msec, false))
                            return false;
                    return true;
                }
                else
                {
                    logger.Warning("Equipment not online, Event '{0}' not raised", e.EcId);
                }
            }
            else
            {
                logger.Warning("Equipment not communicating, Event '{0}' not raised", e.EcId);
            }
            return false;

        }

        /// <summary>
        /// Checks the queue under its lock. If it is empty the loop waits, and the WakeUp in
        /// RaiseEvent ends that wait.
        /// </summary>
        protected void StateIdle(State state)
        {
            lock (sendEventList)
            {
                if (sendEventList.Count > 0)
                {
                    TriggerTransition((int)SubStates.SendEvent);
                }
                else
                {
                    EnableWait();
                }
            }
        }
        /// <summary>
        /// Dequeues under the lock but sends outside it, so RaiseEvent can keep queuing during a
        /// send. If communication has dropped, the dequeued message is discarded and the loop
        /// returns to Idle.
        /// </summary>
        protected void StateSendEvent(State state)
        {
            lock (sendEventList)
            {
                if (sendEventList.Count == 0)
                    return;
                EventReportSendMessage message = sendEventList.Dequeue();
                m_transactionEq = m_messageHandler.CreateTransaction(MessageIdentifier.S06, message);
            }

            logger.Debug(m_transactionEq.Primary.ToShortString());

            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                m_messageHandler.SendMessage(m_transactionEq, 5500);
                TriggerTransition((int)SubStates.WaitForResponse);
            }
            else
                TriggerTransition((int)SubStates.Idle);
        }

        /// <summary>
        /// Chooses the next state from the queue alone. The S6F12 reply is seen only by the message
        /// handler, through eventSent.
        /// </summary>
        protected void StateWaitForResponse(State state)
        {

            lock (sendEventList)
            {
                if (sendEventList.Count > 0)
                {
                    Thread.Sleep(0);
                    TriggerTransition((int)SubStates.SendEvent);
                }
                else
                {
                    TriggerTransition((int)SubStates.Idle);
                }
            }
        }




        /// <summary>
        /// S2F37 carries a list of the enable flag and a list of event ids. An empty id list
        /// applies the flag to every collection event. An unknown id sets ackc 1, but the known ids
        /// in the same message are still changed. A malformed message is only logged and gets no
        /// reply.
        /// </summary>
        private void EnableEventReporting(Transaction t)
        {
            try
            {
                ListItem items = (ListItem)t.Primary.Item;
                BooleanItem enable = (BooleanItem)items[0];
                ListItem eventIdList = (ListItem)items[1];
                byte ackc = 0; // ok
                if (eventIdList.Length == 0)
                {
                    foreach (CollectionEvent col in EquipmentConfiguration.Instance.EventCollection.Values)
                    {
                        col.Enabled = enable.Value;
                    }
                }
                else
                {
                    foreach (Item item in eventIdList.Items)
                    {
                        CollectionEvent col = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(item);
                        if (col != null)
                        {
                            col.Enabled = enable.Value;
                        }
                        else // unknown event id
                        {
                            ackc = 1;
                        }
                    }
                }

                if (!DisableEventReportAutoSave)
                {
                    EquipmentConfiguration.Instance.SaveEqConfigAsync();
                }
                t.AddSecondary(EnableDisableEventReportAckMessage.Create(new BinaryItem(ackc)));
                logger.Debug(t.Secondary.ToShortString());
                m_messageHandler.SendMessage(t, 5000);
            }
            catch (Exception e)
            {
                logger.Error(e.Message);
            }
        }

        protected void DefineReport(Transaction t)
        {
            try
            {
                // DefineReport expects a list of a data id, which is not read, and a list of
                // pairs, each a report id and a list of variable ids.
                ListItem items = (ListItem)t.Primary.Item;
                ListItem reports = (ListItem)items.Items[1];
                byte drack = 0; // ok
                
                // An empty report list deletes every report and then calls RemoveReportFromEvent
                // with null for the all-reports case.
                if (reports.Length == 0)
                {
                    logger.Info("Delete all reports");
                    EquipmentConfiguration.Instance.EventReportCollection.Clear();
                    EquipmentConfiguration.Instance.EventCollection.RemoveReportFromEvent(null);
                }
                else
                {
                    foreach (ListItem report in reports.Items)
                    {
                        Item id = report.Items[0];
                        ListItem vIds = (ListItem)report.Items[1];
                        // An empty variable list deletes that one report, unlinking it from events
                        // before removing it; an unknown report id is ignored with ack 0.
                        if (vIds.Length == 0)
                        {
                            EventReport ev = EquipmentConfiguration.Instance.EventReportCollection.GetEventReport(id);
                            if (ev != null)
                            {
                                logger.Info(string.Format("Delete report {0}", ev.RptId.Value));
                                EquipmentConfiguration.Instance.EventCollection.RemoveReportFromEvent(ev);
                                EquipmentConfiguration.Instance.EventReportCollection.Remove(ev.RptId);
                            }
                        }
                        else
                        {
                            try
                            {
                                // Unknown variable ids set drack 4, but the report is still added
                                // with its known variables. drack keeps the last failure, so a
                                // report with a bad variable followed by one that throws gives 3.
                                EventReport ev = new EventReport();
                                ev.IsDynamic = true;
                                ev.RptId = EventReport.CreateRptId(report.Items[0].ToString());
                                ev.Description = "Dynamic report";
                                foreach (Item vId in vIds.Items)
                                {
                                    if (EquipmentConfiguration.Instance.VariableCollection.GetVariable(vId) != null)
                                    {
                                        ev.AddVariable(vId);
                                    }
                                    else
                                    {
                                        drack = (byte)4; // unkown variable id
                                    }
                                }
                                EquipmentConfiguration.Instance.EventReportCollection.Add(ev);
                            }
                            catch
                            {
                                drack = (byte)3; // denied, invalid RPTID
                            }
                        }
                    }

                }
                if (!DisableEventReportAutoSave)
                {
                    EquipmentConfiguration.Instance.SaveEqConfigAsync();
                }
                t.AddSecondary(DefineReportAckMessage.Create(new BinaryItem(drack)));
                logger.Debug(t.Secondary.ToShortString());
                if (CommunicationStateModel.Instance.IsCommunicating)
                {
                    m_messageHandler.SendMessage(t, 5000);
                }
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                // A malformed message is answered with IllegalData instead of a define report
                // acknowledgement.
                t.AddSecondary(IllegalData.Create(t.MessageHeader));
                logger.Debug(t.Secondary.ToShortString());
                if (CommunicationStateModel.Instance.IsCommunicating)
                {
                    m_messageHandler.SendMessage(t, 5000);
                }
            }
        }

        /// <summary>
        /// S2F35 carries a data id, which is not read, and a list of pairs of an event id and its
        /// report ids. An empty report list clears that event's links. A non-empty list adds to the
        /// existing links without clearing them first. Valid links are applied even when lrack
        /// reports a failure, and lrack keeps the last failure code. A malformed message is logged
        /// and gets no reply.
        /// </summary>
        protected void LinkReport(Transaction t)
        {
            try
            {
                ListItem items = (ListItem)t.Primary.Item;
                ListItem links = (ListItem)items.Items[1];
                byte lrack = 0; // ok
                foreach (ListItem link in links.Items)
                {
                    Item ceid = link.Items[0];
                    CollectionEvent col = EquipmentConfiguration.Instance.EventCollection.GetCollectionEvent(ceid);
                    if (col != null)
                    {
                        ListItem rIds = (ListItem)link.Items[1];
                        if (rIds.Length == 0) // remove all links
                        {
                            col.ClearReports();
                        }
                        foreach (Item rId in rIds.Items)
                        {
                            EventReport report = EquipmentConfiguration.Instance.EventReportCollection.GetEventReport(rId);
                            if (report != null)
                            {
                                col.AddReport(report);
                            }
                            else
                            {
                                lrack = (byte)5; // denied, unkown report id
                            }
                        }
                    }
                    else
                    {
                        lrack = (byte)3; // denied, unknown event id
                    }
                }
                if (!DisableEventReportAutoSave)
                {
                    EquipmentConfiguration.Instance.SaveEqConfigAsync();
                }
                t.AddSecondary(LinkEventReportAckMessage.Create(new BinaryItem(lrack)));
                logger.Debug(t.Secondary.ToShortString());
                m_messageHandler.SendMessage(t, 5000);
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
            }
        }

    }
}
