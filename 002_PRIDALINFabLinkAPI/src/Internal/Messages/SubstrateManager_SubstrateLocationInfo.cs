using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	public class SubstrateManager_SubstrateLocationInfo : SubstrateManager_SubstrateLocationId
	{
		private SubstrateManager_SubstrateId[] substIDMapField;

		private SubstrateManager_SubstrateLocationType typeField;

		private byte substLocStateField;

		private bool substLocStateFieldSpecified;

		private string substIDField;

		private byte batchLocStateField;

		private bool batchLocStateFieldSpecified;

		private string disableEventsField;

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Substrate", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public SubstrateManager_SubstrateId[] SubstIDMap
		{
			get
			{
				return substIDMapField;
			}
			set
			{
				substIDMapField = value;
			}
		}

		[XmlAttribute]
		public SubstrateManager_SubstrateLocationType Type
		{
			get
			{
				return typeField;
			}
			set
			{
				typeField = value;
			}
		}

		[XmlAttribute]
		public byte SubstLocState
		{
			get
			{
				return substLocStateField;
			}
			set
			{
				substLocStateField = value;
			}
		}

		[XmlIgnore]
		public bool SubstLocStateSpecified
		{
			get
			{
				return substLocStateFieldSpecified;
			}
			set
			{
				substLocStateFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string SubstID
		{
			get
			{
				return substIDField;
			}
			set
			{
				substIDField = value;
			}
		}

		[XmlAttribute]
		public byte BatchLocState
		{
			get
			{
				return batchLocStateField;
			}
			set
			{
				batchLocStateField = value;
			}
		}

		[XmlIgnore]
		public bool BatchLocStateSpecified
		{
			get
			{
				return batchLocStateFieldSpecified;
			}
			set
			{
				batchLocStateFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string DisableEvents
		{
			get
			{
				return disableEventsField;
			}
			set
			{
				disableEventsField = value;
			}
		}
	}
}
