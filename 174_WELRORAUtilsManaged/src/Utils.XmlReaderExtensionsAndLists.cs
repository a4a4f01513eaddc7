using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// <see cref="XmlUtils.ReadXml"/> as an extension of the reader: reads the child elements
        /// of the current element through readXmlElement, and its end tag.
        /// </summary>
        public static void ReadXml(this XmlReader reader, Action<XmlReader, string> readXmlElement)
        {
            XmlUtils.ReadXml(reader, readXmlElement);
        }

        /// <summary>
        /// <see cref="XmlUtils.ReadListItems{T}"/> as an extension of the reader.
        /// </summary>
        public static List<T> ReadListItems<T>(this XmlReader reader, string nameOfClass) where T : new()
        {
            return XmlUtils.ReadListItems<T>(reader, nameOfClass);
        }

        /// <summary>
        /// True when both lists hold equal items (Equals) in the same order, or both are null.
        /// A null list compared with a list throws.
        /// </summary>
        public static bool CompareLists<T>(this IEnumerable<T> list, IEnumerable<T> other)
        {
            if (other == null)
                return list == null;
            return list.SequenceEqual(other);
        }

        /// <summary>
        /// True for a null collection and for one without items.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            return collection == null || !collection.Any();
        }
    }
}
