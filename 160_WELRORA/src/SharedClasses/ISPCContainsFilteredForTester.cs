/*
 * A settable flag marking an SPC object as filtered for the tester.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCContainsFilteredForTester
    {
        bool FilteredForTester { get; set; }
    }
}
