using System;
using System.Collections.Concurrent;
using PRIDALIN.FabLink.API.Internal;

namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>
    /// Typed load, save and remove on top of the string store, using XML text and keys that carry
    /// the type name.
    /// </summary>
    public static class PersistentStorageExtensions
    {
        /// <summary>
        /// One serializer is cached per type and shared across threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IXmlSerializer> Serializers = new ConcurrentDictionary<Type, IXmlSerializer>();

        /// <summary>
        /// Tries to load the value with the primary key of the id parameter.
        /// If no value exists, the new() constructor of the  type parameter T is called.
        /// </summary>
        /// <typeparam name="T">Type of the object to load.</typeparam>
        public static T Load<T>(this IPersistentStorage storage, object key)
            where T : new()
        {
            if (storage is null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            var data = storage.LoadData(BuildKey<T>(key));
            // A missing key gives empty data, which the serializer has to turn into a new T, as
            // the summary above says.
            return GetXmlSerializer<T>().Deserialize(data);
        }

        /// <summary>
        /// Saves the specified value in the storage with the primary
        /// key of the id parameter.
        /// </summary>
        /// <typeparam name="T">Type of the value to save.</typeparam>
        /// <param name="key"></param>
        /// <param name="value">Value to be saved</param>
        public static void Save<T>(this IPersistentStorage storage, object key, T value)
            where T : new()
        {
            if (storage is null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            var data = GetXmlSerializer<T>().Serialize(value);

            storage.SaveData(BuildKey<T>(key), data);
        }

        /// <summary>
        /// Removes the value with the specified id from the storage
        /// </summary>
        /// <typeparam name="T">Type of the value to remove.</typeparam>
        /// <param name="key"></param>
        public static void Remove<T>(this IPersistentStorage storage, object key)
            where T : new()
        {
            if (storage is null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            storage.RemoveData(BuildKey<T>(key));
        }

        private static string BuildKey<T>(object key)
            where T : new()
        {
            if (key is null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Slashes and backslashes become underscores, so the keys "a/b" and "a_b" land on the
            // same stored entry.
            var keyId = key.ToString().Replace("/", "_").Replace(@"\", "_");
            // The type name is part of the key, so the same key used with two types of different
            // names never collides; for example type List`1 with key "X/1" gives "List`1-X_1". The
            // name has no type arguments, so List<string> and List<byte> share it and each needs a
            // key of its own.
            return typeof(T).Name + "-" + keyId;
        }

        private static IXmlSerializer<T> GetXmlSerializer<T>()
            where T : new()
        {
            // The cast holds because the cached entry for typeof(T) is always a
            // TypedXmlSerializer<T>.
            return (IXmlSerializer<T>)Serializers.GetOrAdd(typeof(T), type => new TypedXmlSerializer<T>());
        }
    }
}
