namespace WELRORA.UtilsManaged
{
    public static class ThicknessExtensions
    {
        /// <summary>
        /// The value as a component of a Thickness: NaN becomes 0 (see WpfControlExtensions.ValidateThicknessComponent).
        /// </summary>
        public static double ValidateThicknessComponent(this double value) => WpfControlExtensions.ValidateThicknessComponent(value);
    }
}
