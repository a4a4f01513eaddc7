using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WELRORA.jalberix
{
    /// <summary>
    /// Reads the force graphs (MGXP_*.xml files) of a sample and draws them, for the window and for
    /// the command line (-in=... -out=graph.png).
    /// </summary>
    public static class ForceGraphWorkerCode
    {
        /// <summary>
        /// "MGXP_" and the sample number: the files of one sample start with it.
        /// </summary>
        private const int LengthOfSamplePrefix = 19;

        private static readonly Color[] graphColors = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown, Color.DarkCyan, Color.Magenta };

        /// <summary>
        /// The graphs of the file, or of every file in its directory that matches its name when
        /// it is a search pattern (null when none matches); forces are multiplied by
        /// cnvGrForceToNewton.
        /// </summary>
        public static List<MeasurementsFromOneFile> UpdateSample(string path, bool isSearchPattern, double cnvGrForceToNewton)
        {
            if (isSearchPattern)
            {
                return ForceGraphMeasurement.LoadDataFromXmlFiles(Path.GetDirectoryName(path), Path.GetFileName(path), cnvGrForceToNewton);
            }
            return new List<MeasurementsFromOneFile>
            {
                new MeasurementsFromOneFile
                {
                    FileName = Path.GetFileNameWithoutExtension(path),
                    Measurements = ForceGraphMeasurement.LoadDataFromXmlFile(path, cnvGrForceToNewton),
                }
            };
        }

        /// <summary>
        /// The search pattern of all files of the sample the file belongs to, e.g.
        /// "dir/MGXP_00000000000004*.xml"; the file itself when its name is too short to tell the sample.
        /// </summary>
        public static string SampleSearchPattern(string filePath)
        {
            string fileName = Path.GetFileName(filePath);
            if (fileName.Length <= LengthOfSamplePrefix)
            {
                return filePath;
            }
            return Path.Combine(Path.GetDirectoryName(filePath), string.Format(CultureInfo.InvariantCulture, "{0}*.xml", fileName.Substring(0, LengthOfSamplePrefix)));
        }

        /// <summary>
        /// Force over distance of every file of the sample, each curve starting where its force first
        /// reaches threshold (see <see cref="PostMeasurementAnalysisApplyForceThreshold"/>), under the
        /// title; no sample gives an empty graph.
        /// </summary>
        public static Bitmap GraphToBitmap(int width, int height, List<MeasurementsFromOneFile> sampleList, double threshold, string title)
        {
            List<PointF[]> curves = (sampleList ?? new List<MeasurementsFromOneFile>())
                .Where(s => s.Measurements != null)
                .Select(s => PointsFromThreshold(s, threshold))
                .Where(c => c.Length > 0)
                .ToList();

            var bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (Graphics g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 9f))
            {
                g.Clear(Color.White);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                const float marginLeft = 60, marginTop = 30, marginRight = 20, marginBottom = 40;
                var plotArea = new RectangleF(marginLeft, marginTop, Math.Max(1, width - marginLeft - marginRight), Math.Max(1, height - marginTop - marginBottom));
                g.DrawString(title ?? string.Empty, font, Brushes.Black, marginLeft, 8);
                g.DrawRectangle(Pens.Black, plotArea.X, plotArea.Y, plotArea.Width, plotArea.Height);

                IEnumerable<PointF> all = curves.SelectMany(c => c);
                float minX = curves.Count == 0 ? 0 : all.Min(p => p.X), maxX = curves.Count == 0 ? 1 : all.Max(p => p.X);
                float minY = curves.Count == 0 ? 0 : Math.Min(0, all.Min(p => p.Y)), maxY = curves.Count == 0 ? 1 : all.Max(p => p.Y);
                if (maxX <= minX) maxX = minX + 1;
                if (maxY <= minY) maxY = minY + 1;

                g.DrawString(minX.ToString("G4", CultureInfo.InvariantCulture), font, Brushes.Black, plotArea.Left, plotArea.Bottom + 4);
                g.DrawString(maxX.ToString("G4", CultureInfo.InvariantCulture) + " distance", font, Brushes.Black, plotArea.Right - 80, plotArea.Bottom + 4);
                g.DrawString(maxY.ToString("G4", CultureInfo.InvariantCulture), font, Brushes.Black, 4, plotArea.Top);
                g.DrawString(minY.ToString("G4", CultureInfo.InvariantCulture), font, Brushes.Black, 4, plotArea.Bottom - 12);
                g.DrawString("force [N]", font, Brushes.Black, 4, plotArea.Top + 16);

                for (int i = 0; i < curves.Count; i++)
                {
                    PointF[] screen = curves[i].Select(p => new PointF(
                        plotArea.Left + (p.X - minX) / (maxX - minX) * plotArea.Width,
                        plotArea.Bottom - (p.Y - minY) / (maxY - minY) * plotArea.Height)).ToArray();
                    using (var pen = new Pen(graphColors[i % graphColors.Length], 1.5f))
                    {
                        if (screen.Length > 1)
                            g.DrawLines(pen, screen);
                        else
                            g.DrawEllipse(pen, screen[0].X - 1, screen[0].Y - 1, 2, 2);
                    }
                }
            }
            return bitmap;
        }

        /// <summary>
        /// The points <see cref="PostMeasurementAnalysisApplyForceThreshold.GetPoints"/> gives, here
        /// because that class holds views and does not load where WPF does not: those before the force
        /// first reaches threshold are dropped, distances count from there.
        /// </summary>
        private static PointF[] PointsFromThreshold(MeasurementsFromOneFile measurements, double threshold)
        {
            var points = new List<PointF>();
            double? xAtThreshold = null;
            foreach (ForceGraphMeasurement m in measurements.Measurements)
            {
                if (xAtThreshold == null)
                {
                    if (!(m.Force >= threshold))
                    {
                        continue;
                    }
                    xAtThreshold = m.Distance;
                }
                points.Add(new PointF((float)(m.Distance - xAtThreshold.Value), (float)m.Force));
            }
            return points.ToArray();
        }
    }
}
