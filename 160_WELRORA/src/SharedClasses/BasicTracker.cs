using System.Collections.Generic;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Remembers what an import created for each source key (for example the new number of a
    /// field per imported field number), so later references reuse it.
    /// </summary>
    public class BasicTracker<T1, T2> : IImportTracker<T1, T2>
    {
        private readonly Dictionary<T1, T2> _entries = new Dictionary<T1, T2>();

        public bool TryGetValue(T1 key, out T2 value)
        {
            return _entries.TryGetValue(key, out value);
        }

        /// <summary>
        /// A key added again replaces its value.
        /// </summary>
        public void Add(T1 key, T2 value)
        {
            _entries[key] = value;
        }
    }
}
