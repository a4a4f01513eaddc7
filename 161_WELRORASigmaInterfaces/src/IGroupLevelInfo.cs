/*
 * One grouping level: the field it groups by and its title.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IGroupLevelInfo
    {
        string FieldName { get; }
        string Title { get; }
    }
}
