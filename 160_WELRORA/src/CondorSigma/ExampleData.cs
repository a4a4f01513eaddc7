/*
 * Builds sample data. It collects sample methods from each given method type and creates fixed
 * lists of users at operator, engineer and supervisor level. Each user has matching formatting and
 * UI cultures: invariant for the default user and a neutral language culture for the others.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma;
public static class ExampleData {

    public static List<IMethod> GenerateSampleMethods(IEnumerable<IMethod> methodTypes) {
        Trace.WriteLine($"{nameof(GenerateSampleMethods)}()");
        var ret = new List<IMethod>();
        foreach (var operationType in methodTypes) {
            // A type whose GetSampleMethods throws is reported through Utils.HandleException with
            // false and skipped, so the other types still contribute; an empty input gives an
            // empty list.
            try {
                ret.AddRange(operationType.GetSampleMethods());
            } catch (System.Exception ex) {
                Utils.HandleException(ex, false);
            }
        }
        return ret;
    }

    public static List<User> GetSampleOperators() {
        // One level is shared by every user in the list, so all four are operators.
        var operatorLevel = EnOperatorLevel.Operator;
        // Culture and UICulture get the same value for each user, so number formats and UI
        // language switch together; a name like "it" is a neutral culture naming a language with
        // no region.
        return new List<User>() {
            new User()
            {
                Name = "Default operator",
                OperatorLevel = operatorLevel,
                Culture =  CultureInfo.InvariantCulture,
                UICulture  =  CultureInfo.InvariantCulture,
            },
            new User()
            {
                Name="Italian operator",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("it"),
                UICulture = new CultureInfo("it")
            },
            new User()
            {
                Name="Russian operator",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("ru"),
                UICulture  = new CultureInfo("ru"),
            },
            new User()
            {
                Name="Vietnamese operator",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("vi"),
                UICulture  = new CultureInfo("vi"),
            },
        };
    }
    /// <summary>
    /// There is only one engineer, with invariant cultures.
    /// </summary>
    public static List<User> GetSampleEngineers() {
        var operatorLevel = EnOperatorLevel.Engineer;
        return new List<User>() {
            new User() {
                Name = "Default engineer",
                OperatorLevel = operatorLevel,
                Culture =  CultureInfo.InvariantCulture,
                UICulture  =  CultureInfo.InvariantCulture,
            },
         };
    }
    /// <summary>
    /// There are six supervisors: the default one with invariant cultures, and five with neutral
    /// cultures for German, Japanese, Chinese, Korean and French.
    /// </summary>
    public static List<User> GetSampleSupervisors() {
        var operatorLevel = EnOperatorLevel.Supervisor;
        return new List<User>() {
            new User() {
                // This entry is listed first, so index 0 is the invariant-culture supervisor.
                Name = "Default supervisor",
                OperatorLevel = operatorLevel,
                Culture =  CultureInfo.InvariantCulture,
                UICulture  =  CultureInfo.InvariantCulture,
            },

            new User()
            {
                Name="German supervisor",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("de"),
                UICulture = new CultureInfo("de")
            },
            new User()
            {
                Name="Japanese supervisor",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("ja"),
                UICulture = new CultureInfo("ja")
            },
            new User()
            {
                Name="恭喜發財 (Chinese supervisor)",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("zh"),
                UICulture = new CultureInfo("zh")
            },
            new User()
            {
                Name="Korean supervisor",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("ko"),
                UICulture = new CultureInfo("ko")
            },
            new User()
            {
                Name="French supervisor",
                OperatorLevel=operatorLevel,
                Culture = new CultureInfo("fr"),
                UICulture = new CultureInfo("fr")
            }
        };
    }
}
