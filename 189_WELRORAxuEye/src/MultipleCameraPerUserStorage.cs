/*
 * Keeps dome and coaxial light brightness per camera serial number in a dictionary, and writes and
 * reads it as XML inside a CameraStorages element. SetBrightness replaces a camera's entry,
 * GetBrightness looks it up, and equality compares the dictionaries through Utils.Equals.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;


namespace WELRORA.xuEye
{
	public class MultipleCameraPerUserStorage : IXmlSerializable, IEquatable<MultipleCameraPerUserStorage>
	{
		private SerializableDictionary<string, CameraPerUserStorage> CameraStorages { get; set; }
			= new SerializableDictionary<string, CameraPerUserStorage>();

		public void SetBrightness(string serialNumber, double brightnessDomeLight, double brightnessCoaxialLight)
		{
			// Replaces any earlier entry for this serial with a new one holding only these two
			// values.
			CameraStorages[serialNumber] = new CameraPerUserStorage()
			{
				BrightnessDomeLight = brightnessDomeLight,
				BrightnessCoaxialLight = brightnessCoaxialLight
			};
		}

		public bool GetBrightness(string serialNumber, out double brightnessDomeLight, out double brightnessCoaxialLight)
		{
			CameraPerUserStorage cameraPerUserStorage;
			// A missing serial yields zeros and false. Both outcomes are logged with the serial
			// and the values to three decimals.
			if (!CameraStorages.TryGetValue(serialNumber, out cameraPerUserStorage))
			{
				brightnessDomeLight = 0;
				brightnessCoaxialLight = 0;
				Utils45.LogFunctionCall("serialNumber: '" + serialNumber + "'"
					+ String.Format(CultureInfo.InvariantCulture,
					", out {0}: {1:F3}", nameof(brightnessDomeLight), brightnessDomeLight)
					+ String.Format(CultureInfo.InvariantCulture,
					", out {0}: {1:F3}", nameof(brightnessCoaxialLight), brightnessCoaxialLight));
				return false;
			}
			else
			{
				brightnessDomeLight = cameraPerUserStorage.BrightnessDomeLight;
				brightnessCoaxialLight = cameraPerUserStorage.BrightnessCoaxialLight;
				Utils45.LogFunctionCall("serialNumber: '" + serialNumber + "'"
					+ String.Format(CultureInfo.InvariantCulture,
					", out {0}: {1:F3}", nameof(brightnessDomeLight), brightnessDomeLight)
					+ String.Format(CultureInfo.InvariantCulture,
					", out {0}: {1:F3}", nameof(brightnessCoaxialLight), brightnessCoaxialLight));
				return true;
			}
		}

		public bool Equals(MultipleCameraPerUserStorage other)
		{
			if (!Utils.Equals(CameraStorages, other.CameraStorages))
				return false;
			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is MultipleCameraPerUserStorage))
				return false;
			return Equals((MultipleCameraPerUserStorage)other);
		}

		public override int GetHashCode()
		{
			return CameraStorages.GetHashCode();
		}

		public override string ToString()
		{
			if (CameraStorages == null)
				return string.Empty;
			var sb = new StringBuilder();
			foreach (var kvp in CameraStorages)
			{
				sb.AppendLine(string.Format("  '{0}': {1}", kvp.Key, kvp.Value));
			}
			return sb.ToString();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Each Read steps forward through the nodes. A non-empty CameraStorages element replaces
		/// the dictionary and lets it read its content. Other non-empty elements go to
		/// HandleUnhandledElement without throwing, and empty elements are skipped. The first end
		/// element the loop meets is consumed and ends the call. Without a CameraStorages element,
		/// the dictionary created at construction stays in place.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (!reader.IsEmptyElement)
						{
							var localName = reader.Name;
							switch (localName)
							{
								case "CameraStorages":
									{
										CameraStorages = new SerializableDictionary<string, CameraPerUserStorage>();
										CameraStorages.ReadXml(reader);
									}
									break;
								default:
									XmlUtils.HandleUnhandledElement(reader, localName, GetType(), throwException: false);
									break;
							}
						}
						break;
					case XmlNodeType.EndElement:
						reader.ReadEndElement();
						return;
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// The wrapper element is written only when the dictionary is not null.
			if (CameraStorages != null)
			{
				writer.WriteStartElement("CameraStorages");
				CameraStorages.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}
}
