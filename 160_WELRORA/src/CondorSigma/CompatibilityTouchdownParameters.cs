/*
 * Converts any ITouchdownParameters into the current TouchdownParameters type. An instance already
 * of that type is returned as is, not copied, and other BaseTouchdownParameters subclasses are
 * copied into a new object. Anything else, including null, yields a default object whose values
 * are all zero.
 */
namespace WELRORA.CondorSigma
{
    public static class CompatibilityTouchdownParameters
    {
        public static TouchdownParameters FromObsoleteClasses(ITouchdownParameters iTouchdownParameters, double maxForce)
        {
            if (iTouchdownParameters is TouchdownParameters touchdownParameters) {
                return touchdownParameters;
            } 
            
            var obsoleteTouchdownParameters = iTouchdownParameters as BaseTouchdownParameters;
            if (obsoleteTouchdownParameters != null) {
                touchdownParameters = new TouchdownParameters(obsoleteTouchdownParameters);
                // The overtravel type has no landing force, so a tenth of maxForce is used; a
                // maxForce of 50 gives 5.
                if(obsoleteTouchdownParameters is TouchdownParametersOvertravelDistanceLimit)
                {
                    touchdownParameters.LandingForce = maxForce / 10.0; // This is what Sigma did until now
                } 

                if (obsoleteTouchdownParameters is TouchdownParametersForceLimit tp)
                {
                    touchdownParameters.LandingForce = tp.LandingForce;
                }
            }
            else
            {
                // Should not happen.
                touchdownParameters = new TouchdownParameters();
            }
            return touchdownParameters;
        }
    }
}
