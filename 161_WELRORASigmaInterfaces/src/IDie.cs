/*
 * A die identified by a grid index, which can list the relative locations of all its defects.
 */
using System.Collections.Generic;
using System.Drawing;

namespace WELRORA.SigmaInterfaces
{
    public interface IDie
    {
        Point Index { get; }
        List<System.Windows.Point> GetRelativeLocationsAllDefects();
    }
}
