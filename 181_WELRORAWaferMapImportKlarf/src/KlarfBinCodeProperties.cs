using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// Bin code properties
	/// </summary>
	public class KlarfBinCodeProperties : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<KlarfBinCodeProperties>
	{
		private int _binCode;

		/// <summary>
		/// Bin code
		/// </summary>
		public int BinCode
		{
			// The setters raise PropertyChanged even when the value does not change.
			get { return _binCode; }
			set
			{
				_binCode = value;
				OnPropertyChanged("BinCode");
			}
		}

		private bool _autoSelect;

		/// <summary>
		/// If true, defects with bin code are selected automatically
		/// </summary>
		public bool AutoSelect
		{
			get { return _autoSelect; }
			set
			{
				_autoSelect = value;
				OnPropertyChanged("AutoSelect");
			}
		}

		/// <summary>
		/// Return the defaults bin code definitions
		/// </summary>
		/// <returns></returns>
		public static List<KlarfBinCodeProperties> GetDefaults()
		{
			// Only bin code 114 is auto-selected by default; every call returns a new list.
			return new List<KlarfBinCodeProperties>
			{
				new KlarfBinCodeProperties
				{
					BinCode = 114,
					AutoSelect = true
				},
			};
		}

		#region IXmlSerializable members

		/// <summary>
		/// Returns null
		/// </summary>
		/// <returns>The schema from the xml data</returns>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Read from XmlReader
		/// </summary>
		/// <param name="reader">readder</param>
		public void ReadXml(XmlReader reader)
		{
			// Reads child elements until the first end element, which is consumed before
			// returning, so the reader ends past this object.
			while (reader.Read())
			{
				try
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							// Empty elements are skipped and leave the property at its current
							// value.
							if (!reader.IsEmptyElement)
							{
								string name = reader.Name;
								switch (name)
								{
									case "BinCode":
										// Parsed with the invariant culture to match the integer
										// written by WriteXml.
										BinCode = int.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "AutoSelect":
										AutoSelect = bool.Parse(reader.ReadString());
										break;
									default:
										// Unknown elements are passed on rather than stopping the
										// read.
										XmlUtils.HandleUnhandledElement(reader, name, GetType(
											), false, true);
										break;
								}
							}
							break;
						case XmlNodeType.EndElement:
							reader.ReadEndElement();

							return;
					}
				}
				catch (Exception e)
				{
					// A parse error on one element is handled and reading goes on with the next
					// node, so a bad value leaves the property unchanged.
					Utils.HandleException(e, false);
				}
			}
		}

		/// <summary>
		/// Write to XmlWriter
		/// </summary>
		/// <param name="writer">write</param>
		public void WriteXml(XmlWriter writer)
		{
			// Written with the current culture; ReadXml parses the bin code with the invariant
			// culture.
			writer.WriteElementString("BinCode", BinCode.ToString());
			writer.WriteElementString("AutoSelect", AutoSelect.ToString());
		}

		#endregion

		#region IEquatable<KlarfBinCodeProperties> Members

		/// <summary>
		/// Compares this object with another.
		/// </summary>
		/// <param name="other">Object to compare.</param>
		/// <returns></returns>
		public bool Equals(KlarfBinCodeProperties other)
		{
			// A null argument throws here rather than returning false.
			if (BinCode != other.BinCode)	return false;
			if (AutoSelect != other.AutoSelect)
											return false;

			return true;
		}

		#endregion

		#region Overrides of Object

		public override bool Equals(object other)
		{
			if (!(other is KlarfBinCodeProperties))
				return false;

			return Equals((KlarfBinCodeProperties) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return BinCode.GetHashCode()
					^ AutoSelect.GetHashCode();
		}

		public override string ToString()
		{
			var s = new StringBuilder();
			s.AppendFormat("{0}", BinCode);
			s.AppendFormat(", {0}", AutoSelect);
			return s.ToString();
		}
		#endregion

		#region Static methods
		/// <summary>
		/// Read the list of bin code definitions from the reader
		/// </summary>
		/// <param name="binCodesProperties">The list of bin code definitions</param>
		/// <param name="reader">The reader</param>
		public static void ReadXml(List<KlarfBinCodeProperties> binCodesProperties, XmlReader reader)
		{
			// Only elements named BinCodeProperties become entries; others are skipped, and the
			// first end element ends the list.
			bool advance = true;
			while (!advance || reader.Read())
			{
				advance = true;
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:
						if (reader.Name == "BinCodeProperties")
						{
							var klarfBinCodeDefinition = new KlarfBinCodeProperties();
							// Each entry consumes its own end element, so the loop here only sees
							// the list's end element.
							klarfBinCodeDefinition.ReadXml(reader);
							// Duplicate bin codes are added as they come; nothing removes them.
							binCodesProperties.Add(klarfBinCodeDefinition);
							// The entry's ReadXml already moved past its closing tag.
							advance = false;
						}

						break;
					case XmlNodeType.EndElement:
						reader.ReadEndElement();

						return;
				}
			}
		}

		/// <summary>
		/// Write the list of bin code definitions to the writer
		/// </summary>
		/// <param name="binCodesProperties">The list of bin code definitions</param>
		/// <param name="writer">The writer</param>
		public static void WriteXml(IEnumerable<KlarfBinCodeProperties> binCodesProperties, XmlWriter writer)
		{
			// The element names written here must match those ReadXml looks for.
			writer.WriteStartElement("BinCodesProperties");
			foreach (KlarfBinCodeProperties item in binCodesProperties)
			{
				writer.WriteStartElement("BinCodeProperties");
				item.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		#endregion
	}
}
