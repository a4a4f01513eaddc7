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
	[XmlType(AnonymousType = true)]
	public class SubstrateManager_SubstrateLocation
	{
		private string idField;

		private string timeInField;

		private string timeOutField;

		[XmlAttribute]
		public string ID
		{
			get
			{
				return idField;
			}
			set
			{
				idField = value;
			}
		}

		[XmlAttribute]
		public string TimeIn
		{
			get
			{
				return timeInField;
			}
			set
			{
				timeInField = value;
			}
		}

		[XmlAttribute]
		public string TimeOut
		{
			get
			{
				return timeOutField;
			}
			set
			{
				timeOutField = value;
			}
		}
	}
}
