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
    public partial class SubstrateManager_GetAllObjects_SmToTool_Request : SubstrateManager_GetAllObjects_RequestBase {
        
        private SubstrateManager_GetAllObjects_SmToTool_RequestObject objectField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SubstrateManager_GetAllObjects_SmToTool_RequestObject Object {
            get {
                return this.objectField;
            }
            set {
                this.objectField = value;
            }
        }
    }
}
