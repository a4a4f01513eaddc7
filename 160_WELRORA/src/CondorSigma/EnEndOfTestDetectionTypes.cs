/*
 * Names two ways of detecting the end of a test, graph based or force based, stored as a byte and
 * shown through their descriptions.
 */
using System.ComponentModel;

using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    [TypeConverter(typeof(WELRORA.UtilsManaged.CustomEnumTypeConverter<EnEndOfTestDetectionTypes>))]
    public enum EnEndOfTestDetectionTypes : byte
    {
        [Description("Graph based")]
        GraphBased,
        [Description("Force based")] 
        ForceBased
    }
}
