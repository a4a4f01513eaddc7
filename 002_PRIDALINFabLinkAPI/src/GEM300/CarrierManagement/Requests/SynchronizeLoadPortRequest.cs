namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    using PRIDALIN.FabLink.API.Internal;

    /// <summary>
    ///   Synchronize load port data.
    /// </summary>
    public class SynchronizeLoadPortRequest
    {
        /// <summary>
        /// data must be non-null because its fields are read directly. Only four state values are
        /// taken from it.
        /// </summary>
        internal SynchronizeLoadPortRequest(byte identifier, LoadPortData data)
        {
            this.LoadPortIdentifier = identifier;
            // Snapshot at construction; later changes to data are not reflected here.
            this.TransferState      = data.TransferState;
            this.AccessMode         = data.AccessMode;
            this.AssociationState   = data.AssociationState;
            this.ReservationState   = data.ReservationState;
        }

        /// <summary>
        /// Gets the number of the load port.
        /// </summary>
        /// <value>
        /// The load port identifier.
        /// </value>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Gets the FabLink state of the load port.
        /// </summary>
        /// <value>
        /// The transfer state.
        /// </value>
        public LoadPortTransferState TransferState { get; }

        /// <summary>
        /// Gets the access mode.
        /// </summary>
        /// <value>
        /// The access mode.
        /// </value>
        public LoadPortAccessMode AccessMode { get; }

        /// <summary>
        /// Gets the association state.
        /// </summary>
        /// <value>
        /// The association state.
        /// </value>
        public LoadPortAssociationState AssociationState { get; }

        /// <summary>
        /// Gets the reservation state.
        /// </summary>
        /// <value>
        /// The reservation state.
        /// </value>
        public LoadPortReservationState ReservationState { get; }
    }
}
