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
    public partial class JobManager_PRJobCommand_ToolToJm_Request : JobManager_PRJobCommand_RequestBase {
        
        private JobManager_PRJobCommand pRJobField;
        
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_PRJobCommand PRJob {
            get {
                return this.pRJobField;
            }
            set {
                this.pRJobField = value;
            }
        }
    }
}
