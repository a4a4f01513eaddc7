namespace WELRORA.SemiE10SystemStateManager
{
  using System;
  using WELRORA.UtilsManaged;

/// <summary>
/// Exceptions thrown by SubStateToStackLightMApper
/// </summary>
public class SemiE10ToStacklightStateMapperException : WELRORAApplicationException
{
    #region private const variables

    /// <summary>
    /// Declares the ErrorCategory for this exception for referral by the base class private constructor.
    /// </summary>
    private const ErrorCategory errorCategory = ErrorCategory.SemiE10ToStacklightStateMapper;

    #endregion private const variables

    #region public constructor/destructor

    /// <summary>
    /// Constructs an SubStateToStackLightMapper exception with the specified error message and error number.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="errorNumber">Error number.</param>
    public SemiE10ToStacklightStateMapperException(string message, SemiE10ToStacklightStateMapperErrors errorNumber) :
        base(message, SemiE10ToStacklightStateMapperException.errorCategory, (int)errorNumber)
    {
    }

    /// <summary>
    /// Constructs an SubStateToStackLightMapper exception with a reference to the inner
    /// exception and the specified error message and error number.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="errorNumber">Error number.</param>
    /// <param name="inner">The exception that is the cause of the current exception. If the inner parameter
    /// is not a null reference, the current exception was raised in a catch block that handled the inner exception.</param>
    public SemiE10ToStacklightStateMapperException(string message, SemiE10ToStacklightStateMapperErrors errorNumber, Exception inner) :
        base(message, SemiE10ToStacklightStateMapperException.errorCategory, (int)errorNumber, inner)
    {
    }

    #endregion public constructor/destructor
}
}
