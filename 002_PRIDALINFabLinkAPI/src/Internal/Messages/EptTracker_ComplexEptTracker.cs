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
	public class EptTracker_ComplexEptTracker : EptTracker_SimpleEptTracker
	{
		private byte stateField;

		private string taskNameField;

		private byte taskTypeField;

		private bool taskTypeFieldSpecified;

		private string reasonTextField;

		private byte reasonField;

		private bool reasonFieldSpecified;

		[XmlAttribute]
		public byte State
		{
			get
			{
				return stateField;
			}
			set
			{
				stateField = value;
			}
		}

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

		[XmlIgnore]
		public bool TaskTypeSpecified
		{
			get
			{
				return taskTypeFieldSpecified;
			}
			set
			{
				taskTypeFieldSpecified = value;
			}
		}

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

		[XmlIgnore]
		public bool ReasonSpecified
		{
			get
			{
				return reasonFieldSpecified;
			}
			set
			{
				reasonFieldSpecified = value;
			}
		}
	}
}
