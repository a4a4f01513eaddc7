/*
 * Implementers report their current offset and a maximum offset, both as Positions.
 */
namespace AutomationModel
{
    public interface IHaveOffset
    {
        WELRORA.MoveApi.Position GetOffset();
        WELRORA.MoveApi.Position GetMaxOffset();
    }
}
