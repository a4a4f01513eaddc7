using WELRORA.SigmaInterfaces;

namespace WELRORA.LeadframeDatastructures
{
    /// <summary>
    /// One recipe stored on a peripheral under a file name of its own, in the same JSON as its export.
    /// </summary>
    public partial class MagazineParameters
    {
        public void SaveToPeripheral(IStoreFiles peripheral, string fileName)
        {
            peripheral.WriteAllBytes(fileName, GetConfiguration());
        }

        public static MagazineParameters FromPeripheral(IStoreFiles peripheral, string fileName)
        {
            return PeripheralJson.FromPeripheral<MagazineParameters>(peripheral, fileName,
                ApplicationErrorsLeadframeDataStructureRelated.CannotReadMagazineParameters);
        }
    }
}
