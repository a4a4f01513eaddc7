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
	public class EptTracker_BusyEptTracker : EptTracker_SimpleEptTracker
	{
		private string taskNameField;

		private byte taskTypeField;

		private string equipmentTaskNameField;

		private byte equipmentTaskTypeField;

		private bool equipmentTaskTypeFieldSpecified;

		[XmlAttribute]
		public string TaskName
		{
			get
			{
				return taskNameField;
			}
			set
			{
				taskNameField = value;
			}
		}

		[XmlAttribute]
		public byte TaskType
		{
			get
			{
				return taskTypeField;
			}
			set
			{
				taskTypeField = value;
			}
		}

		[XmlAttribute]
		public string EquipmentTaskName
		{
			get
			{
				return equipmentTaskNameField;
			}
			set
			{
				equipmentTaskNameField = value;
			}
		}

		[XmlAttribute]
		public byte EquipmentTaskType
		{
			get
			{
				return equipmentTaskTypeField;
			}
			set
			{
				equipmentTaskTypeField = value;
			}
		}

		[XmlIgnore]
		public bool EquipmentTaskTypeSpecified
		{
			get
			{
				return equipmentTaskTypeFieldSpecified;
			}
			set
			{
				equipmentTaskTypeFieldSpecified = value;
			}
		}
	}
}
