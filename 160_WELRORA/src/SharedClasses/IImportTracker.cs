/*
 * Generic key-to-value store offering dictionary-style TryGetValue and Add.
 */
using System.Windows;

namespace WELRORA.SharedClasses
{
    public interface IImportTracker<T1, T2>
    {
        bool TryGetValue(T1 key, out T2 value);
        void Add(T1 key, T2 value);
    }
}
