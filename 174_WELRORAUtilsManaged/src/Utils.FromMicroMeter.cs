namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Micrometres in the SI unit the axes work in (metres): FromMicroMeter(2) = 2e-6.
        /// </summary>
        public static double FromMicroMeter(double microMeter)
        {
            return microMeter * 1e-6;
        }
    }
}
