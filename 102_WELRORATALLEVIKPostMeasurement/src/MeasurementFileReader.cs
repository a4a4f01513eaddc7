using System;
using System.ComponentModel.Composition;
using System.IO;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;

namespace WELRORA.TALLEVIK.PostMeasurement
{
    /// <summary>
    /// Reads a stored measurement file through the MEF IMeasurement exports of a composition
    /// service (the measurement type named in the file is created and reads itself).
    /// </summary>
    internal static class MeasurementFileReader
    {
        /// <summary>
        /// A plain (.xml) or compressed (.gz, also found as fileName + ".gz") measurement file.
        /// </summary>
        internal static IMeasurement ReadMeasurement(string fileName, ICompositionService compositionService)
        {
            var factory = new MefBasedComponentFactory<IMeasurement>(compositionService);
            if (fileName.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                return factory.ComponentFromCompressedFile(fileName);
            if (!File.Exists(fileName) && File.Exists(fileName + ".gz"))
                return factory.ComponentFromCompressedFile(fileName + ".gz");
            return factory.ComponentFromFile(fileName);
        }
    }
}
