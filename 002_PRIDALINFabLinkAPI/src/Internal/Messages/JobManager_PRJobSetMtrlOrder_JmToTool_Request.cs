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
    public partial class JobManager_PRJobSetMtrlOrder_JmToTool_Request : JobManager_PRJobSetMtrlOrder_RequestBase {
        
        private JobManager_PRJobSetMtrlOrder_JmToTool_RequestMtrlOrder mtrlOrderField;
        
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_PRJobSetMtrlOrder_JmToTool_RequestMtrlOrder MtrlOrder {
            get {
                return this.mtrlOrderField;
            }
            set {
                this.mtrlOrderField = value;
            }
        }
    }
}
