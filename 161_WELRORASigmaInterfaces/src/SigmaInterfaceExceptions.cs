/*
 * Defines the exception types for this layer. SigmaInterfaceException maps a
 * SigmaInterfaceApplicationErrors value onto the application exception base with the
 * SigmaInterfaces category and recoverable severity. Each subclass fixes an error code, a severity
 * or display flags such as ShowInMessageBox and Accumulate, or simply adds a distinct type that
 * catch blocks can tell apart.
 */
using System;
using System.Security.Permissions;
using WELRORA.UtilsManaged;

namespace WELRORA.SigmaInterfaces
{
    /******************************************************************************
        Base type for exceptions thrown by SigmaInterfaces and SigmaInterfaceImplementations
    ******************************************************************************/
    [Serializable]
    public class SigmaInterfaceException : WELRORAApplicationException
    {
        private const ErrorCategory errorCategory = ErrorCategory.SigmaInterfaces;
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Recoverable;

        /// <summary>
        /// The error enum is cast to int because the base takes a numeric code alongside the
        /// category. Severity is then set to Recoverable, which subclass constructors can overwrite
        /// since they run after this one.
        /// </summary>
        public SigmaInterfaceException(string message, SigmaInterfaceApplicationErrors error) 
            : base(message, ErrorCategory.SigmaInterfaces, (int)error)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
        public SigmaInterfaceException(string message, SigmaInterfaceApplicationErrors error, Exception inner) 
            : base(message, ErrorCategory.SigmaInterfaces, (int)error, inner)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
    }

    [Serializable]
    public class JoystickControlException : SigmaInterfaceException
    {
        public JoystickControlException(string message, SigmaInterfaceApplicationErrors error)
            : base(message, error)
        {
            // Both flags are set for every joystick exception, including the subclass below,
            // because derived constructors run after this one.
            Accumulate = true;
            ShowInMessageBox = true;
        }
    }

    /******************************************************************************
        The joystick cannot be enabled because we are online remote
        The command 'Go online remote' will fail because we are not in IDLE state
    ******************************************************************************/
    [Serializable]
    public class JoystickCannotBeEnabledWhenOnlineRemoteException : JoystickControlException
    {
        public JoystickCannotBeEnabledWhenOnlineRemoteException(string message, SigmaInterfaceApplicationErrors error)
            : base(message, error)
        {
        }
    }

    /******************************************************************************
        Particular writers in the FA150 DL150 and FA20 machines need real time information about the ambient temperature in 
        the machine to keep accuracy. An exception of this type indicates that the temperature sensor returns false data.
    ******************************************************************************/
    [Serializable]
    public class BogusTemperatureMeasurementException : SigmaInterfaceException
    {
        public BogusTemperatureMeasurementException(string message, SigmaInterfaceApplicationErrors error)
            : base(message, error)
        {
            // Only Accumulate is set; severity stays Recoverable from the base constructor.
            Accumulate = true;
        }
    }

    [Serializable]
    public class CalculationOfDiePositionInBondtesterWaferMapException : SigmaInterfaceException
    {
        /// <summary>
        /// Adds no settings of its own; the caller supplies the error code.
        /// </summary>
        public CalculationOfDiePositionInBondtesterWaferMapException(string message, SigmaInterfaceApplicationErrors error) : base(message, error)
        {
        }
    }

    public class MustBeHomedException : SigmaInterfaceException
    {
        private const ErrorSeverity defaultSeverity = ErrorSeverity.Recoverable;

        /// <summary>
        /// The error code is fixed to MustBeHomedFirst and the exception is marked for display in a
        /// message box.
        /// </summary>
        public MustBeHomedException(string message)
            : base(message, SigmaInterfaceApplicationErrors.MustBeHomedFirst)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
            ShowInMessageBox = true;
        }
    }

    [Serializable]
    public class CannotFindAutomationRecipeException : SigmaInterfaceException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Fatal;

        public CannotFindAutomationRecipeException(string message, SigmaInterfaceApplicationErrors applicationError)
            : base(message, applicationError)
        {
            // Replaces the Recoverable severity set by the base constructor with Fatal.
            ErrorSeverity = defaultErrorSeverity;
        }
    }
    
    public class FocussingAbortedException : SigmaInterfaceException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Recoverable;
        private const SigmaInterfaceApplicationErrors defaultError = SigmaInterfaceApplicationErrors.FocussingAbortedException;

        /// <summary>
        /// Takes only a message; the error code is fixed to FocussingAbortedException and severity
        /// stays recoverable.
        /// </summary>
        public FocussingAbortedException(string message) : base(message, SigmaInterfaceApplicationErrors.FocussingAbortedException)
        {
            ErrorSeverity = ErrorSeverity.Recoverable;
        }
    }

    /******************************************************************************
        Base exception class for exceptions thrown by the stripmap service as well as exceptions thrown by
        stripmap clients that are related to the stripmap service.
    ******************************************************************************/
    public class StripmapException : SigmaInterfaceException
    {
        private const ErrorSeverity defaultErrorSeverity = ErrorSeverity.Recoverable;

        public StripmapException(string message, SigmaInterfaceApplicationErrors applicationError)
            : base(message, applicationError)
        {
            // Sets Recoverable again after the base constructor runs; both constructors end with
            // the same severity.
            ErrorSeverity = defaultErrorSeverity;
        }

        public StripmapException(string message, SigmaInterfaceApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
            ErrorSeverity = defaultErrorSeverity;
        }
    }

    [Serializable]
    public class BarcodeScannerException : SigmaInterfaceException
    {
        /// <summary>
        /// The message-only constructor fills in the BarcodeScanner error code; the other
        /// constructors let the caller choose it.
        /// </summary>
        public BarcodeScannerException(string message) : base(message, SigmaInterfaceApplicationErrors.BarcodeScanner)
        {
        }
        public BarcodeScannerException(string message, SigmaInterfaceApplicationErrors applicationError)
            : base(message, applicationError)
        {
        }
        public BarcodeScannerException(string message, SigmaInterfaceApplicationErrors applicationError, Exception inner)
            : base(message, applicationError, inner)
        {
        }
    }

    [Serializable]
    public class CameraException : SigmaInterfaceException
    {
        /// <summary>
        /// Callers choose the error code; CameraFieldOfViewException below narrows this type
        /// further without extra settings.
        /// </summary>
        public CameraException(string message, SigmaInterfaceApplicationErrors applicationError)
            : base(message, applicationError)
        {
        }
    }

    [Serializable]
    public class CameraFieldOfViewException : CameraException
    {
        public CameraFieldOfViewException(string message, SigmaInterfaceApplicationErrors applicationError) : base(message, applicationError)
        {
        }
    }
}
