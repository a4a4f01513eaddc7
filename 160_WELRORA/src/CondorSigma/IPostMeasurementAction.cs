/*
 * Action run after a measurement on a path, with a flag for compression.
 */
using System.ComponentModel.Composition;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// InheritedExport makes every implementing class a MEF export under this contract.
    /// </summary>
    [InheritedExport(typeof(IPostMeasurementAction))]
    public interface IPostMeasurementAction
    {
        void Apply(string pathName, IMeasurement mesurement, bool useCompression);
    }
}
