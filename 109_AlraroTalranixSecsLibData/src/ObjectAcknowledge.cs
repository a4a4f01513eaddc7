/*
 * A byte-sized object acknowledge: 0 for success and 1 for error, each with aliases.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum ObjectAcknowledge : byte
    {
        Successful = 0,
        Error = 1,
        Acknowledge = Successful,
        DeniedAtLeastOneObjectSpecified = Error
    }
}
