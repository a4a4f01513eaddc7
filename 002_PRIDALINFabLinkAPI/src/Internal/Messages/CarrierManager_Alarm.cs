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
	public class CarrierManager_Alarm
	{
		private CarrierManager_AlarmVariable[] varListField;

		private CarrierManager_AlarmName nameField;

		private byte activeField;

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Var", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public CarrierManager_AlarmVariable[] VarList
		{
			get
			{
				return varListField;
			}
			set
			{
				varListField = value;
			}
		}

		[XmlAttribute]
		public CarrierManager_AlarmName Name
		{
			get
			{
				return nameField;
			}
			set
			{
				nameField = value;
			}
		}

		[XmlAttribute]
		public byte Active
		{
			get
			{
				return activeField;
			}
			set
			{
				activeField = value;
			}
		}
	}
}
