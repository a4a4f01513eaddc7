using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Xml;
using System.ComponentModel;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    
    
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    public partial class JobManager_EventNotify_ToolToJm_Request : JobManager_EventNotify_RequestBase {
        
        private System.Xml.XmlNode[] anyField;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlNode[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
}
