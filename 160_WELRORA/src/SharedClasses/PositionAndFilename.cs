/*
 * Pairs a stage position with a file name; it has no behavior.
 */
namespace WELRORA.SharedClasses
{
    public class PositionAndFilename
    {
        public MoveApi.Position Position;
        public string Filename;
    }
}
