/*
 * Defines the stream 7 process program messages as thin wrappers over an item tree. Each class has
 * an internal constructor and static Create factories that either accept a ready item or build one
 * from strings, byte arrays or enum codes. The grant and acknowledge types decode the first byte
 * of a binary body into a status enum and fall back to OtherError when the body is not binary.
 * Only the inquire and grant factories take their direction from the IsHost setting; every other
 * factory passes a fixed direction. Apart from the null branch for the program body, the factories
 * check no input, so a malformed tree shows up only when it is read.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// S7F1 Both dirs, WBIT on
    /// </summary>
    [Serializable]
    [Metadata(F = 1, Mnemonic = "PPI", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ProcessProgramLoadInquireMessage : ProcessProgramManagementMessage
    {
        /// <summary>
        /// Internal, so code outside the assembly creates instances only through Create.
        /// </summary>
        internal ProcessProgramLoadInquireMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        /// <summary>
        /// The list is taken as given; its shape is not checked here.
        /// </summary>
        public static ProcessProgramLoadInquireMessage Create(ListItem item)
        {
            // IsHost true gives HostToEquipment and false gives EquipmentToHost, so either side
            // can send this message.
            return new ProcessProgramLoadInquireMessage(item, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public static ProcessProgramLoadInquireMessage Create(string ppid, UInt32 length)
        {
            // Builds L[A ppid, U4 length]; for example, ("RECIPE1", 2048) becomes L[A "RECIPE1",
            // U4 2048].
            return new ProcessProgramLoadInquireMessage(new ListItem(new AsciiItem(ppid), new UInt4Item(length)), Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }
    }

    /// <summary>
    /// S7F2 Both dirs
    /// </summary>
    [Serializable]
    [Metadata(F = 2, Mnemonic = "PPG", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ProcessProgramLoadGrantMessage : ProcessProgramManagementMessage
    {
        internal ProcessProgramLoadGrantMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }


        public ProcessProgramGrantStatus GrantStatus
        {
            get
            {
                // The as-cast yields null for a null body or for any non-binary item, and both
                // cases map to OtherError.
                var bi = Item as BinaryItem;
                // Reads only the first byte and ignores any further bytes. An empty data array
                // makes the index throw. A byte with no named enum member passes through as an
                // unnamed enum value.
                return bi == null ? ProcessProgramGrantStatus.OtherError : (ProcessProgramGrantStatus) bi.Data[0];
            }
        }

        public static ProcessProgramLoadGrantMessage Create(BinaryItem item)
        {
            // Same IsHost-based direction as the inquire message.
            return new ProcessProgramLoadGrantMessage(item, Common.Properties.Settings.Default.IsHost ? MessageDirection.HostToEquipment : MessageDirection.EquipmentToHost);
        }

        public static ProcessProgramLoadGrantMessage Create(ProcessProgramGrantStatus status)
        {
            // The status is narrowed to one byte with a (byte) cast; for example, a status with
            // value 1 becomes a binary body of the single byte 0x01.
            return Create(new BinaryItem(new[] {(byte) status}));
        }
    }

    /// <summary>
    /// S7F3 both
    /// </summary>
    [Serializable]
    [Metadata(F = 3, Mnemonic = "PPS", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ProcessProgramSendMessage : ProcessProgramManagementMessage
    {
        internal ProcessProgramSendMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static ProcessProgramSendMessage Create(ListItem item)
        {
            // The direction is EquipmentToHost no matter what the IsHost setting is.
            return new ProcessProgramSendMessage(item, MessageDirection.EquipmentToHost);
        }

        public static ProcessProgramSendMessage Create(string ppid, byte[] ppbody)
        {
            // Body is L[A ppid, B ppbody].
            return Create(new ListItem(new AsciiItem(ppid), new BinaryItem(ppbody)));
        }
    }

    /// <summary>
    /// S7F4 both
    /// </summary>
    [Serializable]
    [Metadata(F = 4, Mnemonic = "PPA", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ProcessProgramAckMessage : ProcessProgramManagementMessage
    {
        internal ProcessProgramAckMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public AcknowledgeCodeS7 Acknowledge
        {
            get
            {
                var bi = Item as BinaryItem;
                // Same decoding as GrantStatus: a non-binary body gives OtherError; otherwise the
                // first byte is cast to AcknowledgeCodeS7.
                return bi == null ? AcknowledgeCodeS7.OtherError : (AcknowledgeCodeS7) bi.Data[0];
            }
        }

        public static ProcessProgramAckMessage Create(BinaryItem item)
        {
            // Fixed EquipmentToHost direction, as in the send message.
            return new ProcessProgramAckMessage(item, MessageDirection.EquipmentToHost);
        }

        public static ProcessProgramAckMessage Create(AcknowledgeCodeS7 ackc7)
        {
            // Encoded as a one-byte binary body, as in the grant factory.
            return Create(new BinaryItem(new[] {(byte) ackc7}));
        }
    }

    /// <summary>
    /// S7F5 both
    /// </summary>
    [Serializable]
    [Metadata(F = 5, Mnemonic = "PPR", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ProcessProgramRequestMessage : ProcessProgramManagementMessage
    {
        internal ProcessProgramRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static ProcessProgramRequestMessage Create(AsciiItem item)
        {
            // The body is the bare ASCII item, not wrapped in a list.
            return new ProcessProgramRequestMessage(item, MessageDirection.EquipmentToHost);
        }

        public static ProcessProgramRequestMessage Create(string ppid)
        {
            return Create(new AsciiItem(ppid));
        }
    }

    /// <summary>
    /// S7F6 both
    /// </summary>
    [Serializable]
    [Metadata(F = 6, Mnemonic = "PPD", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ProcessProgramDataMessage : ProcessProgramManagementMessage
    {
        internal ProcessProgramDataMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static ProcessProgramDataMessage Create(ListItem item)
        {
            return new ProcessProgramDataMessage(item, MessageDirection.EquipmentToHost);
        }

        public static ProcessProgramDataMessage Create(string ppid, byte[] ppbody)
        {
            // A null ppbody yields an empty list and ppid is dropped, so readers see zero items
            // rather than L[ppid, body]. A non-null body, even an empty array, gives the two-item
            // list.
            if (ppbody != null)
                return Create(new ListItem(new AsciiItem(ppid), new BinaryItem(ppbody)));
            else
                return Create(new ListItem());
        }
    }

    /// <summary>
    /// S7F17 HP->EP
    /// </summary>
    [Serializable]
    [Metadata(F = 17, Mnemonic = "DPS", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.HostToEquipmentOnly, HeaderOnly = false)]
    public sealed class DeleteProcessProgramSendMessage : ProcessProgramManagementMessage
    {
        internal DeleteProcessProgramSendMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static DeleteProcessProgramSendMessage Create(ListItem item)
        {
            // The list is passed through unchecked, with a fixed HostToEquipment direction.
            return new DeleteProcessProgramSendMessage(item, MessageDirection.HostToEquipment);
        }
    }

    /// <summary>
    /// S7F18 EP->HP
    /// </summary>
    [Serializable]
    [Metadata(F = 18, Mnemonic = "DPA", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class DeleteProcessProgramAckMessage : ProcessProgramManagementMessage
    {
        internal DeleteProcessProgramAckMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static DeleteProcessProgramAckMessage Create(BinaryItem item)
        {
            // Fixed EquipmentToHost direction.
            return new DeleteProcessProgramAckMessage(item, MessageDirection.EquipmentToHost);
        }

        public static DeleteProcessProgramAckMessage Create(AcknowledgeCodeS7 ackc7)
        {
            // One-byte binary body, encoded the same way as the S7F4 acknowledge.
            return Create(new BinaryItem(new[] {(byte) ackc7}));
        }
    }

    [Serializable]
    [Metadata(F = 19, Mnemonic = "RER", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.HostToEquipmentOnly, HeaderOnly = true)]
    public sealed class CurrentEppdRequestMessage : ProcessProgramManagementMessage
    {
        internal CurrentEppdRequestMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static CurrentEppdRequestMessage Create()
        {
            // The metadata marks this message header-only, so Create passes a null body.
            return new CurrentEppdRequestMessage(null, MessageDirection.HostToEquipment);
        }
    }

    [Serializable]
    [Metadata(F = 20, Mnemonic = "RED", Direction = MessageAllowedDirection.EquipmentToHostOnly, HeaderOnly = false)]
    public sealed class CurrentEppdDataMessage : ProcessProgramManagementMessage
    {
        internal CurrentEppdDataMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static CurrentEppdDataMessage Create(IEnumerable<string> recipeNames)
        {
            var items = new List<Item>();
            // Each name becomes one ASCII item, in enumeration order; for example, {"A", "B"}
            // gives L[A "A", A "B"], and an empty sequence gives an empty list.
            foreach (string recipeName in recipeNames)
            {
                items.Add(new AsciiItem(recipeName));
            }
            // The items are gathered into a List first and then passed to the ListItem constructor
            // as an array.
            return new CurrentEppdDataMessage(new ListItem(items.ToArray()), MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 23, Mnemonic = "FPS", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class FormattedProcessProgramSend : ProcessProgramManagementMessage
    {
        internal FormattedProcessProgramSend(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static FormattedProcessProgramSend Create(Item item)
        {
            // The item is passed through unchanged, with no layout check.
            return new FormattedProcessProgramSend(item, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 24, Mnemonic = "FPS", Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class FormattedProcessProgramAcknowledge : ProcessProgramManagementMessage
    {
        internal FormattedProcessProgramAcknowledge(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static FormattedProcessProgramAcknowledge Create(AcknowledgeCodeS7 ack)
        {
            // The acknowledge code becomes a one-byte binary body.
            return new FormattedProcessProgramAcknowledge(new BinaryItem(new[] {(byte) ack}), MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 25, Mnemonic = "FPR", ReplyOption = MessageReplyOption.Required, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class FormattedProcessProgramRequest : ProcessProgramManagementMessage
    {
        internal FormattedProcessProgramRequest(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static FormattedProcessProgramRequest Create(string ppid)
        {
            // The body is the bare ASCII ppid, not a list.
            return new FormattedProcessProgramRequest(new AsciiItem(ppid), MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 26, Mnemonic = "FPS", Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class FormattedProcessProgramData : ProcessProgramManagementMessage
    {
        internal FormattedProcessProgramData(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        /// <summary>
        /// Layout: L[A ppid, A mdln, A softRev, L[L[A key, L[A cmd, ...]], ...]]. For example,
        /// {"STEP": ["X", "Y"]} yields the last element L[L[A "STEP", L[A "X", A "Y"]]].
        /// </summary>
        public static FormattedProcessProgramData Create(string ppid, string mdln, string softRev, IDictionary<string, List<string>> prCmds)
        {
            var li = new ListItem();
            // Entries follow the dictionary's own enumeration order. A key with an empty command
            // list gives L[A key, L[]], and an empty dictionary gives an empty trailing list.
            foreach (var entry in prCmds)
            {
                var key = entry.Key;
                var li1 = new ListItem();
                foreach (string cmd in entry.Value)
                {
                    li1.AddItem(new AsciiItem(cmd));
                }

                var li2 = new ListItem(new AsciiItem(key), li1);

                li.AddItem(li2);
            }

            return new FormattedProcessProgramData(new ListItem(new AsciiItem(ppid), new AsciiItem(mdln), new AsciiItem(softRev), li), MessageDirection.EquipmentToHost);
        }

        public static FormattedProcessProgramData Create(Item item)
        {
            // Pass-through overload for a body that is already built; its shape is not checked.
            return new FormattedProcessProgramData(item, MessageDirection.EquipmentToHost);
        }
    }
}
