using System;
using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// The exception that is thrown when an item does not meet an asserted condition.
    /// </summary>
    [Serializable]
    public class ItemAssertionException : AssertionException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemAssertionException"/> class.
        /// </summary>
        public ItemAssertionException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemAssertionException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        public ItemAssertionException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemAssertionException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        /// <param name="inner">An instance of <see cref="Exception"/></param>
        public ItemAssertionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
