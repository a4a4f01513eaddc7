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
    public partial class JobManager_CtrlJobSetAttribute_JmToTool_Request : JobManager_CtrlJobSetAttribute_RequestBase {
        
        private JobManager_CtrlJobWithAttribute ctrlJobField;
        
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_CtrlJobWithAttribute CtrlJob {
            get {
                return this.ctrlJobField;
            }
            set {
                this.ctrlJobField = value;
            }
        }
    }
}
