namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    /// <summary>
    /// Event argument to tell FabLink that a <see cref="LoadPort"/> is ready to unload.
    /// </summary>
    public class LoadPortReadyToUnloadArguments
    {
        /// <summary>
        /// Only the port number; no validation.
        /// </summary>
        public LoadPortReadyToUnloadArguments(byte loadPortIdentifier)
        {
            this.LoadPortIdentifier = loadPortIdentifier;
        }

        /// <summary>
        /// Gets the unique identifier of the load port.
        /// </summary>
        /// <remarks>Number of the port.</remarks>
        public byte LoadPortIdentifier { get; }
    }
}
