// Stand-in for Halcon's HalconDotNet.HTuple and HTupleElements (control-parameter tuples): a real small
// container of int/long/double/string/handle values with the conversions, arithmetic and stream
// serialisation the code base uses.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    public class HTuple : IDisposable
    {
        internal object[] V;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public HTuple() { V = new object[0]; }
        internal HTuple(object[] values) { V = values; }
        public HTuple(int v) : this(new object[] { v }) { }
        public HTuple(long v) : this(new object[] { v }) { }
        public HTuple(double v) : this(new object[] { v }) { }
        public HTuple(string v) : this(new object[] { v }) { }
        public HTuple(HTool tool) : this(tool is HHomMat2D m ? m.M.Cast<object>().ToArray() : new object[] { tool }) { }
        public HTuple(int[] v) : this(v.Cast<object>().ToArray()) { }
        public HTuple(double[] v) : this(v.Cast<object>().ToArray()) { }
        public HTuple(string[] v) : this(v.Cast<object>().ToArray()) { }
        public HTuple(HTuple t) : this((object[])t.V.Clone()) { }

        public int Length => V.Length;
        public double D => Dbl(First);
        public int I => (int)Lng(First);
        public string S => First as string ?? throw new InvalidCastException("tuple element is no string");
        public IntPtr IP => First is IntPtr p ? p : new IntPtr(Lng(First));
        object First => V.Length > 0 ? V[0] : throw new IndexOutOfRangeException("empty tuple");

        public HTupleElements this[int index]
        {
            get => new HTupleElements(this, index);
            set => V[index] = value.O;
        }

        internal double[] ToDArr() => V.Select(Dbl).ToArray();
        internal int[] ToIArr() => V.Select(o => (int)Lng(o)).ToArray();
        public void Dispose() => V = new object[0];
        public string[] ToSArr() => V.Select(o => Convert.ToString(o, Inv)).ToArray();

        public HTuple TupleLength() => new HTuple(Length);
        public HTuple TupleSum() => V.Length == 0 ? new HTuple(0) : V.Skip(1).Aggregate(new HTuple(new[] { V[0] }), (s, o) => s + new HTuple(new[] { o }));

        internal static double Dbl(object o) => Convert.ToDouble(o, Inv);
        internal static long Lng(object o) => o is double d ? (long)d : Convert.ToInt64(o, Inv);
        static bool Int(object o) => o is int || o is long;

        // Element-wise arithmetic; a one-value tuple is applied to every element of the other (Halcon's rule).
        static HTuple Zip(HTuple a, HTuple b, Func<object, object, object> f)
        {
            int n = a.Length == 1 ? b.Length : b.Length == 1 ? a.Length : Math.Min(a.Length, b.Length);
            var r = new object[n];
            for (int i = 0; i < n; i++) r[i] = f(a.V[a.Length == 1 ? 0 : i], b.V[b.Length == 1 ? 0 : i]);
            return new HTuple(r);
        }
        static object Num(object x, object y, Func<long, long, long> fi, Func<double, double, double> fd)
            => Int(x) && Int(y) ? (object)fi(Lng(x), Lng(y)) : fd(Dbl(x), Dbl(y));

        public static HTuple operator +(HTuple a, HTuple b) => Zip(a, b, (x, y) => x is string || y is string
            ? Convert.ToString(x, Inv) + Convert.ToString(y, Inv) : Num(x, y, (p, q) => p + q, (p, q) => p + q));
        public static string operator +(string a, HTuple b) => a + b?.ToString();
        public static string operator +(HTuple a, string b) => a?.ToString() + b;
        public static HTuple operator -(HTuple a, HTuple b) => Zip(a, b, (x, y) => Num(x, y, (p, q) => p - q, (p, q) => p - q));
        public static HTuple operator *(HTuple a, HTuple b) => Zip(a, b, (x, y) => Num(x, y, (p, q) => p * q, (p, q) => p * q));
        public static HTuple operator /(HTuple a, HTuple b) => Zip(a, b, (x, y) => Num(x, y, (p, q) => p / q, (p, q) => p / q));
        public static HTuple operator -(HTuple a) => new HTuple(0) - a;
        static int Cmp(HTuple a, HTuple b) => a.First is string || b.First is string
            ? string.CompareOrdinal(Convert.ToString(a.First, Inv), Convert.ToString(b.First, Inv)) : a.D.CompareTo(b.D);
        public static bool operator <(HTuple a, HTuple b) => Cmp(a, b) < 0;
        public static bool operator >(HTuple a, HTuple b) => Cmp(a, b) > 0;
        public static bool operator <=(HTuple a, HTuple b) => Cmp(a, b) <= 0;
        public static bool operator >=(HTuple a, HTuple b) => Cmp(a, b) >= 0;

        public static implicit operator HTuple(int v) => new HTuple(v);
        public static implicit operator HTuple(long v) => new HTuple(v);
        public static implicit operator HTuple(double v) => new HTuple(v);
        public static implicit operator HTuple(string v) => new HTuple(v);
        public static implicit operator HTuple(int[] v) => new HTuple(v);
        public static implicit operator HTuple(double[] v) => new HTuple(v);
        public static implicit operator HTuple(string[] v) => new HTuple(v);
        public static implicit operator HTuple(HTupleElements e) => new HTuple(new[] { e.O });
        public static implicit operator double(HTuple t) => t.D;
        public static implicit operator int(HTuple t) => t.I;
        public static implicit operator string(HTuple t) => t.S;
        public static implicit operator double[](HTuple t) => t.ToDArr();

        public override string ToString() => V.Length == 1 ? Convert.ToString(V[0], Inv)
            : "[" + string.Join(",", V.Select(o => o is string s ? "\"" + s + "\"" : Convert.ToString(o, Inv))) + "]";

        // Stream format of this stand-in: count, then per value a type tag and the value.
        public void Serialize(Stream stream)
        {
            var w = new BinaryWriter(stream);
            w.Write(V.Length);
            foreach (var o in V)
            {
                switch (o)
                {
                    case int i: w.Write('i'); w.Write(i); break;
                    case long l: w.Write('l'); w.Write(l); break;
                    case double d: w.Write('d'); w.Write(d); break;
                    case string s: w.Write('s'); w.Write(s); break;
                    default: throw new HOperatorException("serialising a handle needs the Halcon engine");
                }
            }
            w.Flush();
        }

        public static HTuple Deserialize(Stream stream)
        {
            var r = new BinaryReader(stream);
            var v = new object[r.ReadInt32()];
            for (int i = 0; i < v.Length; i++)
            {
                char t = r.ReadChar();
                v[i] = t == 'i' ? r.ReadInt32() : t == 'l' ? r.ReadInt64() : t == 'd' ? r.ReadDouble()
                    : t == 's' ? (object)r.ReadString() : throw new HOperatorException("not a serialised tuple");
            }
            return new HTuple(v);
        }
    }

    /// <summary>One element of an HTuple (what the indexer gives).</summary>
    public class HTupleElements
    {
        readonly HTuple _t; readonly int _i;
        internal HTupleElements(HTuple t, int i) { _t = t; _i = i; }
        internal object O => _t.V[_i];
        public double D => HTuple.Dbl(O);
        public int I => (int)HTuple.Lng(O);
        public string S => (string)O;
        public static implicit operator double(HTupleElements e) => e.D;
        public static implicit operator int(HTupleElements e) => e.I;
        public static implicit operator string(HTupleElements e) => e.S;
        public override string ToString() => new HTuple(new[] { O }).ToString();
    }
}
