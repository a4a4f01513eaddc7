using System.Collections;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Draws a simple XY graph of a list of objects: x and y are read from the named properties of
    /// each item (the first count items). With inRecordingOrder the points are joined in the order
    /// of the list, so a curve that goes back and forth (hysteresis) stays visible; otherwise they
    /// are joined in the order of x.
    /// </summary>
    public interface ISimpleGraph
    {
        Control GetControlXYGraph(IEnumerable data, int count, string title, string xPropertyName, string xAxisTitle,
            string yPropertyName, string yAxisTitle, bool inRecordingOrder);
    }
}
