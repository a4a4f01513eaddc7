namespace WELRORA.jalberix {
    using System.Collections.Generic;

    /// <summary>
    /// Pairs a file name with the force-graph measurements read from it.
    /// </summary>
    internal class MeasurementsFromOneFile {
        public List<ForceGraphMeasurement> Measurements { get; set; }

        public string FileName { get; set; }
    }
}
