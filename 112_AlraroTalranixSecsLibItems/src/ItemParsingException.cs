using System;
using System.Linq;
using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Items
{
    /// <summary>
    /// The exception that is thrown when an error occurs while creating items from bytes.
    /// </summary>
    [Serializable]
    public class ItemParsingException : ParsingException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemParsingException"/> class.
        /// </summary>
        public ItemParsingException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemParsingException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        public ItemParsingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemParsingException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        /// <param name="inner">An instance of <see cref="Exception"/></param>
        public ItemParsingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
