using System.Collections.Generic;
using System.Linq;

namespace WELRORA.CondorSigma
{
    public partial class ForceGraphData
    {
        /// <summary>
        /// The samples from the sample of the event on (the samples before it are cut off).
        /// </summary>
        public static List<T> Filter<T>(IEnumerable<T> samples, IMeasurementEvent measurementEvent) where T : ForceGraphData
        {
            return samples.Where(s => s.Index >= measurementEvent.SampleIndex).ToList();
        }

        /// <summary>
        /// Shifts the times so that the first sample is at time 0.
        /// </summary>
        public static void ResetTime<T>(List<T> samples) where T : ForceGraphData
        {
            if (samples == null || samples.Count == 0)
                return;
            var start = samples[0].Time;
            foreach (var sample in samples)
                sample.Time -= start;
        }
    }
}
