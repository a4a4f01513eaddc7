/*
 * MEF contract that builds a WPF control for a measurement. InheritedExport makes every
 * implementing type exported under this interface.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    [InheritedExport(typeof(IDynamicCalibrationEvaluator))]
    public interface IDynamicCalibrationEvaluator
    {
        Control GetControl(IMeasurement measurement);
    }
}
