/*
 * Process-job, control-job and material-order message types, each holding one SECS item body and a
 * direction that is fixed per type rather than taken from the IsHost setting. Most Create methods
 * wrap a body that the caller has already built, without inspecting it. Request types marked
 * HeaderOnly pass the default item, so they carry no body. Three Create methods assemble their own
 * structure: the dequeue acknowledgement, the all-jobs result and the control-job acknowledgement.
 * None of these types adds accessor properties, so readers of a received message walk this.Item
 * themselves.
 */
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    #region 5 - TNF

    /// <summary>
    /// データ通知要求
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 10, Mnemonic = "PRJEC", Direction = MessageAllowedDirection.HostToEquipmentOnly, HeaderOnly = true)]
    public sealed class ProcessJobEventConfirmMessage : ProcessingManagementMessage
    {
        /// <summary>
        /// As in every type here, the constructor is internal, so Create is the public way to build
        /// the message.
        /// </summary>
        internal ProcessJobEventConfirmMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static ProcessJobEventConfirmMessage Create()
        {
            // The default item stands for the empty body of this header-only message.
            return new ProcessJobEventConfirmMessage(default(Items.Item), MessageDirection.HostToEquipment);
        }

    }

    #endregion

    #region 6 - TNF

    /// <summary>
    /// ジョブ生成拡張_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 11, Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class PRJobCreateEnhMessage : ProcessingManagementMessage
    {
        internal PRJobCreateEnhMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// The caller supplies the whole job-creation list; Create does not check its shape or
        /// contents.
        /// </summary>
        public static PRJobCreateEnhMessage Create(Items.ListItem li)
        {
            return new PRJobCreateEnhMessage(li, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// ジョブ生成拡張応答_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 12, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRJobCreateEnhAcknowledgeMessage : ProcessingManagementMessage
    {
        internal PRJobCreateEnhAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// The acknowledgement body is passed through exactly as the caller built it.
        /// </summary>
        public static PRJobCreateEnhAcknowledgeMessage Create(Items.ListItem item)
        {
            return new PRJobCreateEnhAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// ジョブ群生成_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 15, Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class PRJobMultiCreateMessage : ProcessingManagementMessage
    {
        internal PRJobMultiCreateMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// As with the single-job request, the caller must build the full list of jobs beforehand.
        /// </summary>
        public static PRJobMultiCreateMessage Create(Items.ListItem li)
        {
            return new PRJobMultiCreateMessage(li, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// ジョブ群生成応答_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 16, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRJobMultiCreateAcknowledgeMessage : ProcessingManagementMessage
    {
        internal PRJobMultiCreateAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// Unlike most Create methods here, this one takes any Item rather than a ListItem, so a
        /// non-list body is accepted.
        /// </summary>
        public static PRJobMultiCreateAcknowledgeMessage Create(Items.Item item)
        {
            return new PRJobMultiCreateAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// ジョブキューから削除_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 17, Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class PRJobDequeueMessage : ProcessingManagementMessage
    {
        internal PRJobDequeueMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// The list of jobs to remove is passed through unchanged as the body.
        /// </summary>
        public static PRJobDequeueMessage Create(Items.ListItem item)
        {
            return new PRJobDequeueMessage(item, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// ジョブキュー削除応答_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 18, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRJobDequeueAcknowledgeMessage : ProcessingManagementMessage
    {
        internal PRJobDequeueAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// This overload takes a ready-made body; the overload below builds the standard one from
        /// id lists.
        /// </summary>
        public static PRJobDequeueAcknowledgeMessage Create(Items.ListItem item)
        {
            return new PRJobDequeueAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// Builds L[L[removed ids...], L[Boolean success, L[error items...]]]. Both lists must be
        /// non-null, or ToArray or the foreach throws. For example, removed = [J1, J2] and invalid
        /// = [J9] give L[L[J1, J2], L[false, L[error for J9]]].
        /// </summary>
        public static PRJobDequeueAcknowledgeMessage Create(global::System.Collections.Generic.List<Items.AsciiItem> removed, global::System.Collections.Generic.List<Items.AsciiItem> invalidObjIds)
        {
            global::System.Collections.Generic.List<Items.Item> outerItems = new global::System.Collections.Generic.List<Alraro.Talranix.SecsLib.Items.Item>();
            // The removed ids form the first outer element, in the caller's list order; an empty
            // list gives an empty ListItem.
            outerItems.Add(new Items.ListItem(removed.ToArray()));
            global::System.Collections.Generic.List<Items.Item> errorItems = new global::System.Collections.Generic.List<Items.Item>();
            foreach (var invalidObjId in invalidObjIds)
            {
                // Each unmatched id becomes one error with code InvalidParameter, carrying the
                // id's text, converted to an item by ToItem.
                Items.Item item = new ErrorItem(ErrorCode.InvalidParameter, invalidObjId.Value).ToItem();
                errorItems.Add(item);
            }
            // Success is true only when no id was invalid. Even one invalid id makes it false,
            // however many others were removed.
            var success = invalidObjIds.Count > 0 ? false : true;
            // The second outer element pairs the flag with the error list, which is empty when
            // success is true.
            outerItems.Add(new Items.ListItem(new Items.BooleanItem(success), new Items.ListItem(errorItems.ToArray())));

            return new PRJobDequeueAcknowledgeMessage(new Items.ListItem(outerItems.ToArray()), MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// 全ジョブの取得(オブジェクトID,ジョブ状態)_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 19, Direction = MessageAllowedDirection.HostToEquipmentOnly, HeaderOnly = true)]
    public sealed class PRGetAllJobsMessage : ProcessingManagementMessage
    {
        internal PRGetAllJobsMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRGetAllJobsMessage Create()
        {
            // The request carries no body; all jobs are requested by the header alone.
            return new PRGetAllJobsMessage(default(Items.Item), MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// 全ジョブの取得結果(オブジェクトID,ジョブ状態)_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 20, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRGetAllJobsSendMessage : ProcessingManagementMessage
    {
        internal PRGetAllJobsSendMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// Builds L[L[job id, state], ...], with one pair per dictionary entry, in the dictionary's
        /// enumeration order. For example, {"P1": 3} gives L[L["P1", 3]]. An empty dictionary gives
        /// an empty list.
        /// </summary>
        public static PRGetAllJobsSendMessage Create(global::System.Collections.Generic.IDictionary<Alraro.Talranix.SecsLib.Items.AsciiItem, Alraro.Talranix.SecsLib.Items.INumericItem> processJobs)
        {
            global::System.Collections.Generic.List<Items.Item> items = new global::System.Collections.Generic.List<Alraro.Talranix.SecsLib.Items.Item>();
            foreach (var processJob in processJobs)
            {
                Items.ListItem itemitemli = new Alraro.Talranix.SecsLib.Items.ListItem();
                itemitemli.AddItem(processJob.Key);
                // The state is stored through an interface, so it is cast to Item; a runtime type
                // that is not an Item throws InvalidCastException.
                itemitemli.AddItem((Items.Item)processJob.Value);
                items.Add(itemitemli);
            }
            return new PRGetAllJobsSendMessage(new Items.ListItem(items.ToArray()), MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// キュー容量の取得_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 21, Direction = MessageAllowedDirection.HostToEquipmentOnly, HeaderOnly = true)]
    public sealed class PRGetSpaceMessage : ProcessingManagementMessage
    {
        internal PRGetSpaceMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRGetSpaceMessage Create()
        {
            // Header-only: the space query sends no body item.
            return new PRGetSpaceMessage(default(Items.Item), MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// キューに登録できるジョブ数の取得結果_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 22, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRGetSpaceSendMessage : ProcessingManagementMessage
    {
        internal PRGetSpaceSendMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRGetSpaceSendMessage Create()
        {
            // This response is also created with the default item, so no space count is placed in
            // the body here, and the factory takes no arguments.
            return new PRGetSpaceSendMessage(default(Items.Item), MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// レシピ内変数のパラメータ値を受信する_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 23, Direction = MessageAllowedDirection.HostToEquipmentOnly)]
    public sealed class PRJobSetRecipeVariableMessage : ProcessingManagementMessage
    {
        internal PRJobSetRecipeVariableMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRJobSetRecipeVariableMessage Create(Items.ListItem item)
        {
            // The recipe-variable settings are passed through as a caller-built list, without
            // checks.
            return new PRJobSetRecipeVariableMessage(item, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// レシピ内変数の受信応答_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 24, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRJobSetRecipeVariableAcknowledgeMessage : ProcessingManagementMessage
    {
        internal PRJobSetRecipeVariableAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRJobSetRecipeVariableAcknowledgeMessage Create(Items.ListItem item)
        {
            // The acknowledgement list is used as the body unchanged.
            return new PRJobSetRecipeVariableAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// 起動方法のパラメータ値を受信する_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 25, Direction = MessageAllowedDirection.HostToEquipmentOnly)]
    public sealed class PRJobSetStartMethodMessage : ProcessingManagementMessage
    {
        internal PRJobSetStartMethodMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRJobSetStartMethodMessage Create(Items.ListItem item)
        {
            // The start-method settings must be encoded by the caller into this list.
            return new PRJobSetStartMethodMessage(item, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// 起動方法の受信応答_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 26, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class PRJobSetStartMethodAcknowledgeMessage : ProcessingManagementMessage
    {
        internal PRJobSetStartMethodAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static PRJobSetStartMethodAcknowledgeMessage Create(Items.ListItem item)
        {
            // The reply body is whatever list the caller supplies.
            return new PRJobSetStartMethodAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
        }

    }

    #endregion

    #region 8 - TNF

    /// <summary>
    /// 処理指示リクエスト_H->E
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 27, Direction = MessageAllowedDirection.HostToEquipmentOnly)]
    public sealed class ControlJobCommandRequestMessage : ProcessingManagementMessage
    {
        internal ControlJobCommandRequestMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        public static ControlJobCommandRequestMessage Create(Items.ListItem item)
        {
            // The control-job command list is sent as built, host to equipment.
            return new ControlJobCommandRequestMessage(item, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// 処理指示の応答_E->H
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 28, Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class ControlJobCommandAcknowledgeMessage : ProcessingManagementMessage
    {
        internal ControlJobCommandAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// Wraps the result as L[Boolean acka, item]. The caller's list is nested whole as the
        /// second child, not merged into the outer list. For example, acka = true with L[e1] gives
        /// L[true, L[e1]].
        /// </summary>
        public static ControlJobCommandAcknowledgeMessage Create(bool acka, Items.ListItem item)
        {
            return new ControlJobCommandAcknowledgeMessage(new Items.ListItem(new Items.BooleanItem(acka), item), MessageDirection.EquipmentToHost);
        }

    }

    #endregion

    #region 012 - SMT

    /// <summary>
    /// マテリアル置換/順序変更 要求
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 29, Mnemonic = "PRJSMO", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]

    public sealed class PRSetMtrlOrderMessage : ProcessingManagementMessage
    {
        internal PRSetMtrlOrderMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// The body is a single one-byte unsigned item, not a list.
        /// </summary>
        public static PRSetMtrlOrderMessage Create(Items.UInt1Item item)
        {
            return new PRSetMtrlOrderMessage(item, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// マテリアル置換/順序変更 応答
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 30, Mnemonic = "PRJSMOA", Direction = MessageAllowedDirection.EquipmentToHostOnly)]

    public sealed class PRSetMtrlOrderAcknowledgeMessage : ProcessingManagementMessage
    {
        internal PRSetMtrlOrderAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// The acknowledgement body is a single Boolean item, not a list.
        /// </summary>
        public static PRSetMtrlOrderAcknowledgeMessage Create(Items.BooleanItem item)
        {
            return new PRSetMtrlOrderAcknowledgeMessage(item, MessageDirection.EquipmentToHost);
        }

    }

    #endregion

}
