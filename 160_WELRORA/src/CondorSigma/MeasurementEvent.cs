using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// This object will tell all the needed events that took place during measurement and their relative time.
    /// </summary>
    public class MeasurementEvent : IMeasurementEvent, IXmlSerializable, IEquatable<MeasurementEvent>
    {
        /// <summary>
        ///  Type of the measurement event (Start, Stop, etc.)
        /// </summary>
        public MeasurementEventType MeasurementEventType { get; set; }
        /// <summary>
        /// Sample index from the beginning of the measurement
        /// </summary>
        public UInt32 SampleIndex { get; set; }
        /// <summary>
        /// Time in which event took place
        /// </summary>
        public DateTime Time { get; set; }
        /// <summary>
        /// Optional description string
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Gets the headers.
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetHeaders()
        {
            // Column order here must match the value order returned by GetArrayOfStrings;
            // subclasses overriding one should override both.
            return new string[] { "SampleIndex", "Time", "Type", "Description" };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementEvent"/> class.
        /// </summary>
        public MeasurementEvent() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementEvent"/> class.
        /// </summary>
        /// <param name="sampleIndex">Index of the sample.</param>
        /// <param name="measurementEventType">Type of the measurement event.</param>
        /// <param name="description">The description.</param>
        public MeasurementEvent(UInt32 sampleIndex, MeasurementEventType measurementEventType, String description)
        {
            this.MeasurementEventType = measurementEventType;
            this.SampleIndex = sampleIndex;
            this.Description = description;
            // Time is taken from the local clock when the event is constructed, not from the
            // sample index, so two events built at different moments never compare equal even with
            // the same index.
            this.Time = DateTime.Now;
        }

        /// <summary>
        /// Filters the specified list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="measurementEvents">The list.</param>
        /// <returns></returns>
        public static List<T> Filter<T>(IList<IMeasurementEvent> measurementEvents) where T : IMeasurementEvent
        {
            // Returns a new list; an empty input gives an empty list, and items keep their
            // original order.
            List<T> result = new List<T>();

            foreach (IMeasurementEvent item in measurementEvents)
            {
                // The is-pattern also matches subclasses of T, so filtering on MeasurementEvent
                // returns every derived event too.
                if (item is T typedEvent)
                    result.Add(typedEvent);
            }

            return result;
        }

        /// <summary>
        /// Gets the array of strings.
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetArrayOfStrings()
        {
            // Millisecond text format for display only; it drops sub-millisecond ticks and the
            // DateTimeKind, unlike the "o" format used in WriteXml.
            return new string[] { this.SampleIndex.ToString(),
                                  this.Time.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                  this.MeasurementEventType.ToString(),
                                  this.Description};
        }

        #region IXmlSerializable Members


        /// <summary>
        /// Gets the schema.
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the XML element.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>        
        protected virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            // Returns true when the element was consumed, so subclasses can tell whether the base
            // recognised it.
            switch (elementName)
            {
                case "MeasurementEventType":
                    // Enum.Parse throws on a name not defined in MeasurementEventType, and the
                    // match is case-sensitive.
                    this.MeasurementEventType = (MeasurementEventType)Enum.Parse(typeof(MeasurementEventType), reader.ReadString());
                    return true;
                // Both "Index" and "SampleIndex" are accepted on read, but WriteXml only ever
                // writes "SampleIndex".
                case "Index":
                case "SampleIndex":
                    // UInt32.Parse throws on negative, non-numeric or overflowing text.
                    this.SampleIndex = UInt32.Parse(reader.ReadString());
                    return true;
                case "Time":
                    // RoundtripKind keeps the Kind written by the "o" format, so a local time read
                    // back stays local.
                    this.Time = DateTime.Parse(reader.ReadString(), null, System.Globalization.DateTimeStyles.RoundtripKind);
                    return true;
                case "Description":
                    this.Description = reader.ReadString();
                    return true;
                default:
                    XmlUtils.HandleUnhandledElement(reader, elementName, this.GetType(), false, true);
                    return false;

            }
        }


        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public virtual void ReadXml(XmlReader reader)
        {
            // Reads child elements until the first end tag, which is taken as the end of this
            // event; that end tag is left as the current node.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        this.ReadXMLElement(reader.Name, reader);
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            // Element names written here must stay matched to the cases in ReadXMLElement, or the
            // data cannot be read back.
            writer.WriteElementString("MeasurementEventType", this.MeasurementEventType.ToString());
            writer.WriteElementString("SampleIndex", this.SampleIndex.ToString());
            writer.WriteElementString("Time", this.Time.ToString("o"));

            // A null Description writes no element at all, so after a round trip it stays null
            // rather than becoming empty.
            if (this.Description != null)
            {
                writer.WriteElementString("Description", Description);
            }
        }

        #endregion

        #region IEquatable<MeasurementEvent> Members

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(MeasurementEvent other)
        {
            // MeasurementEventType is not compared, so events differing only in type are equal;
            // GetHashCode leaves it out to match.
            if (other == null)
            {
                return false;
            }

            if (this.SampleIndex != other.SampleIndex)
            {
                return false;
            }

            if (this.Time != other.Time)
            {
                return false;
            }

            if (this.Description != other.Description)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other)
        {
            if (!(other is MeasurementEvent))
            {
                return false;
            }

            return this.Equals((MeasurementEvent)other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of the three fields; a null Description adds 0. Equal objects must keep equal
            // hashes, so any field added to Equals belongs here as well.
            return (this.Description?.GetHashCode() ?? 0) ^ this.Time.GetHashCode() ^ this.SampleIndex.GetHashCode();
        }
        #endregion
    }
}
