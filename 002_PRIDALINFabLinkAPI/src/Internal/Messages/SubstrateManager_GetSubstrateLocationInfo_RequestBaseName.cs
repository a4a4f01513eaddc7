using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    [Serializable()]
    [XmlInclude(typeof(SubstrateManager_GetSubstrateLocationInfo_SmToTool_Request))]
    [DesignerCategory("code")]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public abstract partial class SubstrateManager_GetSubstrateLocationInfo_RequestBase : RequestBase {
        
        private SubstrateManager_GetSubstrateLocationInfo_RequestBaseName nameField;
        
        [XmlAttribute()]
        public SubstrateManager_GetSubstrateLocationInfo_RequestBaseName Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}
