// Stand-in for Halcon's HalconDotNet.HOperatorSet (all operators as static methods), part 1: the operators
// this stand-in computes itself: object-tuple handling, rectangle regions (GenRectangle1 and what can be read
// off its box), tuple arithmetic and 2D homogeneous matrices. Everything else is in the other parts and
// needs the engine.
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        static HOperatorException E([CallerMemberName] string op = null) => HOperatorException.Engine(op);

        public static void CountObj(HObject objects, out HTuple number) => number = objects.CountObj();
        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index) => objectSelected = objects.SelectObj(index);
        public static void GetObjClass(HObject objectVal, out HTuple objClass)
            => objClass = new HTuple(objectVal.Items.Select(i => i.Class).ToArray());

        /// <summary>One rectangle region per element of the (equally long) tuples, corners inclusive.</summary>
        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            double[] r1 = row1.ToDArr(), c1 = column1.ToDArr(), r2 = row2.ToDArr(), c2 = column2.ToDArr();
            rectangle = new HObject(Enumerable.Range(0, r1.Length).Select(i => new HIconic("region", new[] { r1[i], c1[i], r2[i], c2[i] })));
        }

        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            // Only elements that carry a box, the rectangles from GenRectangle1, can be measured:
            // any other element throws through Rect, where Halcon measures any region. Box 10, 20,
            // 19, 29 gives area 10 * 10 = 100 and centre 14.5, 24.5.
            var b = regions.Items.Select(i => i.Rect).ToArray();
            area = new HTuple(b.Select(x => (int)Math.Round((x[2] - x[0] + 1) * (x[3] - x[1] + 1))).ToArray());
            row = new HTuple(b.Select(x => (x[0] + x[2]) / 2).ToArray());
            column = new HTuple(b.Select(x => (x[1] + x[3]) / 2).ToArray());
        }

        public static void SmallestRectangle1(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            // Reads the stored box back as it is; like AreaCenter, this throws for an element
            // without a box, where Halcon works on any region.
            var b = regions.Items.Select(i => i.Rect).ToArray();
            row1 = b.Select(x => x[0]).ToArray(); column1 = b.Select(x => x[1]).ToArray();
            row2 = b.Select(x => x[2]).ToArray(); column2 = b.Select(x => x[3]).ToArray();
        }

        static HTuple Map(HTuple a, HTuple b, Func<double, double, double> f)
        {
            if (a.Length != b.Length && a.Length != 1 && b.Length != 1) throw new HOperatorException("Tuples of different length");
            int n = Math.Max(a.Length, b.Length);
            return Enumerable.Range(0, n).Select(i => f(a[a.Length == 1 ? 0 : i].D, b[b.Length == 1 ? 0 : i].D)).ToArray();
        }
        public static void TupleAtan2(HTuple y, HTuple x, out HTuple atan) => atan = Map(y, x, Math.Atan2);
        public static void TupleHypot(HTuple t1, HTuple t2, out HTuple hypot) => hypot = Map(t1, t2, (a, b) => Math.Sqrt(a * a + b * b));

        public static void HomMat2dIdentity(out HTuple homMat2DIdentity) => homMat2DIdentity = new HHomMat2D();
        public static void HomMat2dScale(HTuple homMat2D, HTuple sx, HTuple sy, HTuple px, HTuple py, out HTuple homMat2DScale)
            => homMat2DScale = HHomMat2D.Scale(homMat2D.ToDArr(), sx.D, sy.D, px.D, py.D);
        public static void HomMat2dRotate(HTuple homMat2D, HTuple phi, HTuple px, HTuple py, out HTuple homMat2DRotate)
            => homMat2DRotate = HHomMat2D.Rotate(homMat2D.ToDArr(), phi.D, px.D, py.D);
        public static void HomMat2dTranslate(HTuple homMat2D, HTuple tx, HTuple ty, out HTuple homMat2DTranslate)
            => homMat2DTranslate = HHomMat2D.Translate(homMat2D.ToDArr(), tx.D, ty.D);
        public static void VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2, out HTuple homMat2D)
            => homMat2D = HHomMat2D.Rigid(row1.D, column1.D, angle1.D, row2.D, column2.D, angle2.D);

        public static void AffineTransPixel(HTuple homMat2D, HTuple row, HTuple col, out HTuple rowTrans, out HTuple colTrans)
        {
            var m = homMat2D.ToDArr();
            rowTrans = Map(row, col, (r, c) => m[0] * r + m[1] * c + m[2]);
            colTrans = Map(row, col, (r, c) => m[3] * r + m[4] * c + m[5]);
        }
    }
}
