using System;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// Notifies the equipment that a carrier previously bound is no longer present.
    /// </summary>
    public sealed class CancelBindRequest
    {
        /// <summary>
        /// Port 0 means "not given", so port 0 cannot be used on its own without a carrier id.
        /// </summary>
        public CancelBindRequest(string carrierIdentifier, byte loadPortIdentifier)
        {
            // Throws only when both are missing; both can be set at once.
            if (string.IsNullOrWhiteSpace(carrierIdentifier) && loadPortIdentifier == 0)
            {
                throw new ArgumentException("Either carrierIdentifier or loadPortIdentifier must be set. Both must not be empty.");
            }

            CarrierIdentifier = carrierIdentifier;
            LoadPortIdentifier = loadPortIdentifier;
        }
        
        /// <summary>
        /// Logical number of carrier
        /// </summary>
        public string CarrierIdentifier { get; }
        
        /// <summary>
        /// Load port where cancel bind event occurred. Range 0-255
        /// </summary>
        public byte LoadPortIdentifier { get; }

        public static CancelBindRequest FromCarrier(string carrierIdentifier)
        {
            // The port is left at 0, which means no port.
            return new CancelBindRequest(carrierIdentifier, 0);
        }

        public static CancelBindRequest FromLoadPort(byte loadPortIdentifier)
        {
            // The carrier id is set to empty, so the port must not be 0.
            return new CancelBindRequest(string.Empty, loadPortIdentifier);
        }
    }
}
