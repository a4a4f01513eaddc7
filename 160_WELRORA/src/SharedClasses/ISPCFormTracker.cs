/*
 * Holds the field tracker that can be passed along when SPC forms are imported.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCFormTracker
    {
        IImportTracker<int, int?> FieldTracker { get; }
    }
}
