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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class JobManager_PRJobSetStartMethod_JmToTool_RequestPRJobList {
        
        private JobManager_JobBase[] pRJobField;
        
        private bool autostartField;
        
        [System.Xml.Serialization.XmlElementAttribute("PRJob", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_JobBase[] PRJob {
            get {
                return this.pRJobField;
            }
            set {
                this.pRJobField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Autostart {
            get {
                return this.autostartField;
            }
            set {
                this.autostartField = value;
            }
        }
    }
}
