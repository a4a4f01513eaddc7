/*
 * Pairs a file name with the force-graph measurements read from it and makes shallow or deep
 * copies of that pair.
 */
namespace WELRORA.jalberix {
    using System.Collections.Generic;

    public class MeasurementsFromOneFile {
        public List<ForceGraphMeasurement> Measurements { get; set; }

        public string FileName { get; set; }

        /// <summary>Same file name, same list.</summary>
        public static MeasurementsFromOneFile CopyShallow(MeasurementsFromOneFile m) {
            return new MeasurementsFromOneFile { FileName = m.FileName, Measurements = m.Measurements };
        }

        /// <summary>Same file name, a new list of copied measurements.</summary>
        public static MeasurementsFromOneFile CopyDeep(MeasurementsFromOneFile m) {
            // ConvertAll builds a new list through the ForceGraphMeasurement copy constructor, and
            // a null list stays null in the copy.
            return new MeasurementsFromOneFile { FileName = m.FileName, Measurements = m.Measurements?.ConvertAll(x => new ForceGraphMeasurement(x)) };
        }
    }
}
