using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using PRIDALIN.FabLink.API.GEM300.SubstrateManagement;

namespace PRIDALIN.FabLink.API.Internal.Messages
{
	[GeneratedCode("xsd", "4.8.3928.0")]
	[Serializable]
	[DebuggerStepThrough]
	[DesignerCategory("code")]
	public class SubstrateManager_Substrate : SubstrateManager_SubstrateId
	{
		private SubstrateManager_SubstrateLocation[] substHistoryField;

		private string lotIDField;

		private byte substTypeField;

		private bool substTypeFieldSpecified;

		private byte substUsageField;

		private bool substUsageFieldSpecified;

		private string substLocIDField;

		private string batchLocIDField;

		private string substPosInBatchField;

		private byte materialStatusField;

		private bool materialStatusFieldSpecified;

		private byte substProcStateField;

		private byte substStateField;

		private byte substIDStatusField;

		private bool substIDStatusFieldSpecified;

		private string substSourceField;

		private string substDestinationField;

		private string acquiredIDField;

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Location", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public SubstrateManager_SubstrateLocation[] SubstHistory
		{
			get
			{
				return substHistoryField;
			}
			set
			{
				substHistoryField = value;
			}
		}

		[XmlAttribute]
		public string LotID
		{
			get
			{
				return lotIDField;
			}
			set
			{
				lotIDField = value;
			}
		}

		[XmlAttribute]
		public byte SubstType
		{
			get
			{
				return substTypeField;
			}
			set
			{
				substTypeField = value;
			}
		}

		[XmlIgnore]
		public bool SubstTypeSpecified
		{
			get
			{
				return substTypeFieldSpecified;
			}
			set
			{
				substTypeFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public byte SubstUsage
		{
			get
			{
				return substUsageField;
			}
			set
			{
				substUsageField = value;
			}
		}

		[XmlIgnore]
		public bool SubstUsageSpecified
		{
			get
			{
				return substUsageFieldSpecified;
			}
			set
			{
				substUsageFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string SubstLocID
		{
			get
			{
				return substLocIDField;
			}
			set
			{
				substLocIDField = value;
			}
		}

		[XmlAttribute]
		public string BatchLocID
		{
			get
			{
				return batchLocIDField;
			}
			set
			{
				batchLocIDField = value;
			}
		}

		[XmlAttribute]
		public string SubstPosInBatch
		{
			get
			{
				return substPosInBatchField;
			}
			set
			{
				substPosInBatchField = value;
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

		[XmlAttribute]
		public byte SubstProcState
		{
			get
			{
				return substProcStateField;
			}
			set
			{
				substProcStateField = value;
			}
		}

		[XmlAttribute]
		public byte SubstState
		{
			get
			{
				return substStateField;
			}
			set
			{
				substStateField = value;
			}
		}

		[XmlAttribute]
		public byte SubstIDStatus
		{
			get
			{
				return substIDStatusField;
			}
			set
			{
				substIDStatusField = value;
			}
		}

		[XmlIgnore]
		public bool SubstIDStatusSpecified
		{
			get
			{
				return substIDStatusFieldSpecified;
			}
			set
			{
				substIDStatusFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string SubstSource
		{
			get
			{
				return substSourceField;
			}
			set
			{
				substSourceField = value;
			}
		}

		[XmlAttribute]
		public string SubstDestination
		{
			get
			{
				return substDestinationField;
			}
			set
			{
				substDestinationField = value;
			}
		}

		[XmlAttribute]
		public string AcquiredID
		{
			get
			{
				return acquiredIDField;
			}
			set
			{
				acquiredIDField = value;
			}
		}

		internal Substrate ToTool()
		{
			var substrate = new Substrate
			{
				SubstrateIdentifier = ID,
				AcquiredIdentifier = AcquiredID,
				BatchLocationIdentifier = BatchLocID,
				Destination = SubstDestination,
				History = SubstHistory.Select(substHistoryEntry => new SubstrateHistoryEntry(substHistoryEntry.ID, substHistoryEntry.TimeIn)
				{
					TimeOut = substHistoryEntry.TimeOut
				}).ToList(),
				IdReadingState = (SubstrateIdReadingState) SubstIDStatus,
				LocationIdentifier = SubstLocID,
				LotId = LotID,
				MaterialStatus = MaterialStatusSpecified ? MaterialStatus : (byte?) null,
				PositionInBatch = SubstPosInBatch,
				ProcessingState = (SubstrateProcessingState) SubstProcState,
				Source = SubstSource,
				TransportState = (SubstrateTransportState) SubstState,
				Type = SubstTypeSpecified ? SubstType : (byte?) null,
				Usage = SubstUsageSpecified ? SubstUsage : (byte?) null
			};
			return substrate;
		}
	}
}
