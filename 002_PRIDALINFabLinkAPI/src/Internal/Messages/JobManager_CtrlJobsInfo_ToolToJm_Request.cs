using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    [Serializable()]
    [DesignerCategory("code")]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public partial class JobManager_CtrlJobsInfo_ToolToJm_Request : JobManager_CtrlJobsInfo_RequestBase {

        private JobManager_JobBase[] ctrlJobListField;

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("CtrlJob", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public JobManager_JobBase[] CtrlJobList {
            get {
                return this.ctrlJobListField;
            }
            set {
                this.ctrlJobListField = value;
            }
        }
    }
}
