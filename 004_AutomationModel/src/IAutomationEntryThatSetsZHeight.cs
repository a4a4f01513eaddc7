/*
 * Entries implementing this report a detected surface Z height through an out value that may be
 * null.
 */
namespace AutomationModel
{
    public interface IAutomationEntryThatSetsZHeight
    {
        void GetDetectSurfaceZHeight(out double? zheight);
    }
}
