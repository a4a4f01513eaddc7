namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    /// <summary>
    /// Event argument to tell FabLink that a <see cref="LoadPort"/> has changed it's transfer state.
    /// </summary>
    public class LoadPortTransferStateArguments
    {
        /// <summary>
        /// No check that the transfer state is a defined member.
        /// </summary>
        public LoadPortTransferStateArguments(byte loadPortIdentifier, LoadPortTransferState transferState)
        {
            this.LoadPortIdentifier = loadPortIdentifier;
            this.TransferState = transferState;
        }

        /// <summary>
        /// Gets the unique identifier of the load port.
        /// </summary>
        /// <remarks>Number of the port.</remarks>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Gets the new transfer state.
        /// </summary>
        public LoadPortTransferState TransferState { get; }
    }
}
