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
	[XmlInclude(typeof(EptTracker_BlockedEptTracker))]
	[XmlInclude(typeof(EptTracker_BusyEptTracker))]
	[XmlInclude(typeof(EptTracker_ComplexEptTracker))]
	public class EptTracker_SimpleEptTracker
	{
		private string idField;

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
	}
}
