/*
 * Stores a window placement for per-camera settings and round-trips it through XML as a Base64
 * string of the placement's bytes. WriteXml converts the placement with
 * Utils.WindowPlacementToBytes, and ReadXml converts it back with
 * HelperWINDOWPLACEMENT.BytesToWindowPlacement. Equality and hashing use only that placement.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
	public class CameraSpecificStorage : IXmlSerializable, IEquatable<CameraSpecificStorage>
	{
		public WINDOWPLACEMENT WindowPlacement;

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				// The try sits inside the loop, so a bad element, such as invalid Base64, is
				// reported and reading continues with the next node instead of stopping.
				try
				{
					if (reader.NodeType == XmlNodeType.EndElement)
					{
						reader.ReadEndElement(); // <- this will move reader to next, like ReadStartElement
						return;
					}
					else if (reader.NodeType == XmlNodeType.Element)
					{
						if (!reader.IsEmptyElement)
						{
							string elementName = reader.Name;

							switch (elementName)
							{
								case "WindowPlacement":
									byte[] bytes = Convert.FromBase64String(reader.ReadString());
									WindowPlacement = HelperWINDOWPLACEMENT.BytesToWindowPlacement(bytes);
									break;
								default:
									XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
									break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			byte[] placementBytes = Utils.WindowPlacementToBytes(WindowPlacement);
			writer.WriteElementString("WindowPlacement", Convert.ToBase64String(placementBytes));
		}

		public bool Equals(CameraSpecificStorage other)
		{
			return Equals(WindowPlacement, other.WindowPlacement);
		}

		#endregion

		public override bool Equals(object other)
		{
			return other is CameraSpecificStorage a && Equals(a);
		}

		public override int GetHashCode()
		{
			return WindowPlacement.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}: {1};", "WindowPlacement", WindowPlacement);
		}
	}
}
