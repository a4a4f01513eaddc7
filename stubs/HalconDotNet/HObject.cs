// Stand-in for Halcon's HalconDotNet.HObject (iconic object tuples), HImage, HXLDCont and HOperatorException.
// An HObject here is a real small container of iconic elements; the only elements this stand-in can make
// without the engine are rectangle regions (GenRectangle1), which carry their box.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>An error reported by an operator; here also "needs the Halcon engine".</summary>
    public class HOperatorException : Exception
    {
        public HOperatorException(string message) : base(message) { }
        internal static HOperatorException Engine(string what) => new HOperatorException(what + " needs the Halcon engine");
    }

    /// <summary>An iconic element: class ("region") and, for a rectangle region, its box row1, col1, row2, col2.</summary>
    internal sealed class HIconic
    {
        public readonly string Class; public readonly double[] Box;
        public HIconic(string cls, double[] box) { Class = cls; Box = box; }
        public double[] Rect => Box ?? throw HOperatorException.Engine("this " + Class);
    }

    public class HObject : IDisposable
    {
        internal List<HIconic> Items = new List<HIconic>();

        public HObject() { }
        public HObject(HObject obj) { Items = new List<HIconic>(obj.Items); }
        internal HObject(IEnumerable<HIconic> items) { Items = items.ToList(); }

        public int CountObj() => Items.Count;

        /// <summary>The element at 1-based <paramref name="index"/> (Halcon counts from 1).</summary>
        public HObject SelectObj(HTuple index) => new HObject(index.ToIArr().Select(i =>
            i >= 1 && i <= Items.Count ? Items[i - 1] : throw new HOperatorException("Wrong index " + i + " in SelectObj")));

        public HObject Clone() => new HObject(this);
        public void Dispose() => Items = new List<HIconic>();

        // Stream format of this stand-in: count, then per element its class and box (an empty box for none).
        public void Serialize(Stream stream)
        {
            var w = new BinaryWriter(stream);
            w.Write(Items.Count);
            foreach (var it in Items)
            {
                w.Write(it.Class);
                w.Write(it.Box?.Length ?? 0);
                foreach (var d in it.Box ?? new double[0]) w.Write(d);
            }
            w.Flush();
        }

        public static HObject Deserialize(Stream stream)
        {
            var r = new BinaryReader(stream);
            var items = new List<HIconic>();
            for (int n = r.ReadInt32(); n > 0; n--)
            {
                string cls = r.ReadString();
                var box = new double[r.ReadInt32()];
                for (int i = 0; i < box.Length; i++) box[i] = r.ReadDouble();
                items.Add(new HIconic(cls, box.Length == 0 ? null : box));
            }
            return new HObject(items);
        }
    }

    public class HImage : HObject
    {
        public HImage(HObject obj) : base(obj) { }
    }

    public class HXLDCont : HObject
    {
        public HXLDCont(HObject obj) : base(obj) { }
        public HXLDCont AffineTransContourXld(HHomMat2D homMat2D) => throw HOperatorException.Engine("AffineTransContourXld");
    }
}
