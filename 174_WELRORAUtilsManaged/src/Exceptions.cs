/*
 * Three serializable exception types derived from UtilsManagedException, each tying its message
 * constructors to one fixed UtilsManagedApplicationErrors value so the error kind travels with the
 * exception. Each type has the usual four constructors. The message and message-plus-inner forms
 * pass the fixed error value to the base. The parameterless form calls the base with nothing. The
 * protected form rebuilds the exception from SerializationInfo when it is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace WELRORA.UtilsManaged
{
    [Serializable]
    public class ApplicationAlreadyRunningException : UtilsManagedException
    {
        /// <summary>
        /// Unlike the message constructors, this one supplies no error value, so a catcher sees
        /// whatever the base class defaults to.
        /// </summary>
        public ApplicationAlreadyRunningException () : base()
        {
        }

        public ApplicationAlreadyRunningException ( string message ) : base(message, UtilsManagedApplicationErrors.ApplicationAlreadyRunning)
        {
        }

        public ApplicationAlreadyRunningException ( string message, Exception inner )
                : base(message, UtilsManagedApplicationErrors.ApplicationAlreadyRunning, inner)
        {
        }

        protected ApplicationAlreadyRunningException ( SerializationInfo info, StreamingContext context )
                : base(info, context)
        {
        }
    }

    [Serializable]
    public class ArraysNotEqualException : UtilsManagedException
    {
        public ArraysNotEqualException () : base()
        {
        }

        public ArraysNotEqualException ( string message ) : base(message, UtilsManagedApplicationErrors.ArraysAreNotEqual)
        {
        }

        public ArraysNotEqualException ( string message, Exception inner )
                : base(message, UtilsManagedApplicationErrors.ArraysAreNotEqual, inner)
        {
        }

        protected ArraysNotEqualException ( SerializationInfo info, StreamingContext context )
                : base(info, context)
        {
        }
    }

    [Serializable]
    public class CannotFindValueInArrayException : UtilsManagedException
    {
        public CannotFindValueInArrayException () : base()
        {
        }

        public CannotFindValueInArrayException ( string message ) : base(message, UtilsManagedApplicationErrors.CannotFindValueInArray)
        {
        }

        public CannotFindValueInArrayException ( string message, Exception inner )
                : base(message, UtilsManagedApplicationErrors.CannotFindValueInArray, inner)
        {
        }

        protected CannotFindValueInArrayException ( SerializationInfo info, StreamingContext context )
                : base(info, context)
        {
        }
    }
}
