/*
 * Byte-sized limit definition codes 1 to 4, each with one alias. Because 0 has no name,
 * default(VariableLimtDefinitionAcknowledgeCode) prints as 0.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum VariableLimtDefinitionAcknowledgeCode : byte
    {
        VariableNotExists = 1,
        NoLimitsCapability,
        VariableRepeated,
        ErrorDescribedinLimitAck,
        VidIsNotDefined = VariableNotExists,
        AttributeDoesNotExist = NoLimitsCapability,
        VidIsRepeated = VariableRepeated,
        LimitValueError = ErrorDescribedinLimitAck
    }
}
