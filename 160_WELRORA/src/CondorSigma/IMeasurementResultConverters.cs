/*
 * Contract that reduces a set of test results to one double, picked by the requested result type.
 */
using System.Collections.Generic;

namespace WELRORA.CondorSigma
{
    public interface IMeasurementResultConverters
    {
        double RetrieveMeasurementResult(IEnumerable<ITestResult> testResults, TestResultType testResultType);
    }
}
