namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Gram-force to newton, for example 100.gf() is 0.98 N.
        /// </summary>
        public static double gf(this double gramForce)
        {
            return SiUnitsBase.FromGramForce(gramForce);
        }

        public static double gf(this int gramForce)
        {
            return SiUnitsBase.FromGramForce(gramForce);
        }

        /// <summary>
        /// Millimetre to metre, for example 0.1.mm() is 1e-4 m.
        /// </summary>
        public static double mm(this double millimetre)
        {
            return millimetre * 1e-3;
        }

        /// <summary>
        /// Millimetre per second to metre per second, for example 0.5.mmPerSec() is 5e-4 m/s.
        /// </summary>
        public static double mmPerSec(this double millimetrePerSecond)
        {
            return millimetrePerSecond * 1e-3;
        }
    }
}
