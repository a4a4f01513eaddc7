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
	public class SubstrateManager_LocationChanged_Substrate : SubstrateManager_SubstrateId
	{
		private string oldLocIDField;

		private string newLocIDField;

		private string posInBatchField;

		private byte materialStatusField;

		private bool materialStatusFieldSpecified;

		[XmlAttribute]
		public string OldLocID
		{
			get
			{
				return oldLocIDField;
			}
			set
			{
				oldLocIDField = value;
			}
		}

		[XmlAttribute]
		public string NewLocID
		{
			get
			{
				return newLocIDField;
			}
			set
			{
				newLocIDField = value;
			}
		}

		[XmlAttribute]
		public string PosInBatch
		{
			get
			{
				return posInBatchField;
			}
			set
			{
				posInBatchField = value;
			}
		}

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
	}
}
