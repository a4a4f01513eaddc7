/*
 * Builds grading windows for a result-code group and its result codes. A window can be built
 * either for one measurement or for a sample's grading run. It also exposes a flag saying whether
 * a grading window was edited.
 */
using System.Collections.Generic;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;

namespace WELRORA.SharedClasses
{
    public interface IGradingWindowServices
    {
        bool GradingWindowEdited { get; }
        Window GetGradingWindow(ISPCResultcodeGroup rcgr, IEnumerable<ISPCResultcode> resultcodes, ITester tester, ISPCMeasurement measurement,
            IMeasurement imeasurement, IMethod method, TestResultType resulttype, bool newmeas);
        /// <summary>
        /// The sample overload takes a sample number and run settings instead of measurement
        /// objects and the new-measurement flag.
        /// </summary>
        Window GetGradingWindow(ISPCResultcodeGroup rcgr, IEnumerable<ISPCResultcode> resultcodes, ITester tester, int samplenr,
            GradingRunSettings gradingrunsettings, IMethod method, TestResultType resulttype);
    }
}
