/*
 * Calibration method that also needs a prelift. It has calls to initialise, set a parent window
 * and prepare from a weight set, setpoint and factor. Further calls read those values back and
 * build a sample method from a name and force.
 */
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public interface IMethodCalibration : IMethod, IMethodRequiringBondTester, IBasicMethod, IRequiresPrelift
    {
        void Init();
        LiftDetectionParameters LiftDetection { get; set; }
        void SetParentWindow(Window parent);
        void Prepare(string weightset, double setpoint, double factor);
        /// <summary>
        /// The setpoint comes back as a nullable double, so a caller must handle null.
        /// </summary>
        void GetSetPointValue(ITester tester, out double? setpointvalue, out double factor, out string weightset);
        void GetComparerAndWeighset(out double comparer, out string weighset, out double factor);
        IMethod GetSampleMethod(string name, double force);
    }
}
