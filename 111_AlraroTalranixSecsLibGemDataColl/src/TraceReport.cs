using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Gem.DataCollection
{
	/// <summary>
	/// SEMI E87 - 5.3.4 compliant
	/// Stores Data values grouped by a sampling rate.
	/// </summary>
	[Serializable]
	public class TraceReport
	{
        /// <summary>
        /// Gets the trace-id
        /// </summary>
        public uint TraceId { get; private set; }

        /// <summary>
        /// Gets the sample length
        /// </summary>
        public uint SampleLength { get; private set; }

        /// <summary>
        /// Gets the sample time
        /// </summary>
        public DateTime SampleTime { get; private set; }

        /// <summary>
        /// Gets the items list
        /// </summary>
        public List<Item> Values { get; private set; }

        /// <summary>
        /// Create a trace report object.
        /// </summary>
        /// <param name="traceId"></param>
        /// <param name="sampleLength"></param>
        /// <param name="sampleTime"></param>
        /// <param name="values"></param>
        public TraceReport(uint traceId, uint sampleLength,
            DateTime sampleTime, List<Item> values)
        {
            TraceId = traceId;
            SampleLength = sampleLength;
            SampleTime = sampleTime;
            // Copies the list, so later changes to the caller's list do not reach the report; a
            // null list throws ArgumentNullException.
            Values = new List<Item>(values);
        }
	}
}
