/*
 * Base of every message. Parse turns a stream, function and optional item bytes into a concrete
 * message. Function zero becomes an abort message. Pairs with both numbers below 64 go first to
 * the built-in reserved class whose metadata matches, then to registered custom types, then to an
 * unknown reserved message. Every other pair becomes a CustomMessage. Construction runs PreInit,
 * then applies any explicit stream and function, then PostInit checks the stream range and calls
 * the overridable PerformAssertion. An AssertionException raised while building the message is
 * rewrapped as MessageParsingException.
 */
using System;
using System.Reflection;
using System.Text;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    public abstract class Message
    {
        /// <summary>
        /// Stream must be between 1 and 127. A null itemData means a header-only message, and
        /// leaves the item null.
        /// </summary>
        public static Message Parse(byte stream, byte function, byte[] itemData, MessageDirection msgDirection)
        {
            if (stream == 0)
            {
                throw new ArgumentException("Stream must not be zero.", "stream");
            }
            if (stream > 127)
            {
                throw new ArgumentException("Stream must not be greater than 127.", "stream");
            }

            Item item = null;
            if (itemData != null)
            {
                item = Item.Parse(itemData);
            }

            try
            {
                // Function zero is handled before any lookup, and any item bytes are rejected.
                if (function == 0)
                {
                    if (item != null)
                    {
                        throw new MessageParsingException("No item allowed for this message type.");
                    }
                    return new AbortTransactionMessage(stream, msgDirection);
                }
                else if ((stream < 64) && (function < 64))
                {
                    // Scans every type in the executing assembly on each call, and the first match
                    // wins. Attributes are inherited, so a class can combine its own F with the S
                    // of its stream base class. For example, AreYouThereRequestMessage has F=1 and
                    // inherits S=1, so it matches S1F1. Classes with only one of the two values
                    // set, such as the abstract stream bases, are never matched.
                    foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
                    {
                        if (type.IsSubclassOf(typeof(ReservedMessage)))
                        {
                            byte? ostream = null;
                            byte? ofunction = null;
                            foreach (MetadataAttribute attr in type.GetCustomAttributes(typeof(MetadataAttribute), true))
                            {
                                if (attr.Stream != null) { ostream = attr.Stream; }
                                if (attr.Function != null) { ofunction = attr.Function; }
                            }

                            if (ostream.HasValue && ofunction.HasValue)
                            {
                                if (ostream == stream && ofunction == function)
                                {
                                    // Looks for a non-public (Item, MessageDirection) instance
                                    // constructor, which internal constructors satisfy; a matching
                                    // class without one is an error.
                                    ConstructorInfo cinfo = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(Item), typeof(MessageDirection) }, null);
                                    if (cinfo == null)
                                    {
                                        throw new InvalidOperationException(String.Format("No parsing constructor found for reserved message class '{0}'.", type));
                                    }
                                    try
                                    {
                                        return (Message)cinfo.Invoke(new object[] { item, msgDirection });
                                    }
                                    catch (TargetInvocationException exc)
                                    {
                                        // Unwrapping the reflection wrapper lets an
                                        // AssertionException reach the catch below and be
                                        // rewrapped; other exceptions reach the caller as
                                        // themselves.
                                        throw exc.InnerException;
                                    }
                                }
                            }
                        }
                    }

                    // Reached only when no built-in class matched, so a registered type cannot
                    // take over a stream and function pair already used by a built-in class.
                    // Public constructors are also accepted here.
                    foreach (Type type in CustomMessage.CustomMessages)
                    {
                        byte? ostream = null;
                        byte? ofunction = null;
                        foreach (MetadataAttribute attr in type.GetCustomAttributes(typeof(MetadataAttribute), true))
                        {
                            if (attr.Stream != null) { ostream = attr.Stream; }
                            if (attr.Function != null) { ofunction = attr.Function; }
                        }

                        if (ostream.HasValue && ofunction.HasValue)
                        {
                            if (ostream == stream && ofunction == function)
                            {
                                ConstructorInfo cinfo = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[] { typeof(Item), typeof(MessageDirection) }, null);
                                if (cinfo == null)
                                {
                                    throw new InvalidOperationException(String.Format("No parsing constructor found for reserved message class '{0}'.", type));
                                }
                                try
                                {
                                    return (Message)cinfo.Invoke(new object[] { item, msgDirection });
                                }
                                catch (TargetInvocationException exc)
                                {
                                    throw exc.InnerException;
                                }
                            }
                        }
                    }
                    // A reserved-range pair with no matching class still parses instead of
                    // failing.
                    return new UnknownReservedMessage(stream, function, item, msgDirection);
                }
                else
                {
                    // Reached when stream or function is 64 or more. For example, S1F70 or S100F1
                    // becomes a CustomMessage through its internal constructor, which does not
                    // re-check the pair.
                    return new CustomMessage(stream, function, item, msgDirection);
                }
            }
            catch (AssertionException exc)
            {
                throw new MessageParsingException(exc.Message, exc);
            }
        }

        #region Constructor

        /// <summary>
        /// Stream and function come only from the runtime type's metadata; without an S value the
        /// stream stays zero and PostInit throws.
        /// </summary>
        internal Message(Item item, MessageDirection direction)
        {
            PreInit(item, direction);
            PostInit();
        }
        /// <summary>
        /// Explicit values are assigned after PreInit, so they override any stream or function
        /// found in metadata.
        /// </summary>
        internal Message(byte stream, byte function, Item item, MessageDirection direction)
        {
            PreInit(item, direction);
            this.Stream = stream;
            this.Function = function;
            PostInit();
        }
        /// <summary>
        /// Also overrides the allowed direction that PreInit may have taken from metadata, before
        /// PostInit checks it.
        /// </summary>
        internal Message(byte stream, byte function, Item item, MessageDirection direction, MessageAllowedDirection allowedDirection)
        {
            PreInit(item, direction);
            Stream = stream;
            Function = function;
            this.AllowedDirection = allowedDirection;
            PostInit();
        }

        /// <summary>
        /// Defaults are both directions allowed and never reply. The metadata Direction property
        /// sets AllowedDirection, not the actual Direction. When several attributes set the same
        /// value, the last one enumerated wins.
        /// </summary>
        private void PreInit(Item item, MessageDirection direction)
        {
            Item = item;
            AllowedDirection = MessageAllowedDirection.Both;
            ReplyOption = MessageReplyOption.Never;
            Direction = direction;

            foreach (MetadataAttribute attribute in GetType().GetCustomAttributes(typeof(MetadataAttribute), true))
            {
                if (attribute.Stream != null) { Stream = attribute.Stream.Value; }
                if (attribute.Function != null) { Function = attribute.Function.Value; }
                if (attribute.Mnemonic != null) { Mnemonic = attribute.Mnemonic; }
                if (attribute.DirectionInternal != null) { AllowedDirection = attribute.DirectionInternal.Value; }
                if (attribute.ReplyOptionInternal != null) { ReplyOption = attribute.ReplyOptionInternal.Value; }
            }
        }
        private void PostInit()
        {
            // Repeats Parse's stream range check for messages built directly through constructors.
            if (Stream == 0)
            {
                throw new InvalidOperationException("Cannot create message for stream zero.");
            }
            if (Stream > 127)
            {
                throw new InvalidOperationException("Cannot create message for stream greater than 127.");
            }
            PerformAssertion();
        }

        /// <summary>
        /// Direction is checked only when the allowed direction is one-way. The item is checked
        /// only when some metadata sets HeaderOnly: true forbids an item, false requires one, and
        /// unset checks nothing.
        /// </summary>
        protected virtual void PerformAssertion()
        {
            if (AllowedDirection == MessageAllowedDirection.HostToEquipmentOnly)
            {
                AssertDirectionHostToEquipment();
            }
            if (AllowedDirection == MessageAllowedDirection.EquipmentToHostOnly)
            {
                AssertDirectionEquipmentToHost();
            }
            bool? headerOnly = null;
            foreach (MetadataAttribute attribute in GetType().GetCustomAttributes(typeof(MetadataAttribute), inherit: true))
            {
                if (attribute.HeaderOnlyInternal != null)
                {
                    headerOnly = attribute.HeaderOnlyInternal;
                }
            }

            if (headerOnly.HasValue)
            {
                if (headerOnly.Value)
                {
                    AssertNoItem();
                }
                else
                {
                    AssertItem();
                }
            }
        }

        protected Item AssertItem()
        {
            if (Item == null)
            {
                throw new ItemAssertionException("Item required for this message type.");
            }
            return Item;
        }
        /// <summary>
        /// Throws MessageParsingException rather than an assertion exception, so Parse lets it
        /// through without rewrapping.
        /// </summary>
        protected void AssertNoItem()
        {
            if (Item != null)
            {
                throw new MessageParsingException("No item allowed for this message type.");
            }
        }
        protected void AssertDirectionEquipmentToHost()
        {
            if (Direction != MessageDirection.EquipmentToHost)
            {
                throw new MessageAssertionException("Message can only be sent from equipment to host.");
            }
        }

        protected void AssertDirectionHostToEquipment()
        {
            if (Direction != MessageDirection.HostToEquipment)
            {
                throw new MessageAssertionException("Message can only be sent from host to equipment.");
            }
        }

        #endregion

        public byte Stream { get; private set; }
        public byte Function { get; private set; }
        /// <summary>
        /// Odd functions are primary. For example, F1 is primary and F2 is secondary; F0 also
        /// counts as secondary.
        /// </summary>
        public bool IsPrimary { get { return Function % 2 == 1; } }
        public bool IsSecondary { get { return !IsPrimary; } }
        public Item Item { get; private set; }
        /// <summary>
        /// Serialises the item on every call, so it requires Item to be non-null.
        /// </summary>
        public int Length { get { return Item.ToBinary().Length; } }
        public MessageAllowedDirection AllowedDirection { get; private set; }
        public MessageDirection Direction { get; private set; }
        public bool IsFromHost { get { return Direction == MessageDirection.HostToEquipment; } }
        public MessageReplyOption ReplyOption { get; private set; }
        public string Mnemonic { get; private set; }

        public bool IsMessage(byte s, byte f)
        {
            return s == Stream && f == Function;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Without a mnemonic the stream and function are repeated. For example, S1F1 prints
            // "[S1F1 (R)]", while an unnamed S70F1 prints "[S70F1 (S70F1)]".
            str.AppendLine(string.Format("[S{0}F{1} ({2})]", Stream, Function, Mnemonic != null ? Mnemonic : String.Format("S{0}F{1}", Stream, Function)));
            if (Item != null)
            {
                str.Append(Item.ConvertToString());
            }
            return str.ToString();
        }
        public virtual string ToShortString()
        {
            return string.Format("S{0}F{1} ({2})", Stream, Function, Mnemonic != null ? Mnemonic : String.Format("S{0}F{1}", Stream, Function));
        }
    }
}
