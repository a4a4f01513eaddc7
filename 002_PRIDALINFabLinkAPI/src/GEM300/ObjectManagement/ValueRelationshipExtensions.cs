/*
 * Maps a ValueRelationship to the short lowercase token used in an XML filter expression, through
 * one extension method that switches over ten named relationships. The class is internal, so only
 * code in the same assembly can call ToXmlValue.
 */
namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    using System;

    /// <summary>
    /// Contains extension methods for <see cref="ValueRelationship"/>.
    /// </summary>
    internal static class ValueRelationshipExtensions
    {
        /// <summary>
        /// Converts the specified ValueRelationship to a correct XML expression.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The XML expression.</returns>
        public static string ToXmlValue(this ValueRelationship value)
        {
            // Each case returns a fixed string; for example, AttributeAbsent yields "absent" and
            // LessThanOrEqualTo yields "le".
            switch (value)
            {
                case ValueRelationship.EqualTo:
                    return "eq";
                case ValueRelationship.NotEqualTo:
                    return "ne";
                case ValueRelationship.LessThan:
                    return "lt";
                case ValueRelationship.LessThanOrEqualTo:
                    return "le";
                case ValueRelationship.GreaterThan:
                    return "gt";
                case ValueRelationship.GreaterThanOrEqualTo:
                    return "ge";
                case ValueRelationship.AttributePresent:
                    return "present";
                case ValueRelationship.AttributeAbsent:
                    return "absent";
                case ValueRelationship.Contained:
                    return "contained";
                case ValueRelationship.NotContained:
                    return "notcontained";
                default:
                    // Any value outside the ten cases, such as an integer cast to the enum, throws
                    // instead of producing a token.
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Unknown relationship");
            }
        }
    }
}
