/*
 * Reads SPC control limits and pinch parameters from a method definition. GetMethodControlLimits
 * finds the first test result definition of the requested type and scales each of its five limits
 * by a factor. A limit is reported as null when it is missing or unbounded.
 * GetMethodPinchParameters returns null, with a trace message, when there is no method or the
 * method carries no pinch parameters.
 */
using System.Diagnostics;
using System.Linq;
using WELRORA.CondorSigma;
using WELRORA.Methods;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.Services
{
    public static class MethodSettingsServices
    {
        public static void GetMethodControlLimits(IMethod imethod, TestResultType @resulttype, 
                                                  double factor, out double? min, 
                                                  out double? lcl, out double? agl, 
                                                  out double? ucl, out double? max)
        {
            // All five outputs start as null, so an early return for a missing method, definition
            // or SPCParameters reports every limit as absent.
            min = lcl = agl = ucl = max = null;
            if(imethod == null)
            {
                return;
            }

            var testResultDefinition = imethod.TestResultDefinitions.FirstOrDefault(d => d.TestResultType == @resulttype);

            if(testResultDefinition == null)
            {
                return;
            }

            var spcparameters = testResultDefinition.SPCParameters;
            if(spcparameters != null)
            {
                // Lower limits are dropped when NaN or negative infinity, and upper limits when
                // NaN or positive infinity. For example, with LCL of negative infinity, UCL of 2.5
                // and a factor of 1000, lcl stays null and ucl becomes 2500.
                if( !double.IsNaN   (spcparameters.MIN) &&
                    !double.IsNegativeInfinity(spcparameters.MIN))
                {
                    min = spcparameters.MIN * factor;
                }

                if(!double.IsNaN(spcparameters.LCL) &&
                    !double.IsNegativeInfinity(spcparameters.LCL))
                {
                    lcl = spcparameters.LCL * factor;
                }

                // AGL is tested only for NaN, so an infinite AGL is still scaled and returned.
                if(!double.IsNaN(spcparameters.AGL))
                {
                    agl = spcparameters.AGL * factor;

                }
                
                if(!double.IsNaN(spcparameters.UCL) &&
                    !double.IsPositiveInfinity(spcparameters.UCL))
                {
                    ucl = spcparameters.UCL * factor;
                }

                if(!double.IsNaN(spcparameters.MAX) &&
                    !double.IsPositiveInfinity(spcparameters.MAX))
                {
                    max = spcparameters.MAX * factor;
                }
            }
        }

        public static PinchParameters GetMethodPinchParameters(IMethod method)
        {
            if(method == null)
            {
                Trace.WriteLine("Ignoring, since there is no currently selected method");
                return null;
            }

            var methodWithPinchParameters = method as IMethodWithPinchParameters;
            if(!(method is IMethodWithPinchParameters))
            {
                Trace.WriteLine(string.Format("The method '{0}' has no pinch parameters associated with it. To avoid damage to the tweezertip we will not attempt to close it", method.Name));
            }

            // The safe cast gives null for a method without pinch parameters, so that case returns
            // null after the trace message.
            return methodWithPinchParameters?.PinchParameters;
        }
    }
}
