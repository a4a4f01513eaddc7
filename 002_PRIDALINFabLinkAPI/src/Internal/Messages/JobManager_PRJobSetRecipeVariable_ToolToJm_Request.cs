using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Xml;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    [Serializable()]
    [DesignerCategory("code")]
    [DebuggerStepThrough()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public partial class JobManager_PRJobSetRecipeVariable_ToolToJm_Request : JobManager_PRJobSetRecipeVariable_RequestBase {

        private JobManager_PRJobSetRecipeVariable_ToolToJm_RequestPRJob pRJobField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public JobManager_PRJobSetRecipeVariable_ToolToJm_RequestPRJob PRJob {
            get {
                return this.pRJobField;
            }
            set {
                this.pRJobField = value;
            }
        }
    }
}
