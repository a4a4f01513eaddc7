namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    /// <summary>
    /// Class with information needed by the host to synchronize FabLink and host CarrierId data / properties.
    /// </summary>
    /// <remarks>Contains all possible event arguments for notification <see cref="CarrierIdManager.NotifyCarrierIdReaderAvailable"/></remarks>
    public sealed class CarrierIdReaderAvailableArguments
    {
        /// <summary>
        /// Plain flag message with no validation.
        /// </summary>
        public CarrierIdReaderAvailableArguments(byte loadPortIdentifier, bool idReaderAvailable)
        {
            this.LoadPortIdentifier = loadPortIdentifier;
            this.IdReaderAvailable = idReaderAvailable;
        }

        /// <summary>
        /// Gets the load port identifier where the carrier was read.
        /// </summary>
        /// <value>
        /// The load port identifier.
        /// </value>
        /// <remarks>This property is propagated to the host in the synchronization command.</remarks>
        public byte LoadPortIdentifier { get; }

        /// <summary>
        /// Gets a value indicating whether bool value on whether an ID reader of a load port is available / functioning or not.
        /// </summary>
        /// <value>
        /// Bool value indicating availability status of an ID reader.
        /// </value>
        /// <remarks> Flag is propagated to the host in the synchronization command.</remarks>
        public bool IdReaderAvailable { get; }
    }
}
