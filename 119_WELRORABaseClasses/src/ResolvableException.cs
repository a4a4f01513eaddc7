/*
 * User-category exception that carries a callback able to try to clear the reported condition
 * against a parent WPF window. The constructor records the callback and sets category, severity,
 * error number and Accumulate on the base. Resolve then runs the callback and reports whether it
 * succeeded.
 */
using System;
using System.Windows;

using WELRORA.UtilsManaged;


using Trace = WELRORA.UtilsManaged.Tracer;

namespace WELRORA.BaseClasses
{
    [Serializable]
    public class ResolvableException : WELRORAApplicationException
    {
        /// <summary>
        /// May be null, in which case Resolve does nothing and returns false.
        /// </summary>
        private Func<Window, bool> action;

        public ResolvableException(string message, ResolvableExceptionErrors resolvableExceptionErrors, Func<Window, bool> action)
            : base(message)
        {
            this.action = action;            
            base.ErrorCategory = WELRORA.UtilsManaged.ErrorCategory.CategoryUser;
            // The enum value becomes the error number, e.g. MustBeHomed gives 1.
            base.ErrorNumber = (int)resolvableExceptionErrors;
            base.ErrorSeverity = UtilsManaged.ErrorSeverity.Error;
            Accumulate = false;
        }

        public bool Resolve(Window parent)
        {
            if (action != null)
            {
                try
                {
                    return action(parent);
                }

                catch (Exception ex)
                {
                    // A throwing callback is handled here instead of propagating, so Resolve falls
                    // through and returns false.
                    ex.HandleException();
                }
            }

            return false;
        }
    }

    [ErrorCategoryAttribute(ErrorCategory.CategoryUser)]
    public enum ResolvableExceptionErrors
    {
        Unspecified = 000,
        MustBeHomed = 001,
        AxesNotReferenced = 002,
        StartupAsWelroraUser = 003,
        UpdateSigmaFirmware = 004,
        UpdateMotorDriverConfiguration = 005,
        UpdateMeasurementUnitFirmware = 006,
        UpdateTweezerFirmware = 007,
        UpdateDatabaseVersion = 008,
        RemoveTweezerFromSensorConfiguration = 009,
        TweezerMappingError = 010,
        CameraMappingError = 011,
        ClampCalibrationRequired = 012,
    }
}
