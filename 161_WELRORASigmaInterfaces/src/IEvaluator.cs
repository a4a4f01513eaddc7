/*
 * Evaluates an expression string against an environment of named data, and is found through MEF as
 * IEvaluator.
 */
using System.ComponentModel.Composition;

namespace WELRORA.SigmaInterfaces
{
    [InheritedExport(typeof(IEvaluator))]
    public interface IEvaluator
    {
        /// <summary>
        /// TryEval returns a success flag with the result as a tuple, while Eval returns the result
        /// alone.
        /// </summary>
        object Eval(IEnvironmentForExpressionEvaluators environment, string expression);
        (bool success, object result) TryEval(IEnvironmentForExpressionEvaluators environment, string expression);
    }
}
