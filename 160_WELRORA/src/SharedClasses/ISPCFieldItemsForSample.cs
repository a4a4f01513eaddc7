/*
 * Pairs one sample with a field and the item value chosen for it.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCFieldItemsForSample
    {
        int FieldNr { get; set; }

        string FieldName { get; set; }

        int SampleNr { get; set; }

        int ItemsNr { get; set; }

        string ItemValue { get; set; }
    }
}
