using System.Runtime.CompilerServices;

namespace WELRORA.UtilsManaged
{
    public static class OperatorLogExtensions
    {
        /// <summary>
        /// Logs an operator action as "Class.Member", the member being the caller unless named.
        /// </summary>
        public static void OperatorLogSend(this object classType, [CallerMemberName] string name = "")
        {
            Utils.OperatorLogSend(classType, name);
        }
    }
}
