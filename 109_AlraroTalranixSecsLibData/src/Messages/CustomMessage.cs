/*
 * Represents messages outside the reserved range, and keeps a static registry of user-defined
 * message types. Message.Parse searches that registry after the built-in reserved types.
 * Registration requires a ReservedMessage subclass with metadata, and its stream and function must
 * both be below 64. The public constructors reject function zero and any pair where both numbers
 * are below 64. The internal constructor, used by the parser, skips that check.
 */
using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [Serializable]
    public class CustomMessage : Message
    {
        /// <summary>
        /// Shared by every caller in the process; the Contains check keeps each type registered
        /// once.
        /// </summary>
        private static List<Type> _customMessages = new List<Type>();
        internal static List<Type> CustomMessages { get { return _customMessages; } }

        public static void RegisterCustomMessage(Type messageType)
        {
            var metadata = (MetadataAttribute[])messageType.GetCustomAttributes(typeof(MetadataAttribute), true);
            if (!messageType.IsSubclassOf(typeof(ReservedMessage)))
            {
                throw new NotSupportedException("The Type must inherit from Message");
            }
            else if (metadata.Length < 1)
            {
                throw new NotSupportedException("The Message must defined with the MetaData-Attribute");
            }
            else if (metadata[0].S >= 64 || metadata[0].F >= 64)
            {
                throw new NotSupportedException("The Stream and Function must not be beyond 64");
            }
            if (!_customMessages.Contains(messageType))
            {
                _customMessages.Add(messageType);
            }
        }

        internal CustomMessage(byte stream, byte function, Item item, MessageDirection direction)
            : base(stream, function, item, direction)
        {
        }

        public CustomMessage(byte stream, byte function, MessageAllowedDirection allowedDirection)
            : this(stream, function, null, allowedDirection)
        {
        }

        public CustomMessage(byte stream, byte function, Item item, MessageAllowedDirection allowedDirection)
            : base(stream, function, item, MessageDirection.EquipmentToHost, allowedDirection)
        {
            // Stream 70 with function 1 passes, and so does stream 10 with function 65. Stream 10
            // with function 3 throws, and so does any function of zero.
            if (function == 0 || (stream < 64 && function < 64))
            {
                throw new ArgumentException("Invalid combination of stream and function for custom message. Use suitable predefined reserved message instead.");
            }
        }
    }
}
