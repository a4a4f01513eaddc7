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
	public class ObjectManager_ResultObject
	{
		private ObjectManager_AttributeNode[] attributeValueField;

		private string idField;

		[XmlElement("AttributeValue", Form = XmlSchemaForm.Unqualified)]
		public ObjectManager_AttributeNode[] AttributeValue
		{
			get
			{
				return attributeValueField;
			}
			set
			{
				attributeValueField = value;
			}
		}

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
