using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.ComponentModel;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    public partial class JobManager_CtrlJobOfPRJob_ToolToJm_Request : JobManager_CtrlJobOfPRJob_RequestBase {
        
        private JobManager_JobBase pRJobField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_JobBase PRJob {
            get {
                return this.pRJobField;
            }
            set {
                this.pRJobField = value;
            }
        }
    }
}
