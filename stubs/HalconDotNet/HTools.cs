// Stand-in for Halcon's handle classes HWindow, HShapeModel, the HDevEngine family (HDevEngine, HDevProgram,
// HDevProcedure, HDevProcedureCall, HDevOpMultiWindowImpl) and the data class HHomMat2D.
// Windows, shape models and HDevelop scripts need the engine: those calls throw HOperatorException.
// HHomMat2D is plain 2D affine matrix arithmetic (row/column convention, 6 values) and is done for real.
using System;
using System.IO;

namespace HalconDotNet
{
    /// <summary>Base of the handle classes; an HTuple made from one holds the handle.</summary>
    public abstract class HTool : IDisposable
    {
        public virtual void Dispose() { }
        public static implicit operator HTuple(HTool tool) => new HTuple(tool);
    }

    public class HWindow : HTool
    {
        public void OpenWindow(HTuple row, HTuple column, HTuple width, HTuple height, HTuple fatherWindow, string mode, string machine)
            => throw HOperatorException.Engine("OpenWindow");
        public void CloseWindow() { }
        public void SetPart(HTuple row1, HTuple column1, HTuple row2, HTuple column2) => throw HOperatorException.Engine("SetPart");
        public void SetColor(HTuple color) => throw HOperatorException.Engine("SetColor");
        public void SetDraw(HTuple mode) => throw HOperatorException.Engine("SetDraw");
        public void WriteString(HTuple text) => throw HOperatorException.Engine("WriteString");
        public void ClearWindow() => throw HOperatorException.Engine("ClearWindow");
    }

    public class HShapeModel : HTool
    {
        public void CreateScaledShapeModel(HImage template, HTuple numLevels, HTuple angleStart, HTuple angleExtent, HTuple angleStep,
            HTuple scaleMin, HTuple scaleMax, HTuple scaleStep, HTuple optimization, HTuple metric, HTuple contrast, HTuple minContrast)
            => throw HOperatorException.Engine("CreateScaledShapeModel");
        public void CreateScaledShapeModelXld(HXLDCont contours, HTuple numLevels, HTuple angleStart, HTuple angleExtent, HTuple angleStep,
            HTuple scaleMin, HTuple scaleMax, HTuple scaleStep, HTuple optimization, HTuple metric, HTuple minContrast)
            => throw HOperatorException.Engine("CreateScaledShapeModelXld");
        public void FindScaledShapeModel(HImage image, HTuple angleStart, HTuple angleExtent, HTuple scaleMin, HTuple scaleMax, HTuple minScore,
            HTuple numMatches, HTuple maxOverlap, HTuple subPixel, HTuple numLevels, HTuple greediness,
            out HTuple row, out HTuple column, out HTuple angle, out HTuple scale, out HTuple score)
            => throw HOperatorException.Engine("FindScaledShapeModel");
        public HXLDCont GetShapeModelContours(HTuple level) => throw HOperatorException.Engine("GetShapeModelContours");
        public void Serialize(Stream stream) => throw HOperatorException.Engine("Serialising a shape model");
        public static HShapeModel Deserialize(Stream stream) => throw HOperatorException.Engine("Deserialising a shape model");
    }

    /// <summary>A 2D homogeneous matrix [a b c; d e f] in Halcon's value order (a, b, c, d, e, f), rows before columns.</summary>
    public class HHomMat2D : HTool
    {
        internal double[] M = { 1, 0, 0, 0, 1, 0 };

        public HHomMat2D() { }
        internal HHomMat2D(double[] m) { M = m; }
        public HHomMat2D(HTuple t) { M = t.ToDArr(); }

        internal static double[] Mul(double[] l, double[] r) => new[] {
            l[0] * r[0] + l[1] * r[3], l[0] * r[1] + l[1] * r[4], l[0] * r[2] + l[1] * r[5] + l[2],
            l[3] * r[0] + l[4] * r[3], l[3] * r[1] + l[4] * r[4], l[3] * r[2] + l[4] * r[5] + l[5] };
        internal static double[] Scale(double[] m, double sx, double sy, double px, double py)
            => Mul(new[] { sx, 0, px - sx * px, 0, sy, py - sy * py }, m);
        internal static double[] Rotate(double[] m, double phi, double px, double py)
        {
            double c = Math.Cos(phi), s = Math.Sin(phi);
            return Mul(new[] { c, -s, px - c * px + s * py, s, c, py - s * px - c * py }, m);
        }
        internal static double[] Translate(double[] m, double tx, double ty) => Mul(new[] { 1, 0, tx, 0, 1, ty }, m);
        internal static double[] Rigid(double row1, double col1, double angle1, double row2, double col2, double angle2)
            => Translate(Rotate(Translate(new double[] { 1, 0, 0, 0, 1, 0 }, -row1, -col1), angle2 - angle1, 0, 0), row2, col2);

        public HHomMat2D HomMat2dScale(HTuple sx, HTuple sy, HTuple px, HTuple py) => new HHomMat2D(Scale(M, sx.D, sy.D, px.D, py.D));
        public HHomMat2D HomMat2dScaleLocal(HTuple sx, HTuple sy) => new HHomMat2D(Mul(M, new[] { sx.D, 0, 0, 0, sy.D, 0 }));
        public HHomMat2D HomMat2dTranslate(HTuple tx, HTuple ty) => new HHomMat2D(Translate(M, tx.D, ty.D));
        public void VectorAngleToRigid(HTuple row1, HTuple column1, HTuple angle1, HTuple row2, HTuple column2, HTuple angle2)
            => M = Rigid(row1.D, column1.D, angle1.D, row2.D, column2.D, angle2.D);
    }

    public class HDevOpMultiWindowImpl
    {
        public HDevOpMultiWindowImpl(params HWindow[] windows) { }
    }

    public class HDevEngine : HTool
    {
        public void SetHDevOperators(HDevOpMultiWindowImpl implementation) { }
    }

    public class HDevProgram : HTool
    {
        public HDevProgram(string fileName) => throw HOperatorException.Engine("Loading HDevelop program " + fileName);
    }

    public class HDevProcedure : HTool
    {
        public HDevProcedure(HDevProgram program, string procedureName) => throw HOperatorException.Engine("HDevProcedure");
    }

    public class HDevProcedureCall : HTool
    {
        public HDevProcedureCall(HDevProcedure procedure) => throw HOperatorException.Engine("HDevProcedureCall");
        public void SetInputCtrlParamTuple(string name, HTuple tuple) => throw HOperatorException.Engine("HDevProcedureCall");
        public void Execute() => throw HOperatorException.Engine("HDevProcedureCall");
        public HTuple GetOutputCtrlParamTuple(string name) => throw HOperatorException.Engine("HDevProcedureCall");
    }
}
