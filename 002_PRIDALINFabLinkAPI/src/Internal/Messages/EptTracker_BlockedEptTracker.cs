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
	public class EptTracker_BlockedEptTracker : EptTracker_SimpleEptTracker
	{
		private string reasonTextField;

		private byte reasonField;

		private byte equipmentReasonCodeField;

		private bool equipmentReasonCodeFieldSpecified;

		private string equipmentReasonTextField;

		[XmlAttribute]
		public string ReasonText
		{
			get
			{
				return reasonTextField;
			}
			set
			{
				reasonTextField = value;
			}
		}

		[XmlAttribute]
		public byte Reason
		{
			get
			{
				return reasonField;
			}
			set
			{
				reasonField = value;
			}
		}

		[XmlAttribute]
		public byte EquipmentReasonCode
		{
			get
			{
				return equipmentReasonCodeField;
			}
			set
			{
				equipmentReasonCodeField = value;
			}
		}

		[XmlIgnore]
		public bool EquipmentReasonCodeSpecified
		{
			get
			{
				return equipmentReasonCodeFieldSpecified;
			}
			set
			{
				equipmentReasonCodeFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string EquipmentReasonText
		{
			get
			{
				return equipmentReasonTextField;
			}
			set
			{
				equipmentReasonTextField = value;
			}
		}
	}
}
