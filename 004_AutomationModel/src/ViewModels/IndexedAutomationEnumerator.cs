using AutomationModel.Entries;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AutomationModel.ViewModels
{
    public class IndexedAutomationEnumerator : IEnumerator<IndexedAutomationEntry>
    {

        IndexedAutomation _indexedautomation;
        IndexedAutomationEntryContainer _currentindexedcontainer;
        int _currentindex = -1;

        /// <summary>
        /// Current starts null; the first MoveNext points it at the first item.
        /// </summary>
        public IndexedAutomationEnumerator(IndexedAutomation indexedautomation)
        {
            this._indexedautomation = indexedautomation;
            this._currentindexedcontainer = indexedautomation;
        }

        public IndexedAutomationEntry Current { get; set; }

        object IEnumerator.Current => Current;

        /// <summary>
        /// Disposing the enumerator also disposes the automation it was given.
        /// </summary>
        public void Dispose()
        {
            this._indexedautomation?.Dispose();
        }

        public bool MoveNext()
        {
            var items = this._currentindexedcontainer?.ContainerItems;
            if (items == null || this._currentindex + 1 >= items.Count())
            {
                return false; // no next node to move to
            }

            this._currentindex++;
            this.Current = items.ElementAt(this._currentindex);
            return true;
        }

        public void Reset()
        {
            // There is always only one head node in the whole tree, so it's ok to hardcode it

            this._currentindexedcontainer = this._indexedautomation;
            this._currentindex = -1;
            // Null when the automation or its item list is missing or empty; the null-conditionals
            // keep this from throwing.
            this.Current = this._currentindexedcontainer?.ContainerItems?.FirstOrDefault();
        }
    }
}
