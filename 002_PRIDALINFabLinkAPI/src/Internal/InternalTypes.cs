/*
 * Plain mutable state records for performance tracking, load ports and substrate locations. Only
 * LoadPortData has logic: it keeps the last transfer state other than OutOfService, so that value
 * is still there while the port is out of service.
 */
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;
using System;
using System.Xml.Serialization;
using PRIDALIN.FabLink.API.Internal;
using PRIDALIN.FabLink.API.Internal.Messages;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.VFLCommunication.ExtendedServices;
using PRIDALIN.FabLink.VFLCommunication.Messaging;

namespace PRIDALIN.FabLink.API.Internal
{
    public class EptData
    {
        public TrackingState State { get; set; }
        public BlockedReason? BlockedReason { get; set; }
        public string ReasonText { get; set; }
        public string TaskName { get; set; }
        public TaskType? TaskType { get; set; }
    }

    public class LoadPortData
    {
        /// <summary>
        /// Backing field for TransferState. It starts at ReadyToLoad, the same as
        /// LastInServiceState, so both agree before the first set.
        /// </summary>
        LoadPortTransferState transferState = LoadPortTransferState.ReadyToLoad;
        public LoadPortTransferState LastInServiceState { get; set; } = LoadPortTransferState.ReadyToLoad;
        public LoadPortTransferState TransferState
        {
            get => transferState;
            set
            {
                transferState = value;
                // OutOfService is stored in TransferState but never copied here. After setting
                // some state X and then OutOfService, TransferState is OutOfService and
                // LastInServiceState still holds X.
                if (value != LoadPortTransferState.OutOfService)
                    LastInServiceState = value;
            }
        }

        public LoadPortAssociationState AssociationState { get; set; }
        public LoadPortReservationState ReservationState { get; set; }
        public LoadPortAccessMode AccessMode { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string CurrentCarrier { get; set; } = string.Empty;
        public bool ReaderAvailable { get; set; } = true;
    }

    public class LocationData
    {
        public SubstrateLocationType Type { get; set; }
        public BatchLocationOccupationState? BatchLocationState { get; set; }
        /// <summary>
        /// A string that defaults to "False", not a bool.
        /// </summary>
        public string DisableEvents { get; set; } = "False";
        public string SubstrateIdentifier { get; set; }
        public SubstrateLocationOccupationState? SubstrateLocationState { get; set; }
        public List<string> SubstrateIdentifierMap { get; set; }
    }
}
