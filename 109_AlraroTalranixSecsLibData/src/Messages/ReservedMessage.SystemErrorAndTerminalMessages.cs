/*
 * Declares the stream 9 system error messages, the abstract bases for stream 9 and stream 10, and
 * a fallback type for reserved messages with no class of their own. Each concrete error class
 * wraps the caller's item, named as a message header, unchanged through a one-line Create. Its
 * metadata sets the reply option to Never, and Create uses a fixed EquipmentToHost direction.
 * SystemErrorMessage carries S = 9 and TerminalServiceMessage carries S = 10 in their metadata,
 * while the concrete classes supply only F. UnknownReservedMessage has no metadata and instead
 * passes explicit stream and function numbers to a different base constructor.
 */
using System;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    /// <summary>
    /// Messages defined in SEMI E5-0200 Section 5.2
    /// </summary>
    [Serializable]
    [Metadata(F = 1, Mnemonic = "UDN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class UnrecognizedDeviceId : SystemErrorMessage
    {
        /// <summary>
        /// Internal, so instances come only from Create or from code inside the assembly.
        /// </summary>
        internal UnrecognizedDeviceId(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        /// <summary>
        /// Takes a BinaryItem, as IllegalData does, while the other error factories here accept any
        /// Item.
        /// </summary>
        public static UnrecognizedDeviceId Create(BinaryItem msgHeader)
        {
            // The direction is fixed and the IsHost setting is not consulted.
            return new UnrecognizedDeviceId(msgHeader, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 3, Mnemonic = "USN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class UnrecognizedStreamType : SystemErrorMessage
    {
        internal UnrecognizedStreamType(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static UnrecognizedStreamType Create(Item messageHeader)
        {
            // The header item is stored as the body without being inspected.
            return new UnrecognizedStreamType(messageHeader, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 5, Mnemonic = "UFN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class UnrecognizedFunctionType : SystemErrorMessage
    {
        internal UnrecognizedFunctionType(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static UnrecognizedFunctionType Create(Item messageHeader)
        {
            return new UnrecognizedFunctionType(messageHeader, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 7, Mnemonic = "IDN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class IllegalData : SystemErrorMessage
    {
        internal IllegalData(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        /// <summary>
        /// Typed as BinaryItem, like UnrecognizedDeviceId; the body is stored unchanged.
        /// </summary>
        public static IllegalData Create(BinaryItem msgHeader)
        {
            return new IllegalData(msgHeader, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 9, Mnemonic = "TTN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class TransactionTimerTimeout : SystemErrorMessage
    {
        internal TransactionTimerTimeout(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static TransactionTimerTimeout Create(Item messageHeader)
        {
            // Same pass-through pattern as the other error factories: no reply, fixed direction.
            return new TransactionTimerTimeout(messageHeader, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 11, Mnemonic = "DLN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class DataTooLong : SystemErrorMessage
    {
        internal DataTooLong(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static DataTooLong Create(Item messageHeader)
        {
            // Unlike the device ID and illegal data factories, this one accepts any Item.
            return new DataTooLong(messageHeader, MessageDirection.EquipmentToHost);
        }
    }

    [Serializable]
    [Metadata(F = 13, Mnemonic = "CTN", ReplyOption = MessageReplyOption.Never, Direction = MessageAllowedDirection.Both, HeaderOnly = false)]
    public sealed class ConversationTimeout : SystemErrorMessage
    {
        internal ConversationTimeout(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }

        public static ConversationTimeout Create(Item messageHeader)
        {
            // Pass-through of the given item, like the other timeout message above.
            return new ConversationTimeout(messageHeader, MessageDirection.EquipmentToHost);
        }
    }

    /// <summary>
    /// Abstract message that contains System error messages
    /// </summary>
    [Serializable]
    [Metadata(S = 9)]
    public abstract class SystemErrorMessage : ReservedMessage
    {
        /// <summary>
        /// An internal constructor on an abstract class means only types in this assembly can
        /// derive from it.
        /// </summary>
        internal SystemErrorMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }
    }

    /// <summary>
    /// Abstract message that contains Terminal service messages
    /// </summary>
    [Serializable]
    [Metadata(S = 10)]
    public abstract class TerminalServiceMessage : ReservedMessage
    {
        /// <summary>
        /// Stream 10 messages derive from this base; its internal constructor limits subclasses to
        /// this assembly.
        /// </summary>
        internal TerminalServiceMessage(Item item, MessageDirection direction)
            : base(item, direction)
        {
        }
    }


    /// <summary>
    /// Has no Metadata attribute; the stream and function numbers go to the base constructor at
    /// creation instead.
    /// </summary>
    public sealed class UnknownReservedMessage : ReservedMessage
    {
        /// <summary>
        /// Internal; it holds whatever stream and function bytes the caller supplies, without
        /// checking them.
        /// </summary>
        internal UnknownReservedMessage(byte stream, byte function, Item item, MessageDirection direction)
            : base(stream, function, item, direction)
        {
        }
    }
}
