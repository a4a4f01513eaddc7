/*
 * A settable flag marking an SPC object as filtered for the user group.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCContainsFilteredForUserGroup
    {
        bool FilteredForUserGroup { get; set; }
    }
}
