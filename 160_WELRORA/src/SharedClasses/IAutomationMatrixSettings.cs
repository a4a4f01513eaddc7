/*
 * Returns the automation matrix's row and column counts and its X and Y offsets through out
 * parameters.
 */
namespace WELRORA.SharedClasses
{
    public interface IAutomationMatrixSettings
    {
        void GetMatrixParameters(out int rows, out int cols, out double offsetx, out double offsety);
    }
}
