using System;
using System.Collections.Generic;
using PRIDALIN.FabLink.API.Internal;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Implements the <see cref="IPersistentStorage" /> interface by storing its data in memory.
    /// This is the default implementation.
    /// </summary>
    /// <seealso cref="IPersistentStorage" />
    public class InMemoryPersistentStorage : IPersistentStorage
    {
        /// <summary>
        /// The comparer is read when the dictionary is first used, not when the store is created.
        /// </summary>
        private readonly Lazy<Dictionary<string, string>> valueStore = new Lazy<Dictionary<string, string>>(() =>
            new Dictionary<string, string>(HostCommunicationClientExtensions.Gem300ObjectIdComparer));

        internal Dictionary<string, string> ValueStore => valueStore.Value;

        /// <summary>
        /// Loads the data saved for the provided key. If no value exists, string.Empty
        /// is returned.
        /// </summary>
        public string LoadData(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
            }

            if (!ValueStore.TryGetValue(key, out var value))
            {
                return string.Empty;
            }

            return value;
        }

        /// <summary>
        /// Saves data for the specified key
        /// </summary>
        public void SaveData(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
            }

            // A null value throws ArgumentException, not ArgumentNullException; an existing key is
            // overwritten.
            ValueStore[key] = value ?? throw new ArgumentException("Value cannot be null.", nameof(value));
        }

        /// <summary>
        /// Removes the data for the specified key
        /// </summary>
        public void RemoveData(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(key));
            }

            // Removing a missing key does nothing and does not throw.
            ValueStore.Remove(key);
        }
    }
}
