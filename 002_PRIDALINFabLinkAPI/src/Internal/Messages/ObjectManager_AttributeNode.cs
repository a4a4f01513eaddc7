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
	public class ObjectManager_AttributeNode
	{
		private object itemField;

		private string[] textField;

		private string nameField;

		private string formatField;

		private string valueField;

		[XmlElement("Element", typeof(Secs_Element), Form = XmlSchemaForm.Unqualified)]
		[XmlElement("List", typeof(Secs_List), Form = XmlSchemaForm.Unqualified)]
		public object Item
		{
			get
			{
				return itemField;
			}
			set
			{
				itemField = value;
			}
		}

		[XmlText]
		public string[] Text
		{
			get
			{
				return textField;
			}
			set
			{
				textField = value;
			}
		}

		[XmlAttribute]
		public string Name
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
		public string Format
		{
			get
			{
				return formatField;
			}
			set
			{
				formatField = value;
			}
		}

		[XmlAttribute]
		public string Value
		{
			get
			{
				return valueField;
			}
			set
			{
				valueField = value;
			}
		}
	}
}
