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
    public partial class SubstrateManager_GetSubstrateLocationInfo_SmToTool_Request : SubstrateManager_GetSubstrateLocationInfo_RequestBase {
    }
}
