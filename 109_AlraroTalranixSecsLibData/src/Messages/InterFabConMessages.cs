/*
 * Equipment-constant, date/time and trace-initialization message types, each wrapping one SECS
 * item tree as its body together with a direction. A static Create method builds the body from
 * typed inputs, and the read-back properties cast this.Item to the shape that Create produced.
 * Most Create methods pick the direction from the process-wide Settings.Default.IsHost flag:
 * HostToEquipment on a host, EquipmentToHost otherwise. The Metadata attribute on each class
 * carries the function number, mnemonic, allowed direction and reply rule. No type here adds
 * checks to PerformAssertion beyond the base call.
 */
namespace Alraro.Talranix.SecsLib.Data.Messages
{
    #region 2 - Equipment Constant

    /// <summary>
    /// 装置定数読み出し要求
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 13, Mnemonic = "ECR", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class EquipmentConstantRequestMessage : EquipmentControlAndDiagnosticsMessage
    {
        /// <summary>
        /// Being internal, the constructor can only be reached from this assembly, so outside
        /// callers go through Create; the item and direction are handed unchanged to the base
        /// class.
        /// </summary>
        internal EquipmentConstantRequestMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// メッセージ値の妥当性を検証する。
        /// </summary>
        protected override void PerformAssertion()
        {
            // Only the base check runs; nothing here inspects the list of ids.
            base.PerformAssertion();
        }

        /// <summary>
        /// Builds a flat list with one child per id, in the order the sequence yields them. For
        /// example, three ids give a three-element list. A null sequence throws in the foreach, and
        /// an id whose runtime type is not an Item throws InvalidCastException at the cast.
        /// </summary>
        public static EquipmentConstantRequestMessage Create(global::System.Collections.Generic.IEnumerable<Alraro.Talranix.SecsLib.Items.INumericItem> ecids)
        {
            var li = new Alraro.Talranix.SecsLib.Items.ListItem();
            foreach (var ecid in ecids)
            {
                li.AddItem((Alraro.Talranix.SecsLib.Items.Item)ecid);
            }
            // The direction comes from the IsHost setting, not from the HostToEquipmentOnly
            // metadata. The other Create methods in this file that use IsHost follow the same
            // pattern.
            return new EquipmentConstantRequestMessage(li, Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// 読み出しを要求する装置定数ID一覧
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<Alraro.Talranix.SecsLib.Items.INumericItem> Ecid
        {
            get
            {
                // An empty body yields exactly one null and then stops, not an empty sequence. A
                // caller that counts or dereferences Ecid sees one null element when the message
                // carries no ids.
                if (((Alraro.Talranix.SecsLib.Items.ListItem)this.Item).Length == 0)
                {
                    yield return null;
                    yield break;
                }
                // The typed foreach casts each child to INumericItem. Because this is an iterator,
                // a non-numeric child throws only when enumeration reaches it, not when the
                // property is read.
                foreach (Alraro.Talranix.SecsLib.Items.INumericItem item in ((Alraro.Talranix.SecsLib.Items.ListItem)this.Item).Items)
                {
                    yield return item;
                }
            }
        }

    }

    /// <summary>
    /// 装置定数読み出し応答
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 14, Mnemonic = "ECD", Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class EquipmentConstantDataMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal EquipmentConstantDataMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// メッセージ値の妥当性を検証する。
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// Each entry in ecvs becomes exactly one child, in order, so position i of the body
        /// matches position i of the input. A null entry becomes an empty ListItem placeholder. For
        /// example, [A, null, B] gives L[A's value, L[], B's value].
        /// </summary>
        public static EquipmentConstantDataMessage Create(global::System.Collections.Generic.IEnumerable<Alraro.Talranix.SecsLib.Gem.DataCollection.EquipmentConstant> ecvs)
        {
            var li = new Alraro.Talranix.SecsLib.Items.ListItem();
            foreach (var ecv in ecvs)
            {
                if (ecv == null)
                {
                    li.AddItem(new Alraro.Talranix.SecsLib.Items.ListItem());
                }
                else
                {
                    // Only the constant's Value item is placed in the body; the constant object
                    // itself is not.
                    li.AddItem(((Alraro.Talranix.SecsLib.Gem.DataCollection.VariableItem)ecv).Value);
                }
            }
            return new EquipmentConstantDataMessage(li, Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }

        /// <summary>
        /// 要求された値 一覧
        /// </summary>
        public global::System.Collections.Generic.IEnumerable<Alraro.Talranix.SecsLib.Items.Item> Ecv
        {
            get
            {
                // Every child is yielded, including the empty-list placeholders that Create writes
                // for null entries. An empty body yields nothing, unlike Ecid.
                foreach (Alraro.Talranix.SecsLib.Items.Item ecv in ((Alraro.Talranix.SecsLib.Items.ListItem)this.Item).Items)
                {
                    yield return ecv;
                }
            }
        }

    }

    /// <summary>
    /// 装置定数変更要求
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 15, Mnemonic = "ECS", Direction = MessageAllowedDirection.HostToEquipmentOnly, ReplyOption = MessageReplyOption.Required)]
    public sealed class NewEquipmentConstantSendMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal NewEquipmentConstantSendMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// Builds L[L[id, value], ...], with one two-element pair per dictionary entry, in the
        /// dictionary's enumeration order. For example, {1: x, 2: y} gives L[L[1, x], L[2, y]]. A
        /// key whose runtime type is not an Item throws InvalidCastException.
        /// </summary>
        public static NewEquipmentConstantSendMessage Create(global::System.Collections.Generic.IDictionary<Alraro.Talranix.SecsLib.Items.INumericItem, Alraro.Talranix.SecsLib.Items.Item> ecs)
        {
            var li = new Alraro.Talranix.SecsLib.Items.ListItem();
            foreach (var kv in ecs)
            {
                var lielement = new Alraro.Talranix.SecsLib.Items.ListItem();
                lielement.AddItem((Alraro.Talranix.SecsLib.Items.Item)kv.Key);
                lielement.AddItem(kv.Value);

                li.AddItem(lielement);
            }
            return new NewEquipmentConstantSendMessage(li, Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }
        /// <summary>
        /// 変更する 装置定数ID->値 の変換一覧
        /// </summary>
        public global::System.Collections.Generic.List<Messages.MessageDatasets.NewEquipmentConstantItem> EquipmentConstant
        {
            get 
            {
                // A fresh list is built on every get, so changes to the returned list never reach
                // the message body.
                var strow = new global::System.Collections.Generic.List<MessageDatasets.NewEquipmentConstantItem>();
                // Enumerates the body ListItem directly and casts each child to ListItem; a child
                // that is not a list throws InvalidCastException.
                foreach (Alraro.Talranix.SecsLib.Items.ListItem li in (Alraro.Talranix.SecsLib.Items.ListItem)this.Item)
                {
                    var strowrow = new Messages.MessageDatasets.NewEquipmentConstantItem();

                    // Each pair needs at least two children, id first and value second; a shorter
                    // pair makes the indexer fail.
                    strowrow.Ecid = (Alraro.Talranix.SecsLib.Items.INumericItem)li.Items[0];
                    strowrow.Ecv = li.Items[1];

                    strow.Add(strowrow);
                }
                return strow;
            }
        }

    }

