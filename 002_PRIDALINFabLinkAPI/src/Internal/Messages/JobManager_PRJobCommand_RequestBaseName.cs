using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.ComponentModel;
using System.Xml;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCommand_ToolToJm_Request))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCommand_JmToTool_Request))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    public abstract partial class JobManager_PRJobCommand_RequestBase : RequestBase {
        
        private JobManager_PRJobCommand_RequestBaseName nameField;
        
        [XmlAttribute()]
        public JobManager_PRJobCommand_RequestBaseName Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
