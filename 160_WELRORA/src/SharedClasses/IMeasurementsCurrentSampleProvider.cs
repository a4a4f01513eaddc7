using System.Collections.Generic;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Each returned position is the start of one measurement in the current sample.
    /// </summary>
    public interface IMeasurementsCurrentSampleProvider
    {
        /// <summary>
        /// List of positions in first column
        /// </summary>
        List<Position> GetStartMeasurementPositionsCurrentSample();
    }
}
