using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    [Serializable()]
    [XmlInclude(typeof(JobManager_StateChange_ToolToJm_Request))]
    [DesignerCategory("code")]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public abstract partial class JobManager_StateChange_RequestBase : RequestBase {
        
        private JobManager_StateChange_RequestBaseName nameField;
        
        [XmlAttribute()]
        public JobManager_StateChange_RequestBaseName Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
