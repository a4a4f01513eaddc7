namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// One SECS-II item: its format (<see cref="Type"/>) and the CLR value that goes with it
    /// (BOOLEAN bool, B byte[], U1..U8 byte..ulong, I1..I8 sbyte..long, F4 float, F8 double,
    /// A string, L a list of SemiValue or SemiValueTuple).
    /// </summary>
    [DataContract]
    [KnownType(typeof(List<SemiValue>))]
    [KnownType(typeof(List<SemiValueTuple>))]
    public class SemiValue : ISemiValue
    {
        public SemiValue() { }

        public SemiValue(SemiType format, object value)
        {
            Type = format;
            Value = value;
        }

        [DataMember]
        public SemiType Type { get; set; }

        [DataMember]
        public object Value { get; set; }

        public void SetValueBoolean(bool value) => Set(SemiType.BOOLEAN, value);
        public void SetValueBinary(byte[] value) => Set(SemiType.B, value);
        public void SetValueU1(byte value) => Set(SemiType.U1, value);
        public void SetValueU2(ushort value) => Set(SemiType.U2, value);
        public void SetValueU4(uint value) => Set(SemiType.U4, value);
        public void SetValueU8(ulong value) => Set(SemiType.U8, value);
        public void SetValueI1(sbyte value) => Set(SemiType.I1, value);
        public void SetValueI2(short value) => Set(SemiType.I2, value);
        public void SetValueI4(int value) => Set(SemiType.I4, value);
        public void SetValueI8(long value) => Set(SemiType.I8, value);
        public void SetValueF4(float value) => Set(SemiType.F4, value);
        public void SetValueF8(double value) => Set(SemiType.F8, value);
        public void SetValueA(string value) => Set(SemiType.A, value);

        /// <summary>The binary value as text (see <see cref="ByteArrayToString"/>); null when the value is not binary.</summary>
        public string GetByteArrayAsString()
        {
            return Value is byte[] bytes ? ByteArrayToString(bytes) : null;
        }

        /// <summary>Two hexadecimal digits per byte, separated by blanks ("0A FF 01").</summary>
        public static string ByteArrayToString(byte[] bytes)
        {
            return bytes == null ? null : string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>True when a value is set and its CLR type is the one <see cref="Type"/> names.</summary>
        public bool IsValid()
        {
            switch (Type)
            {
                case SemiType.BOOLEAN: return Value is bool;
                case SemiType.B: return Value is byte[];
                case SemiType.U1: return Value is byte;
                case SemiType.U2: return Value is ushort;
                case SemiType.U4: return Value is uint;
                case SemiType.U8: return Value is ulong;
                case SemiType.I1: return Value is sbyte;
                case SemiType.I2: return Value is short;
                case SemiType.I4: return Value is int;
                case SemiType.I8: return Value is long;
                case SemiType.F4: return Value is float;
                case SemiType.F8: return Value is double;
                case SemiType.A: return Value is string;
                case SemiType.L: return Value is IEnumerable && !(Value is string);
                default: return false;
            }
        }

        private void Set(SemiType format, object value)
        {
            Type = format;
            Value = value;
        }
    }

    /// <summary>A pair of items, e.g. a parameter name and its value or acknowledge code.</summary>
    [DataContract]
    public class SemiValueTuple : ISemiValueTuple
    {
        [DataMember]
        public SemiValue FirstValue { get; set; } = new SemiValue();

        [DataMember]
        public SemiValue SecondValue { get; set; } = new SemiValue();
    }

    /// <summary>COM view of a tuple list; it wraps the given list without copying it.</summary>
    public class SemiValueTupleList : ISemiValueTupleList
    {
        private readonly List<SemiValueTuple> list;

        public SemiValueTupleList(List<SemiValueTuple> list)
        {
            this.list = list ?? new List<SemiValueTuple>();
        }

        public int Count => list.Count;

        public SemiValueTuple this[int index] => index >= 0 && index < list.Count ? list[index] : null;

        public void Add(SemiValueTuple obj) => list.Add(obj);
    }

    /// <summary>A named item: the base of variables and equipment constants.</summary>
    [DataContract]
    public class SemiNameValuePair : ISemiNameValuePair
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public SemiValue SemiValue { get; set; }
    }

    [DataContract]
    public class EquipmentConstant : SemiNameValuePair, IEquipmentConstant
    {
    }
}
