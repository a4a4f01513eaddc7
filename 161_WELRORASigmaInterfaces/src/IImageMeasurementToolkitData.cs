/*
 * One measurement result with a label, a type, a value, and its row and column.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface IImageMeasurementToolkitData
    {
        string Label { get; }
        string Type { get; }
        double Value { get; }
        double Row { get; }
        double Column { get; }
    }
}
