/*
 * Holds serial port settings as a serializable object, with defaults of port 1, one stop bit and
 * eight data bits.
 */
using System;
using System.IO.Ports;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	[Serializable()]
	public class SerialPortSettigns
	{
		private int m_portNr = 1;
		private StopBits m_stopBits = StopBits.One;
		/// <summary>
		/// Never assigned, so Parity always returns the enum default, Parity.None.
		/// </summary>
		private Parity m_parity;
		private int m_dataBits = 8;

		public int PortNumber
		{
			get { return m_portNr; }
			set { m_portNr = value; }
		}

		public Parity Parity
		{
			get { return m_parity; }
		}

		public StopBits StopBits
		{
			get { return m_stopBits; } 
			set { m_stopBits = value; }
		}

		public int DataBits
		{
			get { return m_dataBits; }
			set { m_dataBits = value; }
		}
	}
}
