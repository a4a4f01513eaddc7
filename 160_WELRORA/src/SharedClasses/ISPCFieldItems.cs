/*
 * One selectable value of an SPC field, linked back to that field through FieldReference and
 * FieldNr.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCFieldItems : ISPCContainsFilteredForTester
    {
        int FieldNr { get; set; }

        int ItemNr { get; set; }

        string ItemValue { get; set; }

        int IndexNr { get; set; }

        ISPCFields FieldReference { get; }
    }
}