    /// <summary>
    /// 装置定数変更応答
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 16, Mnemonic = "ECA", Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class NewEquipmentConstantAckMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal NewEquipmentConstantAckMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// The binary item is used as the whole body, with no list around it, and Eac reads it back
        /// by a direct cast.
        /// </summary>
        public static NewEquipmentConstantAckMessage Create(Alraro.Talranix.SecsLib.Items.BinaryItem response)
        {
            return new NewEquipmentConstantAckMessage(response, Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }

        public Alraro.Talranix.SecsLib.Items.BinaryItem Eac
        {
            get
            {
                return (Alraro.Talranix.SecsLib.Items.BinaryItem)this.Item;
            }
        }

    }

    #endregion

    #region 2 - Date and Time Data

    /// <summary>
    /// 現在時刻送信要求
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 17, Mnemonic = "DTR", Direction = MessageAllowedDirection.Both, ReplyOption = MessageReplyOption.Required, HeaderOnly = true)]
    public sealed class DateTimeRequestMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal DateTimeRequestMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// メッセージ値の妥当性を検証する。
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// The body is the default item value, matching the HeaderOnly metadata, so the message is
        /// sent as a header with no data.
        /// </summary>
        public static DateTimeRequestMessage Create()
        {
            return new DateTimeRequestMessage(default(Items.Item), Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }

    }

    /// <summary>
    /// 現在時刻送信応答
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 18, Mnemonic = "DTD", Direction = MessageAllowedDirection.Both)]
    public sealed class DateTimeDataMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal DateTimeDataMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// メッセージ値の妥当性を検証する。
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// The local time is read when Create is called, not when the message is sent, and
        /// formatted by TimeToString using the format code held in timeFormat. timeFormat must be a
        /// UInt1Item: any other type makes the as-cast yield null, and reading Value then throws
        /// NullReferenceException.
        /// </summary>
        public static DateTimeDataMessage Create(Items.Item timeFormat)
        {
            return new DateTimeDataMessage(new Items.AsciiItem(Alraro.Talranix.SecsLib.Common.Utils.Converter.TimeToString(System.DateTime.Now, (int)(timeFormat as Alraro.Talranix.SecsLib.Items.UInt1Item).Value)), Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }

        public System.DateTime Time
        {
            get
            {
                // Casts the body to AsciiItem and parses its text with StringToTime; a body of any
                // other item type throws InvalidCastException.
                return Alraro.Talranix.SecsLib.Common.Utils.Converter.StringToTime(((Alraro.Talranix.SecsLib.Items.AsciiItem)this.Item).Value);
            }
        }

    }

    #endregion

    #region 7 - Trace Data

    /// <summary>
    /// トレースデータ起動
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 23, Mnemonic = "TIS", Direction = MessageAllowedDirection.HostToEquipmentOnly)]
    public sealed class TraceInitializeSendMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal TraceInitializeSendMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// The caller's list becomes the body unchanged, and the direction is fixed to
        /// HostToEquipment whatever IsHost says. This type has no PerformAssertion override, so
        /// only the base behaviour applies.
        /// </summary>
        public static TraceInitializeSendMessage Create(Items.ListItem item)
        {
            return new TraceInitializeSendMessage(item, MessageDirection.HostToEquipment);
        }

    }

    /// <summary>
    /// トレースデータ起動応答
    /// </summary>
    [global::System.Serializable()]
    [Metadata (F = 24, Mnemonic = "TIA", Direction = MessageAllowedDirection.EquipmentToHostOnly)]
    public sealed class TraceInitializeAcknowledgeMessage : EquipmentControlAndDiagnosticsMessage
    {
        internal TraceInitializeAcknowledgeMessage(Items.Item item, MessageDirection direction)
            : base(item, direction)
        { }

        /// <summary>
        /// メッセージ値の妥当性を検証する。
        /// </summary>
        protected override void PerformAssertion()
        {
            base.PerformAssertion();
        }

        /// <summary>
        /// The acknowledge code is used directly as the body, and Tiaack casts it back with no
        /// conversion.
        /// </summary>
        public static TraceInitializeAcknowledgeMessage Create(Alraro.Talranix.SecsLib.Items.BinaryItem tiaack)
        {
            return new TraceInitializeAcknowledgeMessage(tiaack, Alraro.Talranix.SecsLib.Common.Properties.Settings.Default.IsHost ? Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.HostToEquipment : Alraro.Talranix.SecsLib.Data.Messages.MessageDirection.EquipmentToHost);
        }

        public Alraro.Talranix.SecsLib.Items.BinaryItem Tiaack
        {
            get
            {
                return (Alraro.Talranix.SecsLib.Items.BinaryItem)this.Item;
            }
        }

    }

    #endregion

}
