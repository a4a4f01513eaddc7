using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    [Serializable()]
    [XmlInclude(typeof(JobManager_PRJobSetStartMethod_ToolToJm_Request))]
    [XmlInclude(typeof(JobManager_PRJobSetStartMethod_JmToTool_Request))]
    [DesignerCategory("code")]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public abstract partial class JobManager_PRJobSetStartMethod_RequestBase : RequestBase {
        
        private JobManager_PRJobSetStartMethod_RequestBaseName nameField;
        
        [XmlAttribute()]
        public JobManager_PRJobSetStartMethod_RequestBaseName Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
