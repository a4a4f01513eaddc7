using System;
using System.Runtime.CompilerServices;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// "timestamp Type.function" of the calling object, for trace lines; as
        /// Utils45.GetFunctionCallDescription.
        /// </summary>
        public static string GetFunctionCallDescription(object classType, [CallerMemberName] string functionName = "")
        {
            return Timestamp + " " + classType.GetType().Name + "." + functionName;
        }
    }
}
