/*
 * Saves two boolean settings of a MethodShear and later writes them back, so they can be changed
 * for one measurement and then undone.
 */
namespace WELRORA.Methods
{
    /// <summary>
    /// Parameters for method are saved and restored temporally for one measurement only. 
    /// </summary>
    public class MethodParametersForOneMeasurement
    {
        public void Remember(MethodShear methodshear)
        {
            // A null argument is ignored, and the values saved earlier stay as they were.
            if (methodshear != null)
            {
                remembertouchdown = methodshear.RememberTouchdown;
                skipmeasurement = methodshear.SkipMeasurement;
            }
        }
        /// <summary>
        /// If Remember was never called, both settings are set to false, the fields' default
        /// values.
        /// </summary>
        public void Restore(MethodShear methodshear)
        {
            if (methodshear != null)
            {
                methodshear.RememberTouchdown = remembertouchdown;
                methodshear.SkipMeasurement = skipmeasurement;
            }
        }

        private bool remembertouchdown;
        private bool skipmeasurement;
    }
}
