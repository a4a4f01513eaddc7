/*
 * Builds and caches XmlSerializer instances for Message whose Content member can hold any type
 * from a growing set. Callers ask for a serializer that covers one or more types. Unknown types
 * are added to the shared set and the serializer is rebuilt, while known types reuse the cached
 * one unless a fresh instance is requested. In this class, the set and the cache change only under
 * a lock on this instance, and AddContentTypes drops the cache so the next request rebuilds it.
 * ReflectSubject maps a type to its XML element name and caches the result per type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.VFLCommunication.Messaging
{
    internal class XmlSerializationProvider : IXmlSerializationProvider
    {
        /// <summary>
        /// Name of the Message member whose serialization is overridden to accept the content
        /// types.
        /// </summary>
        private const string BodyElement = "Content";

        /// <summary>
        /// Caches the ReflectSubject result per type.
        /// </summary>
        private readonly ConcurrentDictionary<Type, string> reflectedTypes = new ConcurrentDictionary<Type, string>();
        
        /// <summary>
        /// Shared serializer for the current ContentTypes, where null means it must be rebuilt; it
        /// is volatile so the unlocked reads in GetSerializer see the latest instance.
        /// </summary>
        private volatile XmlSerializer serializer;

        public XmlSerializationProvider()
        {
            ContentTypes = new HashSet<Type>();
        }

        internal HashSet<Type> ContentTypes { get; }

        public void AddContentTypes(IEnumerable<Type> types, bool createSerializer = false)
        {
            lock (this)
            {
                // The input is materialized so it is enumerated once, and Count over Add both adds
                // the types and counts the new ones. For example, with ContentTypes {A} and input
                // [A, B, B], added is 1.
                List<Type> typeList = types.ToList();
                int added = typeList.Count(typeToAdd => ContentTypes.Add(typeToAdd));

                // Without createSerializer the cached serializer is dropped, so the next call of
                // one of the GetSerializer methods rebuilds it with the newly added types.
                if (added > 0)
                {
                    serializer = createSerializer ? CreateSerializer(ContentTypes) : null;
                }
            }
        }

        public XmlSerializer GetSerializer(Type contentMessageType, out IEnumerable<Type> includedMessageTypes)
        {
            return GetSerializer(contentMessageType, out includedMessageTypes, false);
        }

        public XmlSerializer GetSerializer(
            IEnumerable<Type> contentMessageTypes,
            out IEnumerable<Type> includedMessageTypes)
        {
            return GetSerializer(contentMessageTypes, out includedMessageTypes, false);
        }

        public XmlSerializer GetSerializer(Type contentMessageType)
        {
            return this.GetSerializer(contentMessageType, out _);
        }

        public XmlSerializer GetSerializer(IEnumerable<Type> contentMessageTypes)
        {
            return this.GetSerializer(contentMessageTypes, out _);
        }

        public XmlSerializer GetSerializerNewInstance(Type contentMessageType)
        {
            return this.GetSerializer(contentMessageType, out _, true);
        }

        public XmlSerializer GetSerializerNewInstance(Type contentMessageType, out IEnumerable<Type> includedMessageTypes)
        {
            return this.GetSerializer(contentMessageType, out includedMessageTypes, true);
        }

        public XmlSerializer GetSerializerNewInstance(IEnumerable<Type> contentMessageTypes)
        {
            return this.GetSerializer(contentMessageTypes, out _, true);
        }

        public XmlSerializer GetSerializerNewInstance(
            IEnumerable<Type> contentMessageTypes,
            out IEnumerable<Type> includedMessageTypes)
        {
            return this.GetSerializer(contentMessageTypes, out includedMessageTypes, true);
        }
        public string ReflectSubject(Type contentMessageType)
        {
            // A type without XmlRoot, or with an empty ElementName, maps to its class name, and
            // otherwise to ElementName; only attributes declared on the type itself count.
            return reflectedTypes.GetOrAdd(
                contentMessageType,
                x =>
                    {
                        string reflectedSubject;
                        object[] attributes = contentMessageType.GetCustomAttributes(
                            typeof(XmlRootAttribute), false);
                        if (attributes.Length < 1)
                        {
                            reflectedSubject = contentMessageType.Name;
                        }
                        else
                        {
                            XmlRootAttribute xmlRoot = attributes[0] as XmlRootAttribute;

                            if (xmlRoot != null && !string.IsNullOrEmpty(xmlRoot.ElementName))
                            {
                                reflectedSubject = xmlRoot.ElementName;
                            }
                            else
                            {
                                reflectedSubject = contentMessageType.Name;
                            }
                        }

                        return reflectedSubject;
                    });
        }

        /// <summary>
        /// Each content type becomes one XmlElement choice on Message.Content, named after its
        /// XmlRoot element or its class name. For example, a type Foo in namespace N without
        /// XmlRoot maps to element Foo in namespace N.
        /// </summary>
        private static XmlSerializer CreateSerializer(IEnumerable<Type> contentTypes)
        {
            // A null input gives a plain Message serializer without content overrides; the calls
            // in this class pass a non-null collection.
            if (contentTypes == null)
            {
                return new XmlSerializer(typeof(Message));
            }

            XmlAttributes attributes = new XmlAttributes();

            foreach (var type in contentTypes)
            {
                // Here attributes inherited from base classes also count, unlike in
                // ReflectSubject.
                var rootAttributes = type.GetCustomAttributes(typeof(XmlRootAttribute), true);

                if (rootAttributes.Length == 0)
                {
                    attributes.XmlElements.Add(
                        new XmlElementAttribute(type.Name, type)
                        {
                            Namespace = type.Namespace ?? string.Empty
                        });
                }
                else
                {
                    XmlRootAttribute attribute = rootAttributes[0] as XmlRootAttribute;
                    if (attribute == null)
                    {
                        continue;
                    }

                    XmlElementAttribute element = new XmlElementAttribute(attribute.ElementName, type)
                    {
                        Namespace = attribute.Namespace ?? string.Empty
                    };
                    attributes.XmlElements.Add(element);
                }
            }

            XmlAttributeOverrides xmlOverrides = new XmlAttributeOverrides();
            var tMessage = typeof(Message);
            xmlOverrides.Add(tMessage, BodyElement, attributes);

            return new XmlSerializer(tMessage, xmlOverrides);
        }

        /// <summary>
        /// Uses double-checked caching. A lock-free path answers known types from the cache, and
        /// the locked path rechecks, fills an empty cache, or adds an unknown type and rebuilds.
        /// For example, with ContentTypes {A}, asking for B leaves the cache holding a serializer
        /// for {A, B}.
        /// </summary>
        private XmlSerializer GetSerializer(
            Type contentMessageType,
            out IEnumerable<Type> includedMessageTypes,
            bool newInstance)
        {
            if (ContentTypes.Contains(contentMessageType))
            {
                List<Type> serializationTypes;
                lock (this)
                {
                    serializationTypes = ContentTypes.ToList();
                }
                includedMessageTypes = serializationTypes;
                // A new instance is built from the snapshot and never stored, so the cache is left
                // unchanged.
                if (newInstance)
                {
                    return CreateSerializer(serializationTypes);
                }
                // A null cached serializer means none has been built for the current types, so the
                // method falls through to build one under the lock.
                var cached = serializer;
                if (cached != null)
                {
                    return cached;
                }
            }

            lock (this)
            {
                // The check is repeated under the lock because another thread may have added the
                // type, or dropped the cache, since the first check.
                if (ContentTypes.Contains(contentMessageType))
                {
                    var serializationTypes = ContentTypes.ToList();
                    includedMessageTypes = serializationTypes;
                    if (newInstance)
                    {
                        return CreateSerializer(serializationTypes);
                    }
                    serializer = serializer ?? CreateSerializer(serializationTypes);
                    return serializer;
                }

                // For an unknown type, the returned serializer is also stored as the cache,
                // whether or not a new instance was requested.
                ContentTypes.Add(contentMessageType);
                var list = ContentTypes.ToList();
                includedMessageTypes = list;
                serializer = CreateSerializer(list);
                return serializer;
            }
        }

        private XmlSerializer GetSerializer(
            IEnumerable<Type> contentMessageTypes,
            out IEnumerable<Type> includedMessageTypes,
            bool newInstance)
        {
            // The input is materialized because it is checked twice and may be added from.
            List<Type> contentTypes = contentMessageTypes.ToList();

            // The fast path is taken only when every requested type is already known; an empty
            // input counts as all known.
            if (contentTypes.Select(newType => ContentTypes.Contains(newType)).All(found => found))
            {
                List<Type> serializationTypes;
                lock (this)
                {
                    serializationTypes = ContentTypes.ToList();
                }
                includedMessageTypes = serializationTypes;
                if (newInstance)
                {
                    return CreateSerializer(serializationTypes);
                }
                var cached = serializer;
                if (cached != null)
                {
                    return cached;
                }
            }

            lock (this)
            {
                if (contentTypes.Select(newType => ContentTypes.Contains(newType)).All(found => found))
                {
                    var serializationTypes = ContentTypes.ToList();
                    includedMessageTypes = serializationTypes;
                    if (newInstance)
                    {
                        return CreateSerializer(serializationTypes);
                    }
                    serializer = serializer ?? CreateSerializer(serializationTypes);
                    return serializer;
                }

                // All requested types are added, the HashSet ignores duplicates, and one
                // serializer is built for the whole set.
                contentTypes.ForEach(newType => ContentTypes.Add(newType));
                var list = ContentTypes.ToList();
                includedMessageTypes = list;
                serializer = CreateSerializer(list);
                return serializer;
            }
        }
    }
}
