/*
 * Exception raised when a measurement unit production test fails, always marked critical.
 */
using System;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  //=========================================================================
  [Serializable]
  public class MuProductionTestException : MeasurementUnitException
  {
    public MuProductionTestException(string message, ApplicationErrors applicationError)
      : base(message, applicationError)
    {
      // Severity is set to Critical whatever application error is passed in.
      ErrorSeverity = UtilsManaged.ErrorSeverity.Critical;
    }
  }

}
