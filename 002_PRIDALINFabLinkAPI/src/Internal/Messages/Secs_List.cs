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
	public class Secs_List
	{
		private object[] itemsField;

		[XmlElement("Element", typeof(Secs_Element), Form = XmlSchemaForm.Unqualified)]
		[XmlElement("List", typeof(Secs_List), Form = XmlSchemaForm.Unqualified)]
		public object[] Items
		{
			get
			{
				return itemsField;
			}
			set
			{
				itemsField = value;
			}
		}
	}
}
