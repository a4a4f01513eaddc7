using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	public class CarrierManager_CarrierStatus
	{
		private string carrierIDField;

		private byte carrierIDStatusField;

		[XmlAttribute]
		public string CarrierID
		{
			get
			{
				return carrierIDField;
			}
			set
			{
				carrierIDField = value;
			}
		}

		[XmlAttribute]
		public byte CarrierIDStatus
		{
			get
			{
				return carrierIDStatusField;
			}
			set
			{
				carrierIDStatusField = value;
			}
		}
	}
}
