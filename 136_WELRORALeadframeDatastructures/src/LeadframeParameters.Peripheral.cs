using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// One recipe stored on a peripheral under a file name of its own, in the same JSON as its export.
    /// </summary>
    public partial class LeadframeParameters
    {
        public void SaveToPeripheral(IStoreFiles peripheral, string fileName)
        {
            peripheral.WriteAllBytes(fileName, GetConfiguration());
        }

        public static LeadframeParameters FromPeripheral(IStoreFiles peripheral, string fileName)
        {
            return PeripheralJson.FromPeripheral<LeadframeParameters>(peripheral, fileName,
                ApplicationErrorsLeadframeDataStructureRelated.CannotReadLeadframeParameters);
        }
    }
}
