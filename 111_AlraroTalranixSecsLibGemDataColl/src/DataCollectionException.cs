using System;
using System.Xml.Schema;
using System.Xml.Serialization;

using Alraro.Talranix.SecsLib.Common.CustomException;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
    /// <summary>
    /// Error type for the data collection classes; Update throws it when an event ID is already in
    /// use.
    /// </summary>
    [Serializable()]
    public class DataCollectionException : SecsLibException
    {
        /**
         * NoParameter Constructor
         * @see public DataCollectionException() : base();
         */
        public DataCollectionException()
            : base() { }

        /**
         * Parameter Constructor
         * @see public DataCollectionException(String message) : base(message)
         */
        public DataCollectionException(String message)
            : base(message) { }

        /**
         * Parameter Constructor
         * @see public DataCollectionException(String message, Exception inner) : base(message, inner);
         */
        public DataCollectionException(String message, Exception inner)
            : base(message, inner) { }
    }
}
