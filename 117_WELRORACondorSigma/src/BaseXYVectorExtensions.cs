using System.Windows;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The x and y of a stage vector as a WPF point, as the wafer map works with them.
    /// </summary>
    public static class BaseXYVectorExtensions
    {
        public static Point XYToWindowPoint(this BaseXYVector vector)
        {
            return new Point(vector.x, vector.y);
        }
    }
}
