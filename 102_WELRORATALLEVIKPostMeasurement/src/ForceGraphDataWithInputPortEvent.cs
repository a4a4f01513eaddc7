/*
 * Wraps each force sample with an on/off flag for one general-purpose input port and fills that
 * flag from the port's input events. The public Merge first copies the samples into wrappers with
 * the flag cleared, then walks the events in order. For each event, the samples between the
 * previous event's sample index and this event's index get the state the port held before the
 * event. After the last event, the samples up to the end get the event's own state. Sample ranges
 * are matched by ForceGraphData.Index, not by list position, so the samples must be in ascending
 * Index order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.TesterInterface;
using WELRORA.CondorSigma;

namespace WELRORA.TALLEVIK.PostMeasurement
{
    /// <summary>
    /// Pairs one force sample with the input-port state that was in effect when it was taken.
    /// </summary>
    class ForceGraphDataWithInputPortEvent
    {
        public ForceGraphData ForceGraphData;

        /// <summary>
        /// Stays false for any sample that no matching event range covers.
        /// </summary>
        public bool inputportValue;

        /// <summary>
        /// Returns a new list with one wrapper per sample, in the same order. The caller's samples
        /// are referenced, not copied.
        /// </summary>
        public static List<ForceGraphDataWithInputPortEvent> Merge(
            IList<ForceGraphData> forceGraphDatas,
            IList<MeasurementEventGeneralPurposeInput> measurementEvents,
            GPIN_port inputPortToMonitor)
        {
            List<ForceGraphDataWithInputPortEvent> forceGraphDatasWithInputPortEvent =
                Convert(forceGraphDatas);
            Merge(forceGraphDatasWithInputPortEvent, measurementEvents, inputPortToMonitor);
            return forceGraphDatasWithInputPortEvent;
        }

        private static void ChangeInputPostValue(
            IList<ForceGraphDataWithInputPortEvent> forceGraphDatasWithInputPortEvent,
            int indexFrom, int indexToExcluding, bool state)
        {
            // Each flag in the Index range [indexFrom, indexToExcluding) is set. The early break
            // is only correct because samples are in ascending Index order.
            for (int i = 0; i < forceGraphDatasWithInputPortEvent.Count; i++)
            {
                ForceGraphData forceGraphData = forceGraphDatasWithInputPortEvent[i].ForceGraphData;

                if (forceGraphData.Index < indexFrom)
                {
                    continue;
                }

                if (forceGraphData.Index >= indexToExcluding)
                {
                    break;
                }

                forceGraphDatasWithInputPortEvent[i].inputportValue = state;
            }
        }

        private static List<ForceGraphDataWithInputPortEvent> Convert(
            IList<ForceGraphData> forceGraphDatas)
        {
            List<ForceGraphDataWithInputPortEvent> forceGraphDatasWithInputPortEvent =
                new List<ForceGraphDataWithInputPortEvent>();
            foreach (ForceGraphData forceGraphData in forceGraphDatas)
            {
                forceGraphDatasWithInputPortEvent.Add(new ForceGraphDataWithInputPortEvent
                {
                    ForceGraphData = forceGraphData,
                    inputportValue = false,
                });
            }
            return forceGraphDatasWithInputPortEvent;
        }

        private static void Merge(
            IList<ForceGraphDataWithInputPortEvent> forceGraphDatasWithInputPortEvent,
            IList<MeasurementEventGeneralPurposeInput> measurementEvents,
            GPIN_port inputPortToMonitor)
        {
            // Example with events at sample 100 (State true) and 250 (State false), both on the
            // monitored port, and samples 0..399. Samples 0..99 get false, 100..249 get true, and
            // the tail 250..399 gets false.
            for (int index = 0; index < measurementEvents.Count; index++)
            {
                MeasurementEventGeneralPurposeInput mevent = measurementEvents[index];
                if (mevent.GpIn_port == inputPortToMonitor)
                {
                    // The start of each range is the sample index of the preceding entry in the
                    // list, whatever its port, or 0 for the first entry. An event's State is the
                    // level after the change, so the samples before it get !State.
                    uint valueBeforeData = index == 0 ? 0 : measurementEvents[index - 1].SampleIndex;

                    int indexFrom = (int)valueBeforeData;
                    ChangeInputPostValue(forceGraphDatasWithInputPortEvent, indexFrom,
                        (int)mevent.SampleIndex, !mevent.State);

                    // Only the last entry in the list extends its state to the final sample. Its
                    // range ends one past the last sample's Index so that sample is included.
                    if (index == measurementEvents.Count - 1)
                    {
                        indexFrom = (int)measurementEvents[index].SampleIndex;
                        ChangeInputPostValue(forceGraphDatasWithInputPortEvent, indexFrom,
                            (int)forceGraphDatasWithInputPortEvent[forceGraphDatasWithInputPortEvent.Count - 1].ForceGraphData.Index + 1,
                            mevent.State);
                    }
                }
            }
        }
    }
}
