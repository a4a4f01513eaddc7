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
    public partial class JobManager_PRJobDequeue_JmToTool_Request : JobManager_PRJobDequeue_RequestBase {

        private JobManager_JobBase[] pRJobListField;

        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("PRJob", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public JobManager_JobBase[] PRJobList {
            get {
                return this.pRJobListField;
            }
            set {
                this.pRJobListField = value;
            }
        }
    }
}
