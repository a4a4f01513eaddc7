/*
 * Pairs an axis number and its display text with the linear axes that choice requires.
 */
using System.Collections.Generic;
using WELRORA.MoveApi;

namespace WELRORA.SPCModel.ViewModels
{
    public class DistanceAxisChoice
    {
        public int AxisNr { get; set; }

        public string AxisChoice { get; set; }

        public List<LinearAxis> RequiredAxis { get; set; }
    }
}
