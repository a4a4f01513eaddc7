/*
 * Holds a single-character bincode and whether the item was tested.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IBincodeData
    {
        bool IsTested { get; set; }
        char Bincode { get; set; }
    }
}
