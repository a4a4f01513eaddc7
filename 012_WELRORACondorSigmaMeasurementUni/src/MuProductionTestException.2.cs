/*
 * Measurement unit exception for production tests; its constructor marks every instance as
 * Recoverable severity.
 */
using System;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    [Serializable]
    public class MuProductionTestException : MeasurementUnitException
    {
        public MuProductionTestException(string message, ApplicationErrors applicationError)
            : base(message, applicationError)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
    }
}
