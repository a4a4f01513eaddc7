namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Notifications
{
    using PRIDALIN.FabLink.API.GEM300.Common;

    /// <summary>
    /// Argument class for <see cref="CarrierManager.NotifyMaterialAvailabilityChanged"/>.
    /// </summary>
    public sealed class MaterialAvailabilityChangedArguments
    {
        /// <summary>
        /// Note that the argument order is flag first, then port.
        /// </summary>
        public MaterialAvailabilityChangedArguments(bool isMaterialAvailable, byte loadPortNumber)
        {
            this.IsMaterialAvailable = isMaterialAvailable;
            this.LoadPortNumber = loadPortNumber;
        }

        /// <summary>
        /// Gets the information about material availability.
        /// </summary>
        /// <value>
        ///   <c>true</c> if material is available at the load port, <c>false</c> otherwise.
        /// </value>
        public bool IsMaterialAvailable { get; }

        /// <summary>
        /// Gets the load port number of which the material availability has changed.
        /// </summary>
        public byte LoadPortNumber { get; }
    }
}
