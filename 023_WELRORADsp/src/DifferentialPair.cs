/*
 * Coefficient pair for ImpulsResponse: A weighs past outputs and B weighs inputs.
 */
namespace WELRORA.Dsp
{
    public class DifferentialPair
    {
        public double A;
        public double B;
    };
}
