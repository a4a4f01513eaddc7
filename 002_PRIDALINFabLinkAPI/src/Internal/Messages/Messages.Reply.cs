namespace PRIDALIN.FabLink.API.Internal.Messages
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateBlocked_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateBlocked_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateBusy_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateBusy_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateIdle_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateIdle_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_CancelSubstrate_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_CancelSubstrate_SmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_ProceedWithSubstrate_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_ProceedWithSubstrate_SmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstrateIdReadFailed_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstrateIdReadFailed_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstrateIdRead_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstrateIdRead_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstratesInfo_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstratesInfo_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationsInfo_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationsInfo_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstNeedsProcessing_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstNeedsProcessing_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstProcessingComplete_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstProcessingComplete_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstInProcess_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstInProcess_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromDestToEq_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromDestToEq_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromDestToSrc_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromDestToSrc_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromEqToSrc_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromEqToSrc_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromEqToDest_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromEqToDest_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromEqToEq_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromEqToEq_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromSrcToEq_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_LocationChangedFromSrcToEq_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstratesRemoved_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstratesRemoved_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_GetAllObjects_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_GetAllObjects_SmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetRecipeVariable_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetRecipeVariable_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetRecipeVariable_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetStartMethod_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetStartMethod_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetStartMethod_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetMtrlOrder_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobSetMtrlOrder_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobDequeue_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobDequeue_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobDequeue_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobSetAttribute_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobSetAttribute_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_StateChange_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_StateChange_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCommand_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCommand_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCommand_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobCommand_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobCommand_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobCommand_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCreate_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCreate_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_PRJobCreate_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_SimplePRJobCreate_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_SimplePRJobCreate_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobCreate_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobCreate_ToolToJm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_CtrlJobCreate_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_GetAllObjects_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(JobManager_GetAllObjects_JmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetCarrierLocationInfo_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetCarrierLocationInfo_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_SlotMapRead_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_SlotMapRead_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_StateChange_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_StateChange_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ProceedWithCarrierID_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ProceedWithCarrierID_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ProceedWithCarrierSlotMap_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ProceedWithCarrierSlotMap_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ProceedWithCarrier_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ProceedWithCarrier_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_LoadingTransfer_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_LoadingTransfer_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_IDReaderAvailability_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_IDReaderAvailability_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetOutputPort_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetOutputPort_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetLoadPortInfo_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetLoadPortInfo_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetLoadPortInfo_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetCarrierInfo_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetCarrierInfo_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetAllObjects_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_GetAllObjects_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_EventNotify_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_EventNotify_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ChangeServiceStatus_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ChangeServiceStatus_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ChangeAccess_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ChangeAccess_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierTagWriteData_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierTagWriteData_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierTagReadData_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierTagReadData_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierRemoved_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierRemoved_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierRelease_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierRelease_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierRelease_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierReCreate_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierReCreate_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierReCreate_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierOut_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierOut_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierOut_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierNotification_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierNotification_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierNotification_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierLocationChange_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierLocationChange_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierIn_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierIn_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierIn_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierIDRead_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CarrierIDRead_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelReservationAtPort_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelReservationAtPort_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelReservationAtPort_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ReserveAtPort_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_ReserveAtPort_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierOut_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierOut_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierNotification_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierNotification_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrier_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrier_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrier_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelBind_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelBind_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelBind_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierAtPort_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierAtPort_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelCarrierAtPort_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelAllCarrierOut_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_CancelAllCarrierOut_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_Bind_ReplyBase))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_Bind_ToolToCm_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CarrierManager_Bind_CmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_DeleteObject_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_CreateObject_OmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_SetAttribute_OmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_GetAttributes_OmToTool_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_GetAttributeNamesFromHost_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_CreateObjectInFabLink_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_CreateObjectOnHost_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_SetAttributesInFabLink_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_SetAttributesOnHost_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_GetAttributesFromFabLink_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ObjectManager_GetAttributesFromHost_Reply))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UnsupportedServiceReply))]
    public abstract partial class ReplyWithErrorListBase : ReplyBase
    {
        private ReplyErrorListError[] errorListField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Error", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public ReplyErrorListError[] ErrorList
        {
            get
            {
                return this.errorListField;
            }
            set
            {
                this.errorListField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateBlocked_Reply))]
    public abstract partial class EptTracker_EPTStateBlocked_ReplyBase : ReplyWithErrorListBase
    {
        private EptTracker_EPTStateBlocked_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public EptTracker_EPTStateBlocked_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EptTracker_EPTStateBlocked_Reply : EptTracker_EPTStateBlocked_ReplyBase
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateBusy_Reply))]
    public abstract partial class EptTracker_EPTStateBusy_ReplyBase : ReplyWithErrorListBase
    {
        private EptTracker_EPTStateBusy_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public EptTracker_EPTStateBusy_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EptTracker_EPTStateBusy_Reply : EptTracker_EPTStateBusy_ReplyBase
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(EptTracker_EPTStateIdle_Reply))]
    public abstract partial class EptTracker_EPTStateIdle_ReplyBase : ReplyWithErrorListBase
    {
        private EptTracker_EPTStateIdle_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public EptTracker_EPTStateIdle_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class EptTracker_EPTStateIdle_Reply : EptTracker_EPTStateIdle_ReplyBase
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_CancelSubstrate_SmToTool_Reply))]
    public abstract partial class SubstrateManager_CancelSubstrate_ReplyBase : ReplyWithErrorListBase
    {
        private SubstrateManager_CancelSubstrate_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SubstrateManager_CancelSubstrate_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubstrateManager_CancelSubstrate_SmToTool_Reply : SubstrateManager_CancelSubstrate_ReplyBase
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_ProceedWithSubstrate_SmToTool_Reply))]
    public abstract partial class SubstrateManager_ProceedWithSubstrate_ReplyBase : ReplyWithErrorListBase
    {
        private SubstrateManager_ProceedWithSubstrate_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SubstrateManager_ProceedWithSubstrate_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubstrateManager_ProceedWithSubstrate_SmToTool_Reply : SubstrateManager_ProceedWithSubstrate_ReplyBase
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstrateIdReadFailed_Reply))]
    public abstract partial class SubstrateManager_SubstrateIdReadFailed_ReplyBase : ReplyWithErrorListBase
    {
        private SubstrateManager_SubstrateIdReadFailed_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SubstrateManager_SubstrateIdReadFailed_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubstrateManager_SubstrateIdReadFailed_Reply : SubstrateManager_SubstrateIdReadFailed_ReplyBase
    {
        private SubstrateManager_SubstrateIdReadFailed_ReplySubstrate[] substrateListField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Substrate", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public SubstrateManager_SubstrateIdReadFailed_ReplySubstrate[] SubstrateList
        {
            get
            {
                return this.substrateListField;
            }
            set
            {
                this.substrateListField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class SubstrateManager_SubstrateIdReadFailed_ReplySubstrate
    {
        private string idField;
        private string locationIDField;
        private byte substIDStatusField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LocationID
        {
            get
            {
                return this.locationIDField;
            }
            set
            {
                this.locationIDField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public byte SubstIDStatus
        {
            get
            {
                return this.substIDStatusField;
            }
            set
            {
                this.substIDStatusField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SubstrateManager_SubstrateIdRead_Reply))]
    public abstract partial class SubstrateManager_SubstrateIdRead_ReplyBase : ReplyWithErrorListBase
    {
        private SubstrateManager_SubstrateIdRead_ReplyBaseName nameField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SubstrateManager_SubstrateIdRead_ReplyBaseName Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SubstrateManager_SubstrateIdRead_Reply : SubstrateManager_SubstrateIdRead_ReplyBase
    {
        private SubstrateManager_SubstrateIdRead_ReplySubstrate[] substrateListField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Substrate", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public SubstrateManager_SubstrateIdRead_ReplySubstrate[] SubstrateList
        {
            get
            {
                return this.substrateListField;
            }
            set
            {
                this.substrateListField = value;
            }
        }
    }
}
