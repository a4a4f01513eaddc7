/*
 * Records which item of a field was chosen for a sample.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCSampleFields
    {
        int SampleNr { get; }

        int FieldNr { get; }

        int ItemNr { get; }

        ISPCFieldItems FieldItems { get; }
    }
}
