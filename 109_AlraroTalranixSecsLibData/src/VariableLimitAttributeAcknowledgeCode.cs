/*
 * Byte-sized limit attribute codes: the members after OK take 1, 2 and 3 in order, and two aliases
 * reuse 0 and 1.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum VariableLimitAttributeAcknowledgeCode : byte
    {
        OK = 0,
        LimitAttributeDefinitionError,
        CannotPerformNow,
        OtherError,
        Successful = OK,
        InvalidParameter = LimitAttributeDefinitionError
    }
}
