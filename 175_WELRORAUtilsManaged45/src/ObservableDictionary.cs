using System.Collections.Generic;

namespace WELRORA.UtilsManaged45
{
    /// <summary>
    /// The dictionary with change notifications that views bind to; it is the
    /// <see cref="AsyncObservableDictionary{TKey,TValue}"/> under the name its callers use.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : AsyncObservableDictionary<TKey, TValue>
    {
        public ObservableDictionary()
        {
        }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }
}
