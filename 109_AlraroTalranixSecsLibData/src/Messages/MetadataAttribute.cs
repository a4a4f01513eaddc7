/*
 * Class attribute that supplies a message's stream, function, mnemonic, allowed direction, reply
 * option and header-only flag. Each plain setter fills a nullable backing property, so readers can
 * tell an unset value from one that was set. Because it is inherited and allows multiples, a
 * stream base class and a subclass can each supply part of the data.
 */
using System;

namespace Alraro.Talranix.SecsLib.Data.Messages
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class MetadataAttribute : Attribute
    {
        /// <summary>
        /// Reading this or the other plain getters when the value is unset throws, because they
        /// read the nullable's Value.
        /// </summary>
        public byte S { get { return Stream.Value; } set { Stream = value; } }
        public byte? Stream { get; private set; }
        public byte F { get { return Function.Value; } set { Function = value; } }
        public byte? Function { get; private set; }
        public string Mnemonic { get; set; }
        public MessageAllowedDirection Direction { get { return DirectionInternal.Value; } set { DirectionInternal = value; } }
        public MessageAllowedDirection? DirectionInternal { get; private set; }
        public MessageReplyOption ReplyOption { get { return ReplyOptionInternal.Value; } set { ReplyOptionInternal = value; } }
        public MessageReplyOption? ReplyOptionInternal { get; private set; }
        public bool HeaderOnly { get { return HeaderOnlyInternal.Value; } set { HeaderOnlyInternal = value; } }
        public bool? HeaderOnlyInternal { get; private set; }

        public MetadataAttribute() { }
    }
}
