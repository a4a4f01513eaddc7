/*
 * Names one result code group; group number 0 is the None group.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCResultcodeGroup
    {
        int GroupNr { get; set; }

        string GroupName { get; set; }
    }
}
