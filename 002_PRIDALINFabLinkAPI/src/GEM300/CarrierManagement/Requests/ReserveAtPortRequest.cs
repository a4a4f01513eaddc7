namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    ///     Reserve at port request.
    /// </summary>
    public sealed class ReserveAtPortRequest
    {
        /// <summary>
        /// Any byte is accepted as the port number; no range check is done here.
        /// </summary>
        public ReserveAtPortRequest(byte loadPortIdentifier)
        {
            this.LoadPortIdentifier = loadPortIdentifier;
        }

        /// <summary>
        /// Gets the load port identifier.
        /// </summary>
        /// <value>
        /// The load port identifier.
        /// </value>
        public byte LoadPortIdentifier { get; }
    }
}
