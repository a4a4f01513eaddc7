namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement
{
    /// <summary>
    /// Represents the content information of a carrier
    /// </summary>
    public class CarrierContent
    {
        /// <summary>
        /// Lot id
        /// </summary>
        public string LotIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Substrate id
        /// </summary>
        public string SubstrateIdentifier { get; set; } = string.Empty;
    }
}
