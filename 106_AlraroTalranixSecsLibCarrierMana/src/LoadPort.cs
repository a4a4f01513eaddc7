/*
 * Holds one load port's transfer state, access mode and associated carrier. It raises events when
 * a carrier is associated or removed and when a transfer state change is accepted. The transfer
 * state changes only through StateTransition, which checks a table built in the constructor. The
 * carrier is set only by Associate and CancelAssociation, which CarrierManagementService calls for
 * host actions and equipment notifications.
 */
using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Logger;

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    public class LoadPort
    {
        private ILogger logger;

        #region events
        public event EventHandler<TransferStateChangedEventArgs> TransferStateChanged;
        protected virtual void OnTransferStateChanged(TransferStateChangedEventArgs e)
        {
            if (TransferStateChanged != null)
            {
                TransferStateChanged(this, e);
            }
        }

        public event EventHandler CarrierPlaced;
        protected virtual void OnCarrierPlaced(EventArgs e)
        {
            if (CarrierPlaced != null)
            {
                CarrierPlaced(this, e);
            }
        }

        public event EventHandler CarrierRemoved;
        protected virtual void OnCarrierRemoved(EventArgs e)
        {
            if (CarrierRemoved != null)
            {
                CarrierRemoved(this, e);
            }
        }
        #endregion


        #region props
        public ushort PortNumber { get; private set; }
        public LoadPortTransferState TransferState { get; private set; }
        public AccessMode AccessMode { get; set; }
        public CarrierObject Carrier { get; private set; }
        public Boolean IsAssociated
        {
            get
            {
                return (Carrier != null);
            }
        }
        #endregion

        #region transitions
        StateTransitions<LoadPortTransferState> loadPortTransitions = new StateTransitions<LoadPortTransferState>();
        #endregion

        /// <summary>
        /// This constructor is internal, so ports come from
        /// CarrierManagementService.CreateLoadPort. A new port starts in Null with MANUAL access
        /// and no carrier.
        /// </summary>
        internal LoadPort(ushort portNumber)
        {
            logger = LogManager.GetInstance().CreateLogger(String.Format("LoadPort {0}", portNumber));
            PortNumber = portNumber;
            TransferState = LoadPortTransferState.Null;
            AccessMode = AccessMode.MANUAL;

            // Null to Null is listed, so requesting Null from Null succeeds and raises the event
            // again. Because Null and OutOfService share the value 0, these entries also cover
            // OutOfService.
            loadPortTransitions.Add(LoadPortTransferState.Null, LoadPortTransferState.Null, 1);
            loadPortTransitions.Add(LoadPortTransferState.Null, LoadPortTransferState.InService, 1);
            loadPortTransitions.Add(LoadPortTransferState.Null, LoadPortTransferState.InService, 2);
            loadPortTransitions.Add(LoadPortTransferState.InService, LoadPortTransferState.Null, 3);
            loadPortTransitions.Add(LoadPortTransferState.InService, LoadPortTransferState.TransferReady, 4);
            loadPortTransitions.Add(LoadPortTransferState.InService, LoadPortTransferState.TransferBlocked, 4);
            loadPortTransitions.Add(LoadPortTransferState.TransferReady, LoadPortTransferState.ReadyToLoad, 5);
            loadPortTransitions.Add(LoadPortTransferState.TransferReady, LoadPortTransferState.ReadyToUnload, 5);
            loadPortTransitions.Add(LoadPortTransferState.ReadyToLoad, LoadPortTransferState.TransferBlocked, 6);
            loadPortTransitions.Add(LoadPortTransferState.ReadyToUnload, LoadPortTransferState.TransferBlocked, 7);
            loadPortTransitions.Add(LoadPortTransferState.TransferBlocked, LoadPortTransferState.ReadyToLoad, 8);
            loadPortTransitions.Add(LoadPortTransferState.TransferBlocked, LoadPortTransferState.ReadyToUnload, 9);
            loadPortTransitions.Add(LoadPortTransferState.TransferBlocked, LoadPortTransferState.TransferReady, 10);

            logger.Info("Load port created");
        }

        /// <summary>
        /// Replaces any current carrier without raising CarrierRemoved. The carrier must be
        /// non-null because its ID is logged first.
        /// </summary>
        public void Associate(CarrierObject carrier)
        {
            logger.Info(String.Format("Load port assoziation with carrier {0}", carrier.CarrierID));
            Carrier = carrier;
            OnCarrierPlaced(EventArgs.Empty);
        }

        /// <summary>
        /// Raises CarrierRemoved even when no carrier was associated.
        /// </summary>
        public void CancelAssociation()
        {
            logger.Info("Cancel load port association");
            Carrier = null;
            OnCarrierRemoved(EventArgs.Empty);
        }

        /// <summary>
        /// This is a bitwise test on the flag values. In InService (7), a check for ReadyToLoad (2)
        /// gives 7 &amp; 2 = 2 and returns true. A check for Null or OutOfService (0) always
        /// returns false.
        /// </summary>
        public bool IsInState(LoadPortTransferState state)
        {
            return ((TransferState & state) > 0);
        }


        #region state machine
        /// <summary>
        /// Only the port number and the new state reach the event. The state is assigned first, so
        /// handlers read the updated TransferState.
        /// </summary>
        public bool StateTransition(LoadPortTransferState to)
        {
            if (loadPortTransitions.Contains(TransferState, to))
            {
                logger.Info(String.Format("Change transfer state to {0}", to.ToString()));
                TransferState = to;
                OnTransferStateChanged(new TransferStateChangedEventArgs(PortNumber, to));
                return true;
            }
            return false;
        }
        #endregion

    }
}
