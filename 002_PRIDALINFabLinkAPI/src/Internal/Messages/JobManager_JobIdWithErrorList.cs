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
	public class JobManager_JobIdWithErrorList
	{
		private ReplyErrorListError[] errorListField;

		private string idField;

		[XmlArray(Form = XmlSchemaForm.Unqualified)]
		[XmlArrayItem("Error", Form = XmlSchemaForm.Unqualified, IsNullable = false)]
		public ReplyErrorListError[] ErrorList
		{
			get
			{
				return errorListField;
			}
			set
			{
				errorListField = value;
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
