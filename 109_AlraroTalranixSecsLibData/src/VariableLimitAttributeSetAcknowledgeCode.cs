/*
 * Limit set acknowledge codes start at 1, so the six members that follow take 2 through 7 in
 * order.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum VariableLimitAttributeSetAcknowledgeCode
    {
        LimitIdNotExits = 1,
        UpperDbAboveMax,
        LowerDbBeneathMin,
        IllegalFormatUpperDbLowerDb,
        AsciiValueCannotBeParsed,
        DuplicateLimitDefinition,
        OtherError,
        /// <summary>
        /// The aliases reuse values 2 to 5 and 7, and DuplicateLimitDefinition, at 6, has no alias.
        /// </summary>
        UpperBoundViolation = UpperDbAboveMax,
        LowerBoundViolation = LowerDbBeneathMin,
        VidHomogenousConstraint = IllegalFormatUpperDbLowerDb,
        InvalidLimitValues = AsciiValueCannotBeParsed,
        OutsideLimits = OtherError
    }
}
