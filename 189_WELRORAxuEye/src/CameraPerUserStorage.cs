/*
 * Holds two brightness values, one for the dome light and one for the coaxial light, compares them
 * by value, and reads and writes them as XML child elements through IXmlSerializable. WriteXml
 * writes both values in the round-trip "R" format with the invariant culture, and ReadXml parses
 * them back with the same culture. A value therefore survives a save and load unchanged whatever
 * the machine's locale.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.xuEye
{
	
	public class CameraPerUserStorage : IXmlSerializable, IEquatable<CameraPerUserStorage>
	{
		
		public CameraPerUserStorage()
		{
		}

		
		public bool Equals(CameraPerUserStorage other)
		{
			return this.BrightnessDomeLight == other.BrightnessDomeLight && this.BrightnessCoaxialLight == other.BrightnessCoaxialLight;
		}

		public override bool Equals(object other)
		{
			return other is CameraPerUserStorage && this.Equals((CameraPerUserStorage)other);
		}

		public override int GetHashCode()
		{
			// XOR of the two field hashes keeps equal instances hashing alike, since Equals
			// compares exactly these two fields.
			return this.BrightnessDomeLight.GetHashCode() ^ this.BrightnessCoaxialLight.GetHashCode();
		}

		public override string ToString()
		{
			return "BrightnessDomeLight: " + this.BrightnessDomeLight.ToString("F2", CultureInfo.InvariantCulture) + ", BrightnessCoaxialLight: " + this.BrightnessCoaxialLight.ToString("F2", CultureInfo.InvariantCulture);
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		
		public void ReadXml(XmlReader reader)
		{
			// Loops until it reaches an end tag belonging to the enclosing element; that tag is
			// consumed and the method returns. Empty elements are passed over and leave the field
			// at its current value.
			while (reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				if (nodeType != XmlNodeType.Element)
				{
					if (nodeType == XmlNodeType.EndElement)
					{
						reader.ReadEndElement();
						return;
					}
				}
				else if (!reader.IsEmptyElement)
				{
					string name = reader.Name;
					if (!(name == "BrightnessDomeLight"))
					{
						if (!(name == "BrightnessCoaxialLight"))
						{
							XmlUtils.HandleUnhandledElement(reader, name, base.GetType(), false, true);
						}
						else
						{
							this.BrightnessCoaxialLight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
						}
					}
					else
					{
						this.BrightnessDomeLight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
					}
				}
			}
		}

		
		public void WriteXml(XmlWriter writer)
		{
			// The "R" format round-trips, e.g. 0.1 is written as "0.1" and double.Parse gives back
			// the identical double.
			writer.WriteElementString("BrightnessDomeLight", this.BrightnessDomeLight.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("BrightnessCoaxialLight", this.BrightnessCoaxialLight.ToString("R", CultureInfo.InvariantCulture));
		}

		
		public double BrightnessDomeLight;
		
		public double BrightnessCoaxialLight;
	}
}
