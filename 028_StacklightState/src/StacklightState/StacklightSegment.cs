/*
 * Holds one stacklight segment's id, color and blink flag, and carries it through copying, XML,
 * equality and text. WriteXml emits one element per property, named after that property, and
 * ReadXml feeds each child element back through ReadXmlElement, so the two stay matched only while
 * those names stay in step. Equality and hashing use the same three values.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace StacklightState
{
	public class StacklightSegment : IStacklightSegment, IXmlSerializable, IEquatable<StacklightSegment>
	{
		public int SegmentId
		{
			get;
			set;
		}

		public SegmentColors SegmentColor
		{
			get;
			set;
		}

		public bool Blink
		{
			get;
			set;
		}

		public StacklightSegment()
		{ }

		/// <summary>
		/// Copies all three values; Clone relies on this to return an independent segment in the
		/// same state.
		/// </summary>
		public StacklightSegment(StacklightSegment p)
		{
			SegmentId = p.SegmentId;
			SegmentColor = p.SegmentColor;
			Blink = p.Blink;
		}

		public IStacklightSegment Clone()
		{
			return new StacklightSegment(this);
		}

		#region "IXmlSerializable Members"

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			reader.ReadXml(ReadXmlElement);
		}

		/// <summary>
		/// The ReadXmlElement is designed to be passed to the <see cref="XmlUtils.ReadXml"/> function
		/// using the <see cref="Action"/><see cref="XmlReader"/><see cref="string"/> signature
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="elementName"></param>
		private void ReadXmlElement(XmlReader reader, string elementName)
		{
			// Each case parses the element's text: int.Parse and Enum.Parse throw on text they
			// cannot read, and bool.Parse accepts the True or False that WriteXml emits.
			switch (elementName)
			{
				case nameof(SegmentId):
					SegmentId = int.Parse(reader.ReadString());
					break;
				case nameof(SegmentColor):
					SegmentColor = (SegmentColors)Enum.Parse(typeof(SegmentColors), reader.ReadString());
					break;
				case nameof(Blink):
					Blink = bool.Parse(reader.ReadString());
					break;
				default:
					XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
					break;
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Values are written with ToString, so an enum goes out as its name, which Enum.Parse
			// in ReadXmlElement reads back.
			writer.WriteElementString(nameof(SegmentId), SegmentId.ToString());
			writer.WriteElementString(nameof(SegmentColor), SegmentColor.ToString());
			writer.WriteElementString(nameof(Blink), Blink.ToString());
		}

		#endregion "IXmlSerializable Members"

		#region IEquatable<StacklightSegment> Members

		public bool Equals(StacklightSegment other)
		{
			{
				if (SegmentId != other.SegmentId) { return false; }
				if (SegmentColor != other.SegmentColor) { return false; }
				if (Blink != other.Blink) { return false; }
				return true;
			}
		}

		public override bool Equals(object other)
		{
			return other is StacklightSegment && Equals((StacklightSegment)other);
		}

		public override int GetHashCode()
		{
			// XORs the three hashes, so segments that are equal by Equals hash alike.
			return SegmentId.GetHashCode() ^
			SegmentColor.GetHashCode() ^
			Blink.GetHashCode();
		}

		/// <summary>
		/// Example: segment 2, White, not blinking gives SegmentId: 2,SegmentColor: White,Blink:
		/// False.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(string.Format("{0}: {1}", nameof(SegmentId), SegmentId));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(SegmentColor), SegmentColor));
			stringBuilder.Append(',');
			stringBuilder.Append(string.Format("{0}: {1}", nameof(Blink), Blink));

			return stringBuilder.ToString();
		}
		#endregion IEquatable<StacklightSegment> Members
	}
}
