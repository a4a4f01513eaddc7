using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    [Serializable()]
    [DesignerCategory("code")]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public partial class JobManager_PRJobSetStartMethod_ToolToJm_Request : JobManager_PRJobSetStartMethod_RequestBase {
        
        private JobManager_PRJobSetStartMethod_ToolToJm_RequestPRJobList pRJobListField;
        
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_PRJobSetStartMethod_ToolToJm_RequestPRJobList PRJobList {
            get {
                return this.pRJobListField;
            }
            set {
                this.pRJobListField = value;
            }
        }
    }
}
