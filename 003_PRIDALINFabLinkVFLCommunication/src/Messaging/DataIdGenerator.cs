namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    /// <summary>
    /// The DataIdGenerator used to generate uniq DataId
    /// </summary>
    internal static class DataIdGenerator
    {
        /// <summary>
        /// Variable to hold dataId.
        /// </summary>
        private static volatile uint dataId = 1;

        /// <summary>
        /// Lock guarding increments of dataId.
        /// </summary>
        private static readonly object dataIdLock = new object();

        /// <summary>
        /// Get next data ID
        /// </summary>
        /// <param name="communicationState">
        /// Communication state of data
        /// </param>
        /// <returns>
        /// Data ID of given state
        /// </returns>
        public static uint GetNext(string communicationState)
        {
            switch (communicationState)
            {
                case "Request":
                case "Reply":
                    {
                        // The increment is made under a lock, since volatile does not make ++ atomic,
                        // and it wraps to 0 after uint.MaxValue; the first ID issued is 2.
                        lock (dataIdLock)
                        {
                            return ++dataId;
                        }
                    }

                case "Event":
                    {
                        // Events always use ID 1, which a request or reply never receives until
                        // the counter wraps.
                        return 1;
                    }
            }

            // Any unknown state, including null, returns 0.
            return 0;
        }
    }
}
