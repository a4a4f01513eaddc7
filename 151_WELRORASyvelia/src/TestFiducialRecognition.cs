/*
 * Stress-tests recognition with a synthetic cross. A black cross drawn on a small bitmap is
 * registered as the template. The same cross is then drawn at every horizontal position across a
 * large white image, and each search must report the drawn centre within a small tolerance or the
 * run stops with an exception. Memory figures are traced after each position to show growth while
 * many large bitmaps are created and disposed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using WELRORA.BridgeInterfaces;

namespace WELRORA.Syvelia
{
    public static class TestFiducialRecognition
    {
        public static void TestWithSimpleBitmap(FiducialRecognitionApiImplWithSyvelia fiducialRecognitionApiImplWithSyvelia)
        {
            // The template is an 80x100 bitmap with a cross spanning its full width and height,
            // centred at (40, 50).
            int width = 80;
            int height = 100;

            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    DrawFiducial(graphics,
                        point: new Point(bitmap.Width / 2, bitmap.Height / 2),
                        width: bitmap.Width,
                        height: bitmap.Height);
                }

                int numLevels = 5;
                double rotDomainMin = -2;
                double rotDomainMax = 2;
                double rotDomainStep = 0.1;
                // Registers through the internal overload, so the recognizer's parameter
                // properties and stored image are left as they were.
                fiducialRecognitionApiImplWithSyvelia.SetFiducial(bitmap, rotDomainMin, rotDomainMax, rotDomainStep,
                    numLevels);

                string processName = Process.GetCurrentProcess().ProcessName;

                // Private working set of this process, sampled on each iteration alongside the
                // managed heap size.
                PerformanceCounter workingSet = new PerformanceCounter("Process", "Working Set - Private", processName);

                int W = 1000;
                int H = 1000;

                // Moves the cross centre from x=40 to x=959, 920 positions in all, so the
                // horizontal arm (i ± 40) always stays inside the 1000-pixel-wide image.
                for (int i = bitmap.Width / 2; i < W - bitmap.Width / 2; i++)
                {
                    using (Bitmap testBitmap = new Bitmap(W, H))
                    {
                        using (Graphics graphicsOfTestBitmap = Graphics.FromImage(testBitmap))
                        {
                            Rectangle rect = new Rectangle(0, 0, testBitmap.Width, testBitmap.Height);
                            // Fills the background white, so the black cross is the only feature
                            // to match.
                            graphicsOfTestBitmap.FillRectangle(Brushes.White, rect);
                            DrawFiducial(graphicsOfTestBitmap,
                                point: new Point(i, testBitmap.Height / 2),
                                width: bitmap.Width,
                                height: bitmap.Height);
                        }

                        PointF loc;
                        double angle;
                        double score;
                        double score2;
                        if (fiducialRecognitionApiImplWithSyvelia.GetFiducial(testBitmap, out loc, out angle, out score,
                            out score2))
                        {
                            PointF expectedLocation = new PointF
                            {
                                X = i,
                                Y = ((float)testBitmap.Height / 2.0f),
                            };

                            // Allowed deviation in pixels on each axis; beyond it the run stops
                            // with AccuracyError, and a false return stops it with OtherError.
                            double tooless = 0.05;
                            if (Math.Abs(loc.X - expectedLocation.X) > tooless ||
                                Math.Abs(loc.Y - expectedLocation.Y) > tooless
                                )
                            {
                                throw new ImageProcessingException(
                                    string.Format("GetFiducial accuracy error: Location = {0}, expected  = {1}",
                                        loc,
                                        expectedLocation
                                        ),
                                    ImageProcessingErrors.AccuracyError);
                            }
                        }
                        else
                        {
                            throw new ImageProcessingException("GetFiducial returned false",
                                ImageProcessingErrors.OtherError);
                        }
                    }
                    Trace.WriteLine(string.Format("i = {0}", i));
                    // Dividing by 1024 twice turns bytes into whole megabytes, truncating any
                    // remainder.
                    Trace.WriteLine(string.Format("WorkingSet  : {0,8}M", workingSet.RawValue / 1024 / 1024));
                    Trace.WriteLine(string.Format("Total Memory: {0,8}M", GC.GetTotalMemory(false) / 1024 / 1024));
                }
            }
        }


        private static void DrawFiducial(Graphics graphics, Point point, int width, int height)
        {
            using (var pen = new Pen(Color.Black, 10))
                drawCross(graphics, point, pen, width, height);
        }

        /// <summary>
        /// Draws one horizontal and one vertical line through point, each as long as width or
        /// height respectively, so the cross spans the given size apart from the pen's thickness.
        /// </summary>
        private static void drawCross(Graphics graphics, Point point, Pen pen, int width, int height)
        {
            graphics.DrawLine(pen,
                new Point(point.X - width / 2, point.Y),
                new Point(point.X + width / 2, point.Y));
            graphics.DrawLine(pen,
                new Point(point.X, point.Y - height / 2),
                new Point(point.X, point.Y + height / 2));
        }
    }
}
