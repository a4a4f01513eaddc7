/*
 * Named values, keyed by string, that expression evaluators can use.
 */
using System.Collections.Generic;

namespace WELRORA.SigmaInterfaces
{
    public interface IEnvironmentForExpressionEvaluators
    {
        IDictionary<string, object> Data { get; }
    }
}
