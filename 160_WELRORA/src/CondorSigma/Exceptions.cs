/*
 * Defines this component's exception types: a serializable base that tags errors with the
 * CondorSigma category and a numeric application error. Two subclasses add nothing but their type,
 * so handlers can catch recipe and leadframe failures separately.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma;

[Serializable]
public class CondorSigmaException : WELRORAApplicationException {
    const ErrorCategory errorCategory = ErrorCategory.CondorSigma;
    public CondorSigmaException() { }

    /// <summary>
    /// The error enum is passed to the base as its int value.
    /// </summary>
    public CondorSigmaException(string message, ApplicationErrors applicationError)
        : base(message, errorCategory, (int)applicationError) { }

    public CondorSigmaException(string message, ApplicationErrors applicationError, Exception inner)
        : base(message, errorCategory, (int)applicationError, inner) { }

    /// <summary>
    /// This deserialization constructor is needed for a [Serializable] exception type and restores
    /// state through the base.
    /// </summary>
    protected CondorSigmaException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
}

public class RemotelyExecutableRecipeException : CondorSigmaException {
    public RemotelyExecutableRecipeException(string message, ApplicationErrors applicationError) : base(message, applicationError) { }
    public RemotelyExecutableRecipeException(string message, ApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner) { }
}

public class LeadframeRelatedException : CondorSigmaException {
    public LeadframeRelatedException(string message, ApplicationErrors applicationError) : base(message, applicationError) { }
    public LeadframeRelatedException(string message, ApplicationErrors applicationError, Exception inner) : base(message, applicationError, inner) { }
}
