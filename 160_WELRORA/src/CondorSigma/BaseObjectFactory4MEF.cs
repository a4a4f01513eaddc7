using System.Collections.Generic;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Base of the object factories that create the program's types by name through MEF.
    /// </summary>
    public abstract class BaseObjectFactory4MEF
    {
        /// <summary>
        /// Type names that devices still report under an older name, with the name the type has
        /// now: the measurement unit reports itself as the RMU (as the simulator does), the class
        /// is MU.
        /// </summary>
        private static readonly Dictionary<string, string> renamedTypes = new Dictionary<string, string>
        {
            { "WELRORA.CondorSigmaMeasurementUnits.RMU", "WELRORA.CondorSigmaMeasurementUnits.MU" },
        };

        /// <summary>
        /// The current name of a type that may be reported under an older name; other names are
        /// returned unchanged.
        /// </summary>
        public static string ConvertOldTypes(string typeName)
        {
            return typeName != null && renamedTypes.TryGetValue(typeName, out string currentName) ? currentName : typeName;
        }
    }
}
