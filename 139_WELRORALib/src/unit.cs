/*
 * Units a value can carry: three force units, meters and radians, or none.
 */
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [ComVisible(true)]
    public enum unit
    {
        none = 0,
        gramForce = 1,
        kgForce = 2, // equal to mass
        Newton = 3,
        meters = 10,
        radians = 20,
    }
}
