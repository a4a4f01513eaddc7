/*
 * Describes one SPC field: its number, name, control byte and input mask.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCFields
    {
        int FieldNr { get; set; }

        string Name { get; set; }

        byte FieldControl { get; set; }

        string InputMask { get; set; }
    }
}
