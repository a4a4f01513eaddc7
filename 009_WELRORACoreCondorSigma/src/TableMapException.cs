using System;
using WELRORA.UtilsManaged;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Error thrown if there's an error in the Tool-Camera Offsets
    /// </summary>
    [Serializable]
    public class TableMapException: CoreCondorSigmaException
    {
       /// <summary>
        /// Constructor
       /// </summary>
       public TableMapException(string message): base(message, ApplicationErrors.NaNSituation)
       {
           // Recoverable and accumulated, so a bad map produces errors that are collected rather
           // than stopping the run. The code is always NaNSituation.
           ErrorSeverity = ErrorSeverity.Recoverable;
           Accumulate = true;
       }
   }
}
