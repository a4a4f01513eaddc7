/*
 * Holds the core of every method: a name, a number, its test result definitions and its SPC
 * warnings.
 */
using System.Collections.Generic;

namespace WELRORA.CondorSigma
{
    public interface IBasicMethod
    {
        string Name { get; set; }
        int Nr { get; set; }
        List<TestResultDefinition> TestResultDefinitions { get; }
        SPCWarnings SPCWarnings { get; }
    }
}
