using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent.Helpers
{
    /// <summary>
    /// Shape-model bookkeeping that needs no Halcon: the per-match results as one list and back,
    /// and the teach parameters kept for a linked model in the shape model dictionary.
    /// </summary>
    public static class TeachShapeModelHelper
    {
        /// <summary>One match of a shape-model search.</summary>
        public class ShapeModelResult
        {
            public double Row { get; set; }
            public double Column { get; set; }
            public double Angle { get; set; }
            public double Scale { get; set; }
            public double Score { get; set; }
        }

        /// <summary>The separate result arrays (one entry per match) as one list of matches.</summary>
        public static List<ShapeModelResult> FromShapeModelSeparatedResultsToCombined(double[] rows, double[] columns, double[] angles, double[] scales, double[] scores)
        {
            return Enumerable.Range(0, rows.Length).Select(i => new ShapeModelResult
            {
                Row = rows[i], Column = columns[i], Angle = angles[i], Scale = scales[i], Score = scores[i]
            }).ToList();
        }

        /// <summary>The list of matches as separate arrays, in list order.</summary>
        public static void FromShapeModelCombinedToSeperatedResults(List<ShapeModelResult> results, out double[] rows, out double[] columns,
            out double[] angles, out double[] scales, out double[] scores)
        {
            rows = results.Select(r => r.Row).ToArray();
            columns = results.Select(r => r.Column).ToArray();
            angles = results.Select(r => r.Angle).ToArray();
            scales = results.Select(r => r.Scale).ToArray();
            scores = results.Select(r => r.Score).ToArray();
        }

        /// <summary>The shape model (teach parameters and teached model) as the bytes kept in the dictionary.</summary>
        public static byte[] TeachParametersFromShapeModel(ShapeModel shapemodel)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, Utils.MyXmlWriterSettings))
                {
                    shapemodel.WriteXml(writer);
                }
                return stream.ToArray();
            }
        }

        /// <summary>Gives the target the teach parameters and teached model of stored bytes; null bytes change nothing.</summary>
        internal static void ApplyTeachParameters(ShapeModel target, byte[] teachParameters)
        {
            if (teachParameters == null)
            {
                return;
            }
            var stored = new ShapeModel();
            using (var reader = XmlReader.Create(new MemoryStream(teachParameters)))
            {
                reader.MoveToContent();
                stored.ReadXml(reader);
            }
            target.CopyTeachParametersFrom(stored);
        }
    }
}
