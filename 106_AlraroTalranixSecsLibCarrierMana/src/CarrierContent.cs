/*
 * Holds the lot and substrate IDs for one carrier slot; any ID a constructor is not given becomes
 * an empty string rather than null.
 */
namespace Alraro.Talranix.SecsLib.CarrierManagement
{
	public class CarrierContent
	{
		public string LotID { get; set; }
		public string SubstrateID { get; set; }

		public CarrierContent()
		{
			LotID = "";
			SubstrateID = "";
		}

		public CarrierContent(string substrateId)
		{
			SubstrateID = substrateId;
			LotID = "";
		}

		public CarrierContent(string lotId, string substrateId)
		{
			LotID = lotId;
			SubstrateID = substrateId;
		}
	}
}
