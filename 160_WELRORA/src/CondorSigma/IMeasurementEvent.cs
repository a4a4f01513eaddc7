/*
 * An event tied to a sample index and an event type, with matching header and value strings.
 */
namespace WELRORA.CondorSigma
{
    public interface IMeasurementEvent
    {
        uint SampleIndex { get; }
        MeasurementEventType MeasurementEventType { get; }
        string[] GetHeaders();
        string[] GetArrayOfStrings();
    }
}
