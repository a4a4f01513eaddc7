using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Base of the program's own exceptions: carries the category of the part that raised it, the
    /// part's error number, the severity and whether the error accumulates with others.
    /// </summary>
    [Serializable]
    public partial class WELRORAApplicationException : ApplicationException
    {
        public ErrorCategory ErrorCategory { get; set; }
        public int ErrorNumber { get; set; }
        /// <summary>
        /// A new exception is an Error and is shown in a message box unless these are changed
        /// afterwards; no constructor sets them.
        /// </summary>
        public ErrorSeverity ErrorSeverity { get; set; } = ErrorSeverity.Error;
        public bool Accumulate { get; set; }
        public bool ShowInMessageBox { get; set; } = true;

        /// <summary>
        /// The constructors without a category leave ErrorCategory and ErrorNumber at their zero
        /// value.
        /// </summary>
        public WELRORAApplicationException()
        {
        }

        public WELRORAApplicationException(string message)
            : base(message)
        {
        }

        public WELRORAApplicationException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public WELRORAApplicationException(string message, ErrorCategory errorCategory, int errorNumber)
            : base(message)
        {
            ErrorCategory = errorCategory;
            ErrorNumber = errorNumber;
        }

        public WELRORAApplicationException(string message, ErrorCategory errorCategory, int errorNumber, Exception inner)
            : base(message, inner)
        {
            ErrorCategory = errorCategory;
            ErrorNumber = errorNumber;
        }

        /// <summary>
        /// The category comes from the <see cref="ErrorCategoryAttribute"/> on the error's enum type.
        /// </summary>
        public WELRORAApplicationException(string message, Enum error)
            : this(message, ErrorCategoryAttribute.CategoryOf(error), Convert.ToInt32(error))
        {
        }

        /// <summary>
        /// Like the constructor above, Convert.ToInt32 takes the enum's underlying value, so an
        /// enum based on a wider type throws OverflowException for values beyond the int range.
        /// </summary>
        public WELRORAApplicationException(string message, Enum error, Exception inner)
            : this(message, ErrorCategoryAttribute.CategoryOf(error), Convert.ToInt32(error), inner)
        {
        }

        /// <summary>
        /// Reads back the five values GetObjectData writes. The keys are the property names through
        /// nameof, so renaming a property makes older serialized data unreadable.
        /// </summary>
        protected WELRORAApplicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Enums travel as int, so their numbers, not their names, must stay stable.
            ErrorCategory = (ErrorCategory)info.GetInt32(nameof(ErrorCategory));
            ErrorNumber = info.GetInt32(nameof(ErrorNumber));
            ErrorSeverity = (ErrorSeverity)info.GetInt32(nameof(ErrorSeverity));
            Accumulate = info.GetBoolean(nameof(Accumulate));
            ShowInMessageBox = info.GetBoolean(nameof(ShowInMessageBox));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base call stores the message, the inner exception and the stack trace.
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorCategory), (int)ErrorCategory);
            info.AddValue(nameof(ErrorNumber), ErrorNumber);
            info.AddValue(nameof(ErrorSeverity), (int)ErrorSeverity);
            info.AddValue(nameof(Accumulate), Accumulate);
            info.AddValue(nameof(ShowInMessageBox), ShowInMessageBox);
        }
    }

    /// <summary>
    /// Names the <see cref="ErrorCategory"/> of an enum of error numbers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class)]
    public sealed class ErrorCategoryAttribute : Attribute
    {
        public ErrorCategory ErrorCategory { get; }

        public ErrorCategoryAttribute(ErrorCategory errorCategory)
        {
            ErrorCategory = errorCategory;
        }

        /// <summary>
        /// A null error, or an enum type without the attribute, falls back to ErrorCategory.Other.
        /// </summary>
        public static ErrorCategory CategoryOf(Enum error)
        {
            var attribute = error?.GetType().GetCustomAttribute<ErrorCategoryAttribute>();
            return attribute?.ErrorCategory ?? ErrorCategory.Other;
        }
    }

    [Serializable]
    public class UtilsManagedException : WELRORAApplicationException
    {
        public UtilsManagedException()
        {
        }

        /// <summary>
        /// Always Software, whatever attribute the error enum carries.
        /// </summary>
        public UtilsManagedException(string message, UtilsManagedApplicationErrors error)
            : base(message, ErrorCategory.Software, (int)error)
        {
        }

        public UtilsManagedException(string message, UtilsManagedApplicationErrors error, Exception inner)
            : base(message, ErrorCategory.Software, (int)error, inner)
        {
        }

        /// <summary>
        /// Needed for this type to deserialize; it has no fields of its own to read.
        /// </summary>
        protected UtilsManagedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
