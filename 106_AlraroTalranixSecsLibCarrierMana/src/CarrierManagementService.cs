/*
 * Handles host carrier action requests and equipment carrier notifications for load ports kept in
 * a dictionary keyed by port number. SECS transactions posted through PostSecsMessage pass through
 * an ActiveMessageQueue to ProcessMessage, which answers stream 3 function 17 requests through the
 * handler given to SetMessageHandler. Every carrier ID, slot map and accessing status change goes
 * through a StateTransition overload. Each overload checks a per-status transition table and
 * raises a change event only for an allowed move. Dispose stops message intake until Init builds a
 * new queue.
 */
using System;
using System.Collections.Generic;

using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Data;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.Control;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Logger;
using System.Linq;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public class CarrierManagementService : ICarrierManagement, Gem.Behavior.IMessageConsumer
    {
        private ILogger logger;

        /// <summary>
        /// Every reply goes through this handler, so it must be assigned before a reply is sent
        /// while communicating.
        /// </summary>
        private Gem.Behavior.Communication.MessageHandler messageHandler;
        /// <summary>
        /// Created by Init and released by Dispose; while it is null or stopped, incoming
        /// transactions are dropped.
        /// </summary>
        private ActiveMessageQueue messageQueue;
                
        #region events

        public event EventHandler<CarrierActionEventArgs> CarrierActionRequestEvent;

        public event EventHandler<CarrierStateChangedEventArgs<CarrierAccessingStatus>> CarrierAccessingStatusChanged;
        protected virtual void OnCarrierAccessingStatusChanged(CarrierStateChangedEventArgs<CarrierAccessingStatus> e)
        {
            if (CarrierAccessingStatusChanged != null)
            {
                CarrierAccessingStatusChanged(this, e);
            }
        }

        public event EventHandler<CarrierStateChangedEventArgs<CarrierSlotMapStatus>> CarrierSlotMapStatusChanged;
        protected virtual void OnCarrierSlotMapStatusChanged(CarrierStateChangedEventArgs<CarrierSlotMapStatus> e)
        {
            if (CarrierSlotMapStatusChanged != null)
            {
                CarrierSlotMapStatusChanged(this, e);
            }
        }

        public event EventHandler<CarrierStateChangedEventArgs<CarrierIDStatus>> CarrierIDStatusChanged;
        protected virtual void OnCarrierIDStatusChanged(CarrierStateChangedEventArgs<CarrierIDStatus> e)
        {
            if (CarrierIDStatusChanged != null)
            {
                CarrierIDStatusChanged(this, e);
            }
        }

        #endregion

        /// <summary>
        /// The equipment callbacks index this dictionary directly, so an unknown port number there
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<byte, LoadPort> LoadPorts = new Dictionary<byte, LoadPort>();

        #region states

        /// <summary>
        /// Filled once in the constructor and consulted by the StateTransition overloads; any pair
        /// that is not added is rejected.
        /// </summary>
        private readonly StateTransitions<CarrierIDStatus> carrierIDStatusTransitions = new StateTransitions<CarrierIDStatus>();
        private readonly StateTransitions<CarrierSlotMapStatus> carrierSlotMapStatusTransitions = new StateTransitions<CarrierSlotMapStatus>();
        private readonly StateTransitions<CarrierAccessingStatus> carrierAccessingStatusTransitions = new StateTransitions<CarrierAccessingStatus>();
        #endregion

        public CarrierManagementService()
        {
            logger = LogManager.GetInstance().CreateLogger("CarrierManagement");

            // object service init
            OssObjectService.Instance.RegisterService<CarrierObject, Dictionary<string, OssObject>>(new Dictionary<string, OssObject>());

            #region state init

            // From Null the ID status may jump straight to any of the four outcomes; IDNotRead
            // leads only to WaitingForHost or IDVerificationOK, and WaitingForHost resolves to OK
            // or Failed.
            carrierIDStatusTransitions.Add(CarrierIDStatus.Null, CarrierIDStatus.IDNotRead, 2);
            carrierIDStatusTransitions.Add(CarrierIDStatus.Null, CarrierIDStatus.WaitingForHost, 3);
            carrierIDStatusTransitions.Add(CarrierIDStatus.Null, CarrierIDStatus.IDVerificationOK, 4);
            carrierIDStatusTransitions.Add(CarrierIDStatus.Null, CarrierIDStatus.IDVerificationFailed, 5);

            carrierIDStatusTransitions.Add(CarrierIDStatus.IDNotRead, CarrierIDStatus.IDVerificationOK, 6);
            carrierIDStatusTransitions.Add(CarrierIDStatus.IDNotRead, CarrierIDStatus.WaitingForHost, 7);
            carrierIDStatusTransitions.Add(CarrierIDStatus.WaitingForHost, CarrierIDStatus.IDVerificationOK, 8);
            carrierIDStatusTransitions.Add(CarrierIDStatus.WaitingForHost, CarrierIDStatus.IDVerificationFailed, 9);
            carrierIDStatusTransitions.Add(CarrierIDStatus.IDNotRead, CarrierIDStatus.WaitingForHost, 10);
            carrierIDStatusTransitions.Add(CarrierIDStatus.IDNotRead, CarrierIDStatus.IDVerificationOK, 11);


            // The slot map status must leave Null for SlotMapNotRead first, and
            // SlotMapVerificationFailed is reachable only from WaitingForHost.
            carrierSlotMapStatusTransitions.Add(CarrierSlotMapStatus.Null, CarrierSlotMapStatus.SlotMapNotRead, 12);
            carrierSlotMapStatusTransitions.Add(CarrierSlotMapStatus.SlotMapNotRead, CarrierSlotMapStatus.SlotMapVerificationOK, 13);
            carrierSlotMapStatusTransitions.Add(CarrierSlotMapStatus.SlotMapNotRead, CarrierSlotMapStatus.WaitingForHost, 14);
            carrierSlotMapStatusTransitions.Add(CarrierSlotMapStatus.WaitingForHost, CarrierSlotMapStatus.SlotMapVerificationOK, 15);
            carrierSlotMapStatusTransitions.Add(CarrierSlotMapStatus.WaitingForHost, CarrierSlotMapStatus.SlotMapVerificationFailed, 16);

            // The accessing status only moves forward: Null, NotAccessed, InAccess, then
            // CarrierComplete or CarrierStopped.
            carrierAccessingStatusTransitions.Add(CarrierAccessingStatus.Null, CarrierAccessingStatus.NotAccessed, 17);
            carrierAccessingStatusTransitions.Add(CarrierAccessingStatus.NotAccessed, CarrierAccessingStatus.InAccess, 18);
            carrierAccessingStatusTransitions.Add(CarrierAccessingStatus.InAccess, CarrierAccessingStatus.CarrierComplete, 19);
            carrierAccessingStatusTransitions.Add(CarrierAccessingStatus.InAccess, CarrierAccessingStatus.CarrierStopped, 20);
            #endregion

            // Wires the queue, so posted messages are accepted right after construction.
            Init();

            logger.Info("Carrier management service created");
        }

        #region queue

        private void messageQueue_NewMessageReceived(object sender, MessageQueueEventArgs e)
        {
            ProcessMessage(e.Transaction);
        }

        /// <summary>
        /// Queued outgoing transactions are sent only while communicating; otherwise nothing is
        /// done with them.
        /// </summary>
        private void messageQueue_SendMessageEvent(object sender, MessageQueueEventArgs e)
        {
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(e.Transaction, 5000);
            }
        }

        #endregion

        #region callbacks

        /// <summary>
        /// With no subscriber only a warning is logged, and the args keep the code and errors set
        /// by the switch in ProcessCarrierActionRequest.
        /// </summary>
        protected virtual void OnCarrierActionRequest(CarrierActionEventArgs e)
        {
            if (CarrierActionRequestEvent != null)
            {
                CarrierActionRequestEvent(this, e);
            }
            else
            {
                this.logger.Warning("No event handler for carrier action request attached");
            }
        }

        #endregion
               
        public void ChangeTransferStatus(byte portId, LoadPortTransferState portTransferState)
        {
            if (!LoadPorts.ContainsKey(portId)) throw new SecsLibException("Invalid port id");
        }

        /// <summary>
        /// A duplicate port number returns the existing port with its carrier and state unchanged.
        /// </summary>
        public LoadPort CreateLoadPort(byte portNumber)
        {
            logger.Info(String.Format("Create load port {0}", portNumber));
            if (!LoadPorts.ContainsKey(portNumber))
            {
                LoadPorts[portNumber] = new LoadPort(portNumber);
            }
            return LoadPorts[portNumber];
        }

        /// <summary>
        /// An unknown number changes nothing beyond the log entry. A removed port's carrier goes
        /// with it and CarrierRemoved is not raised.
        /// </summary>
        public void DestroyLoadPort(byte portNumber)
        {
            logger.Info(String.Format("Destroy load port {0}", portNumber));
            if (LoadPorts.ContainsKey(portNumber))
            {
                LoadPorts.Remove(portNumber);
            }
        }

        /// <summary>
        /// Afterwards PostSecsMessage ignores transactions because the queue field is null; calling
        /// Init creates a fresh queue.
        /// </summary>
        public void Dispose()
        {
            if (messageQueue != null)
                messageQueue.Dispose();

            messageQueue = null;
        }

        public void Init()
        {
            // queue init
            messageQueue = new ActiveMessageQueue();
            messageQueue.NewMessageReceived += new EventHandler<MessageQueueEventArgs>(messageQueue_NewMessageReceived);
            messageQueue.SendMessageEvent += new EventHandler<MessageQueueEventArgs>(messageQueue_SendMessageEvent);
        }

        public bool IsValidLoadPortId(byte portNumber)
        {
            return LoadPorts.ContainsKey(portNumber);
        }

        #region IMessageConsumer Members

        MessageIdentifier Gem.Behavior.IMessageConsumer.GetIdentifier()
        {
            return MessageIdentifier.F;
        }

        /// <summary>
        /// Transactions are dropped silently when the queue is null or stopped.
        /// </summary>
        void Gem.Behavior.IMessageConsumer.PostSecsMessage(Transaction transaction)
        {
            if (messageQueue != null && !messageQueue.Stopped)
            {
                messageQueue.DispatchMessage(transaction);
            }
        }

        void Gem.Behavior.IMessageConsumer.SetMessageHandler(Gem.Behavior.Communication.MessageHandler handler)
        {
            messageHandler = handler;
        }
        #endregion

        /// <summary>
        /// Answers one carrier action request. A primary item that is not a five-element list gets
        /// an IllegalData reply at once. Otherwise the control state and the port are checked, then
        /// the action is applied and subscribers are notified. The acknowledge code and an error
        /// list are sent back.
        /// </summary>
        private void ProcessCarrierActionRequest(Transaction t)
        {
            // This is an exact type comparison, so only a ListItem itself with exactly five
            // elements passes; a four-element list, for example, is rejected before parsing.
            if (!(t.Primary.Item.GetType() == typeof(ListItem) && (t.Primary.Item as ListItem).Items.Count == 5))
            {
                t.AddSecondary(IllegalData.Create(t.MessageHeader));
                logger.Debug(t.Secondary.ToShortString());
                // The secondary stays attached to the transaction even when it is not sent.
                if (CommunicationStateModel.Instance.IsCommunicating)
                {
                    messageHandler.SendMessage(t, 5000);
                }
                return;
            }
            
            CarrierActionAcknowledgeCode caack = CarrierActionAcknowledgeCode.Acknowledge;
            List<Item> errorItems = new List<Item>();

            CarrierActionRequest car = CarrierActionRequest.Create(t.Primary.Item);

            // The control state is checked before the port, so an unknown port while not remote
            // reports only WrongModeNotRemote.
            if (ControlStateModel.Instance.ControlState != GemControlState.OnlineRemote)
            {
                caack = CarrierActionAcknowledgeCode.WrongModeNotRemote;
                errorItems.Add(new ErrorItem(ErrorCode.NotRemote, "Equipment not in ONLINE/REMOTE state").ToItem());
            }
            else if (!IsValidLoadPortId(car.MaterialPortNumber))
            {
                caack = CarrierActionAcknowledgeCode.InvalidObject;
                errorItems.Add(new ErrorItem(ErrorCode.NoSuchObject, "Load port does not exist").ToItem());
            }
            else
            {
                logger.Info("Recv CarrierAction \"{0}\" for Carrier ({1}) on LoadPort [{2}]", car.CarrierAction, car.CarrierId, car.MaterialPortNumber);
                CarrierActionEventArgs e = new CarrierActionEventArgs(car);

                // check which carrier action is requested
                switch (e.Request.CarrierAction)
                {
                    // Creates a new carrier for the requested ID and associates it, replacing any
                    // carrier already on the port.
                    case CarrierAction.CarrierOut:
                        CarrierObject carrier = new CarrierObject(e.Request.CarrierId, 25); // 25 refers to SEMI E87 standard carrier
                        LoadPorts[e.Request.MaterialPortNumber].Associate(carrier);
                        break;

                    case CarrierAction.CancelCarrier:
                        LoadPorts[e.Request.MaterialPortNumber].CancelAssociation();
                        break;

                    // A port with no carrier passes null, which ProceedWithCarrier ignores.
                    case CarrierAction.ProceedWithCarrier:
                        ProceedWithCarrier(LoadPorts[e.Request.MaterialPortNumber].Carrier);
                        break;

                    // Other actions are preset to a rejection code with one error entry, and
                    // subscribers may still change both.
                    default:
                        e.CAACK = CarrierActionAcknowledgeCode.WrongModeNotRemote;
                        e.ErrorList.Add(new ErrorItem(ErrorCode.OnlineLocalRejected, "Action not supported by Equipment"));
                        break;
                }

                OnCarrierActionRequest(e);	//invokes handler for carrier action request (should change caack, errorlist)

                // In this branch the reply code and errors come only from the event args after the
                // handlers have run.
                caack = e.CAACK;
                foreach (ErrorItem ei in e.ErrorList)
                {
                    errorItems.Add(ei.ToItem());
                }
            }

            // construct requested list item from items
            ListItem sectionList = new ListItem(
                new UInt1Item((byte)caack),
                new ListItem(errorItems));

            // The reply body lists the acknowledge code as a one-byte item and a nested list of
            // error items, which is empty when no error was recorded.
            t.AddSecondary(CarrierActionAcknowledgeMessage.Create(sectionList));

            logger.Debug(t.Secondary.ToShortString());
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(t, 5000);
            }
        }
     
        /// <summary>
        /// Other open transactions are logged as unknown. Any exception during processing is logged
        /// and swallowed so it does not escape the queue's receive event.
        /// </summary>
        private void ProcessMessage(Transaction transaction)
        {
            try
            {
                if (transaction.Primary.IsMessage(3, 17))
                {
                    ProcessCarrierActionRequest(transaction);
                }
                else if (transaction.IsOpen)
                {
                    logger.Warning(String.Format("Unknown message in carrier management - {0}", transaction.Primary.ToShortString()));
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }

        }

        /// <summary>
        /// If the table allows the move from the current status, the old state is recorded and the
        /// carrier switches before the event fires, so handlers already see the new state. A
        /// disallowed move returns false and raises no event.
        /// </summary>
        public bool StateTransition(CarrierObject carrier, CarrierIDStatus to)
        {
            if (carrierIDStatusTransitions.Contains(carrier.CarrierIDStatus, to))
            {
                CarrierIDStatus oldState = carrier.CarrierIDStatus;
                carrier.Transition(to);
                OnCarrierIDStatusChanged(new CarrierStateChangedEventArgs<CarrierIDStatus>(oldState, to, carrier));
                return true;
            }
            return false;
        }
        /// <summary>
        /// Follows the same sequence for the slot map; for example, SlotMapNotRead to
        /// SlotMapVerificationFailed is not in the table and returns false.
        /// </summary>
        public bool StateTransition(CarrierObject carrier, CarrierSlotMapStatus to)
        {
            if (carrierSlotMapStatusTransitions.Contains(carrier.SlotMapStatus, to))
            {
                CarrierSlotMapStatus oldState = carrier.SlotMapStatus;
                carrier.Transition(to);
                OnCarrierSlotMapStatusChanged(new CarrierStateChangedEventArgs<CarrierSlotMapStatus>(oldState, to, carrier));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same sequence for accessing status; for example, CarrierComplete to InAccess
        /// returns false.
        /// </summary>
        public bool StateTransition(CarrierObject carrier, CarrierAccessingStatus to)
        {
            if (carrierAccessingStatusTransitions.Contains(carrier.CarrierAccessingStatus, to))
            {
                CarrierAccessingStatus oldState = carrier.CarrierAccessingStatus;
                carrier.Transition(to);
                OnCarrierAccessingStatusChanged(new CarrierStateChangedEventArgs<CarrierAccessingStatus>(oldState, to, carrier));
                return true;
            }
            return false;
        }

        private void ProceedWithCarrier(byte loadPort)
        {
            ProceedWithCarrier(LoadPorts[loadPort].Carrier);
        }

        private void ProceedWithCarrier(string carrierID)
        {
            ProceedWithCarrier(OssObjectService.Instance.GetObject<CarrierObject>(carrierID));
        }

        /// <summary>
        /// Confirms only the statuses still waiting for the host; any other ID or slot map status
        /// is left as it is.
        /// </summary>
        private void ProceedWithCarrier(CarrierObject carrier)
        {
            if (carrier == null) return;

            if (carrier.CarrierIDStatus == CarrierIDStatus.WaitingForHost)
            {
                StateTransition(carrier, CarrierIDStatus.IDVerificationOK);
            }

            if (carrier.SlotMapStatus == CarrierSlotMapStatus.WaitingForHost)
            {
                StateTransition(carrier, CarrierSlotMapStatus.SlotMapVerificationOK);
            }
        }

        #region noteq interface implementation
        /// <summary>
        /// The generated ID is the word Carrier plus the port number, so port 2 gives Carrier2, and
        /// a later CarrierIDRead with a different ID requests WaitingForHost.
        /// </summary>
        void ICarrierEquipmentAccess.CarrierPlaced(byte loadPort)
        {
            ((ICarrierEquipmentAccess)this).CarrierPlaced(loadPort, "Carrier" + loadPort);
        }

        /// <summary>
        /// Always associates a new carrier, replacing any carrier already on the port; the port
        /// must exist.
        /// </summary>
        void ICarrierEquipmentAccess.CarrierPlaced(byte loadPort, string carrierID)
        {
            CarrierObject carrier = new CarrierObject(carrierID, 25); // 25 refers to SEMI E87 standard carrier
            LoadPorts[loadPort].Associate(carrier);
        }

        /// <summary>
        /// Raises the port's CarrierRemoved even when no carrier is present.
        /// </summary>
        void ICarrierEquipmentAccess.CarrierRemoved(byte loadPort)
        {
            LoadPorts[loadPort].CancelAssociation();
        }

        /// <summary>
        /// Requires a port that holds a carrier. The read ID is stored in every case. A match
        /// requests IDVerificationOK and a mismatch requests WaitingForHost. String Equals is
        /// case-sensitive, so an expected Carrier1 and a read CARRIER1 do not match. A move the
        /// table rejects simply returns false.
        /// </summary>
        void ICarrierEquipmentAccess.CarrierIDRead(byte loadPort, string carrierID)
        {
            // The read ID is compared with the expected one before it is stored.
            bool idMatches = LoadPorts[loadPort].Carrier.CarrierID.Equals(carrierID);
            LoadPorts[loadPort].Carrier.CarrierID = carrierID;

            if (idMatches)
            {
                StateTransition(LoadPorts[loadPort].Carrier, CarrierIDStatus.IDVerificationOK);
            }
            else
            {
                StateTransition(LoadPorts[loadPort].Carrier, CarrierIDStatus.WaitingForHost);
            }
        }

        void ICarrierEquipmentAccess.CarrierIDReadFailed(byte loadPort)
        {
        }

        /// <summary>
        /// A carrier with no stored map always counts as a mismatch. The comparison goes element by
        /// element, in order. From the Null slot map status neither target is allowed, so only the
        /// stored map changes.
        /// </summary>
        void ICarrierEquipmentAccess.SlotMapRead(byte loadPort, SlotStatus[] slotMap)
        {
            // The read map is compared with the expected one before it is stored.
            bool mapMatches = LoadPorts[loadPort].Carrier.SlotMap != null
                && System.Linq.Enumerable.SequenceEqual(LoadPorts[loadPort].Carrier.SlotMap, slotMap);
            LoadPorts[loadPort].Carrier.SlotMap = slotMap;

            if (mapMatches)
            {
                StateTransition(LoadPorts[loadPort].Carrier, CarrierSlotMapStatus.SlotMapVerificationOK);
            }
            else
            {
                StateTransition(LoadPorts[loadPort].Carrier, CarrierSlotMapStatus.WaitingForHost);
            }
        }

        void ICarrierEquipmentAccess.SlotMapReadFailed(byte loadPort)
        {
        }

        /// <summary>
        /// Stores the map with no state change or event; the port must hold a carrier.
        /// </summary>
        void ICarrierEquipmentAccess.ContentMapRead(byte loadPort, CarrierContent[] contentMap)
        {
            LoadPorts[loadPort].Carrier.ContentMap = contentMap;
        }
        #endregion
    }
}
