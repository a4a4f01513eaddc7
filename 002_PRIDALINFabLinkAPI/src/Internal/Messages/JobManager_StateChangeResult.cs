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
	public class JobManager_StateChangeResult
	{
		private byte curStateField;

		[XmlAttribute]
		public byte CurState
		{
			get
			{
				return curStateField;
			}
			set
			{
				curStateField = value;
			}
		}
	}
}
