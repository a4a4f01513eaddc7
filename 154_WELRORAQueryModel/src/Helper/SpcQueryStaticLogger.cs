using System;
using WELRORA.UtilsManaged;

namespace WELRORA.QueryModel.Helper
{
    /// <summary>
    /// The query model's log of failures that it handles itself (the caller gets a default value):
    /// the exception is written to the program's trace and not shown to the user.
    /// </summary>
    public static class SpcQueryStaticLogger
    {
        public static void HandleException(Exception exception)
        {
            exception.HandleException(false);
        }
    }
}
