/*
 * Holds the ordered report IDs linked to one event and exposes them through IList by passing most
 * calls to an inner List. Inserting at a position, removing by index and copying to an array all
 * throw NotSupportedException. Items therefore enter only through Add at the end or by replacing
 * one through the indexer.
 */
using Alraro.Talranix.SecsLib.Items;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TALRANIXEmbedded.Gem.DataCollection
{
    public class EventReportsOfEvent : IList<UInt4Item>, IEnumerable
    {
        private List<UInt4Item> eventReports;
        private UInt4Item eventID;
        private bool useDataBase = false;

        /// <summary>
        /// The event ID is stored as given, and the report list starts empty.
        /// </summary>
        public EventReportsOfEvent(UInt4Item eventID)
        {
            eventReports = new List<UInt4Item>();
            this.eventID = eventID;
        }

        public int IndexOf(UInt4Item reportID)
        {
            return eventReports.IndexOf(reportID);
        }

        public void Insert(int index, UInt4Item item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The index must lie in 0..Count-1, or the inner list throws ArgumentOutOfRangeException.
        /// </summary>
        public UInt4Item this[int index]
        {
            get
            {
                return eventReports[index];
            }
            set
            {
                eventReports[index] = value;
            }
        }

        /// <summary>
        /// Appends without a duplicate check, so the same report ID can appear twice, and Remove
        /// then drops only the first match.
        /// </summary>
        public void Add(UInt4Item reportID)
        {
            eventReports.Add(reportID);
        }

        public void Clear()
        {
            eventReports.Clear();
        }

        public bool Contains(UInt4Item reportID)
        {
            return eventReports.Contains(reportID);
        }

        public void CopyTo(UInt4Item[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { return eventReports.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }


        public bool Remove(UInt4Item reportID)
        {
            if (eventReports.Remove(reportID))
            {
                return true;
            }
            else
            {
                return false;
            }

        }



        public IEnumerator<UInt4Item> GetEnumerator()
        {
            return eventReports.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return eventReports.GetEnumerator();
        }

    }
}
