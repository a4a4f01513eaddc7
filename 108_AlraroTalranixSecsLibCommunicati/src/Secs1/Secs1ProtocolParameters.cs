/*
 * Holds the settings for a SECS-I serial link: port settings, baud rate, four protocol timeouts,
 * retry limit and master flag, plus device id, role and host flag. Most numeric setters check a
 * range and silently keep the previous value when the check fails, so an out-of-range value,
 * whether set in code or read from a file, leaves the default or last accepted value in place.
 * WriteXml emits one empty param element per setting with name and value attributes. ReadXml walks
 * those elements and passes each pair to ConvertValue, which sends it back through the same
 * setters.
 */
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Data;
using System;
using System.IO.Ports;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alraro.Talranix.SecsLib.Data.Transaction;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	[Serializable]
	public class Secs1ProtocolParameters : IProtocolParameters, IXmlSerializable
	{
		#region Fields
		private SerialPortSettigns				m_serialPortSettings = new SerialPortSettigns();
		private int											m_baudRate  = 9600;   /// min=300,max=9600, def= 9600
		private int											m_interChrTO = 500;   /// min=100,max=10000, def=500
		private int											m_protocolTO = 2000;  /// min=200,max=25000, def=2000
		private int											m_replyTO   = 45000;  /// min=1000,max=120000, def=45000
		private int											m_interBlockTO = 45000;   /// min=1000,max=120000, def=45000
		private int											m_retryLimit = 3;     /// max=31, def=3
		/// <summary>
		/// Defaults to false, so a new instance is a slave until the flag is set or loaded.
		/// </summary>
		private bool										m_master;
		#endregion

		#region Properties
		/// <summary>
		/// Port Settings
		/// </summary>
		public SerialPortSettigns PortSettings
		{
			get
			{
				return m_serialPortSettings; 
			}

			set
			{
				m_serialPortSettings = value; 
			}
		}

		/// <summary>
		/// Device Id
		/// </summary>
		public ushort DeviceID
		{
			get;set;
		}

		/// <summary>
		/// Communication Role
		/// </summary>
		public CommunicationRole CommunicationRole
		{
			get;set;
		}

		/// <summary>
		/// Remote is Host
		/// </summary>
		public bool RemoteIsHost
		{
			get;set;
		}

		/// <summary>
		/// Baudrate
		/// </summary>
		public int BaudRate
		{
			get
			{
				return m_baudRate; 
			}

			set
			{
				// Example: assigning 19200 falls outside 300..9600 and is dropped, leaving
				// BaudRate at 9600 or at its last accepted value.
				if (value >= 300 && value <= 9600)
				{
					m_baudRate = value;
				}
			}
		}

	 /// <summary>
	 /// Inter-character timeout
	 /// </summary>
	 public int InterChrTO
		{
			get
			{
				return m_interChrTO; 
			}

			set
			{
				if (value >= 100 && value <= 10000)
				{
					m_interChrTO = value;
				}
			}
		}

	 /// <summary>
	 /// Protocol timeout
	 /// </summary>
	 public int ProtocolTO
		{
			get
			{
				return m_protocolTO; 
			}

			set
			{
				if (value >= 200 && value <= 25000)
				{
					m_protocolTO = value;
				}
			}
		}

		/// <summary>
		/// Reply-Timeout
		/// </summary>
		public int ReplyTO
		{
			get
			{
				return m_replyTO; 
			}

			set
			{
				if (value >= 1000 && value <= 120000)
				{
					m_replyTO = value;
				}
			}
		}

		/// <summary>
		/// Inter-Block-Timeout
		/// </summary>
		public int InterBlockTO
		{
			get
			{
				return m_interBlockTO; 
			}

			set
			{
				if (value >= 1000 && value <= 120000)
				{
					m_interBlockTO = value;
				}
			}
		}

		/// <summary>
		/// Retry limit
		/// </summary>
		public int RetryLimit
		{
			get
			{
				return m_retryLimit; 
			}

			set
			{
				// Only an upper bound is checked, so any value up to 31 is stored, including zero
				// or a negative number.
				if (value <= 31)
				{
					m_retryLimit = value;
				}
			}
		}

		/// <summary>
		/// Master or slave
		/// </summary>
		public bool Master
		{
			get
			{
				return m_master; 
			}

			set
			{
				m_master = value; 
			}
		}
		#endregion

		#region ReadWriteXML
		/// <summary>
		/// Writes Settingsparameters to XML-Reader
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// DeviceID, CommunicationRole and RemoteIsHost are not written, so they are not
			// persisted. The names T1 to T4 and RTY must match the cases in ConvertValue for a
			// value to survive a save and load.
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "comport");
			writer.WriteAttributeString("value", this.PortSettings.PortNumber.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "baudrate");
			writer.WriteAttributeString("value", this.BaudRate.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "databits");
			writer.WriteAttributeString("value", this.PortSettings.DataBits.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "stopbits");
			writer.WriteAttributeString("value", this.PortSettings.StopBits.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "T1");
			writer.WriteAttributeString("value", this.InterChrTO.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "T2");
			writer.WriteAttributeString("value", this.ProtocolTO.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "T3");
			writer.WriteAttributeString("value", this.ReplyTO.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "T4");
			writer.WriteAttributeString("value", this.InterBlockTO.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "RTY");
			writer.WriteAttributeString("value", this.RetryLimit.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("param");
			writer.WriteAttributeString("name", "Master");
			// bool.ToString gives "True" or "False", and bool.Parse accepts both on reading.
			writer.WriteAttributeString("value", this.Master.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads Settingsparameters from XML-Reader
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// An empty Secs1 element has no params and no end element; the reader is left on it.
			if (reader.IsEmptyElement)
			{
				return;
			}
			reader.Read();
			// Each param element is written without content, so it produces no end-tag node. The
			// first EndElement is therefore the parent's closing tag, and the loop stops on it,
			// which is where the caller's next Read expects the reader to be.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// GetAttribute returns null when an attribute is absent, so any node lacking
				// either attribute is skipped.
				string name = reader.GetAttribute("name");
				string value = reader.GetAttribute("value");

				if ((name != null) && (value != null))
				{
					ConvertValue(name, value);
				}

				reader.Read();
			}
		}

		/// <summary>
		/// Converts value
		/// </summary>
		private void ConvertValue(string name, string value)
		{
			switch (name)
			{
				// int.Parse throws on text that is not a whole number; the exception is not caught
				// here, and the remaining params stay unread.
				case "comport": this.PortSettings.PortNumber = int.Parse(value); 
					break;

				case "baudrate": this.BaudRate = int.Parse(value); 
					break;

				case "databits": this.PortSettings.DataBits = int.Parse(value); 
					break;

				case "stopbits": 
					// The value is parsed as an enum name ignoring case, which matches the
					// StopBits.ToString output, such as "One", that WriteXml writes.
					this.PortSettings.StopBits = (StopBits)Enum.Parse(typeof(StopBits), value, true); 
					break;

				case "T1": this.InterChrTO = int.Parse(value); 
					break;

				case "T2": this.ProtocolTO = int.Parse(value); 
					break;

				case "T3": this.ReplyTO = int.Parse(value); 
					break;

				case "T4": this.InterBlockTO = int.Parse(value); 
					break;

				case "RTY": this.RetryLimit = int.Parse(value); 
					break;

				case "Master": this.Master = bool.Parse(value); 
					break;

				// Unknown names are skipped without error, so extra params in a file change
				// nothing.
				default:
					break;
			}
		}
		#endregion

		/// <summary>
		/// Returns null, as IXmlSerializable implementations usually do; no schema is provided.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}
	}
}
