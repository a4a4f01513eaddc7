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
	public class SubstrateManager_ProcessingComplete_Substrate : SubstrateManager_SubstrateId
	{
		private byte materialStatusField;

		private bool materialStatusFieldSpecified;

		private SubstrateManager_SubstrateProcessingCompleteResult resultField;

		private bool resultFieldSpecified;

		[XmlAttribute]
		public byte MaterialStatus
		{
			get
			{
				return materialStatusField;
			}
			set
			{
				materialStatusField = value;
			}
		}

		[XmlIgnore]
		public bool MaterialStatusSpecified
		{
			get
			{
				return materialStatusFieldSpecified;
			}
			set
			{
				materialStatusFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public SubstrateManager_SubstrateProcessingCompleteResult Result
		{
			get
			{
				return resultField;
			}
			set
			{
				resultField = value;
			}
		}

		[XmlIgnore]
		public bool ResultSpecified
		{
			get
			{
				return resultFieldSpecified;
			}
			set
			{
				resultFieldSpecified = value;
			}
		}
	}
}
