/*
 * Converts GDI+ bitmaps into WPF image sources, resizes image files and draws marker geometry on
 * System.Drawing surfaces. ResizeImage reads an image's size through System.Drawing and computes a
 * size that fits the given box. It then decodes and re-renders the file with WPF at that size and
 * encodes it in a format chosen from the file extension. The fiducial method returns rotated WPF
 * points, while the Draw* and MarkPointsOnBitmap methods render through a Graphics object, several
 * of them by setting and then resetting its Transform. The rectangle helpers convert and clip
 * between WPF and GDI+ rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Windows.Point;
using Pen = System.Drawing.Pen;
using Brush = System.Drawing.Brush;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Carries the CannotSaveImage error code; the second constructor also keeps the inner
    /// exception.
    /// </summary>
    [Serializable()]
    public class CannotSaveImageException : UtilsManagedException
    {
        public CannotSaveImageException(string msg) : base(msg, UtilsManagedApplicationErrors.CannotSaveImage) { }
        public CannotSaveImageException(string msg, Exception ex) : base(msg, UtilsManagedApplicationErrors.CannotSaveImage, ex) { }
    }

    public static class ImageUtils
    {
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            // The bits are locked in the bitmap's own format but handed to WPF as Bgr32, so the
            // source must already store 4 bytes per pixel in B, G, R, unused order.
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                // The buffer size is stride times height, e.g. a 100×50 32-bit bitmap with stride
                // 400 gives 20000 bytes; the finally unlocks only after Create has read them.
                return BitmapSource.Create(
                    bitmapData.Width,
                    bitmapData.Height,
                    bitmap.HorizontalResolution,
                    bitmap.VerticalResolution,
                    PixelFormats.Bgr32, null,
                    bitmapData.Scan0,
                    bitmapData.Stride * bitmapData.Height,
                    bitmapData.Stride);
            }
            finally
            {
                bitmap.UnlockBits(bitmapData);
            }
        }

        public static BitmapSource ConvertBitmapWithTransparantPixelsToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null) throw new ArgumentNullException(nameof(bitmap));
            // GetHbitmap creates a GDI object that the managed Bitmap does not own, so it is
            // released in finally even when the WPF conversion throws.
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                // IntPtr.Zero means no palette, and Int32Rect.Empty takes the whole bitmap.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                NativeMethods.DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Gives whole bytes per pixel for row arithmetic, e.g. Format24bppRgb gives 3, so 10
        /// pixels need 30 bytes before row padding; 1bpp and flag-only values throw.
        /// </summary>
        public static int GetBytesPerPixel(PixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppGrayScale:
                    return 2;
                case PixelFormat.Format24bppRgb:
                    return 3;
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                    return 4;
                case PixelFormat.Format48bppRgb:
                    return 6;
                case PixelFormat.Format64bppPArgb:
                case PixelFormat.Format64bppArgb:
                    return 8;
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                    // A 4bpp pixel takes half a byte; it is rounded up to the one byte it lies in.
                    return 1;
                case PixelFormat.DontCare:
                case PixelFormat.Max:
                case PixelFormat.Indexed:
                case PixelFormat.Gdi:
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Alpha:
                case PixelFormat.PAlpha:
                case PixelFormat.Extended:
                case PixelFormat.Canonical:
                default:
                    throw new NotImplementedException($"{MethodBase.GetCurrentMethod().Name}{pixelFormat}");
            }
        }


        /// <summary>
        /// https://www.codeproject.com/Articles/28891/WPF-Image-Resizing
        /// https://stackoverflow.com/questions/36751517/convert-and-resize-cropped-image
        /// </summary>
        public static byte[] ResizeImage(string SourceImagePath, int maxWidth, int maxHeight)
        {
            int newWidth, newHeight;
            // The target size comes from a first read of the file through System.Drawing; the file
            // is then read again in full for decoding.
            GetResizableHeightWidth(SourceImagePath, maxWidth, maxHeight, out newWidth, out newHeight);

            var image = CreateResizedImage(File.ReadAllBytes(SourceImagePath), newWidth, newHeight);
            var extension = Path.GetExtension(SourceImagePath);
            // The extension, e.g. '.png', picks the encoder; the result is null when
            // Utils.ExtensionToBitmapEncoder returns no encoder for it.
            return GetEncodedImageData(image, extension);
        }

        static ImageSource CreateResizedImage(byte[] imageData, int width, int height)
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            // Decoding straight at the target size avoids holding the full-size image; a
            // non-positive size is left unset.
            if (width > 0) bmp.DecodePixelWidth = width;
            if (height > 0) bmp.DecodePixelHeight = height;
            bmp.StreamSource = new MemoryStream(imageData);
            bmp.CreateOptions = BitmapCreateOptions.None;
            // OnLoad reads the whole stream during EndInit, so the image no longer needs the
            // MemoryStream afterwards.
            bmp.CacheOption = BitmapCacheOption.OnLoad;
            bmp.EndInit();

            var rect = new Rect(0, 0, width, height);
            var group = new DrawingVisual();
            using (DrawingContext dc = group.RenderOpen())
                dc.DrawImage(bmp, rect);

            // Rendering into a 96 dpi target makes the output exactly width by height pixels,
            // whatever the source file's DPI; ResizeImage always passes at least 1 for both.
            var resizedImage = new RenderTargetBitmap((int)rect.Width, (int)rect.Height, 96, 96, PixelFormats.Default);
            resizedImage.Render(group);
            return resizedImage;
        }

        static byte[] GetEncodedImageData(ImageSource image, string preferredFormat)
        {
            BitmapEncoder encoder = Utils.ExtensionToBitmapEncoder(preferredFormat, 100);

            if (encoder != null)
            {
                // From ResizeImage the image is a RenderTargetBitmap, which is a BitmapSource; any
                // other ImageSource kind yields null.
                var bitmapSource = image as BitmapSource;

                if (bitmapSource != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                        encoder.Save(stream);
                        // Save leaves the position at the end, so the stream is rewound before its
                        // full length is copied into the array.
                        stream.Seek(0, SeekOrigin.Begin);
                        using (var reader = new BinaryReader(stream))
                        {
                            var buffer = new byte[stream.Length];
                            reader.Read(buffer, 0, buffer.Length);
                            return buffer;
                        }
                    }
                }
            }

            return null;
        }
        private static void GetResizableHeightWidth(string imagePath, int maxWidth, int maxHeight, out int newWidth, out int newHeight)
        {
            // Get Original Width and Height

            double oldWidth, oldHeight;
            using (var image = new System.Drawing.Bitmap(imagePath))
            {
                oldWidth = image.Width;
                oldHeight = image.Height;
            }

            // create the ratios
            double widthRatio = (oldWidth) / (double)maxWidth;
            double heightRatio = (oldHeight) / (double)maxHeight;
            // The side with the larger ratio limits the fit: 4000×3000 into 800×800 gives ratios 5
            // and 3.75, so 800×600, and 1000×2000 into 500×500 gives 2 and 4, so 250×500. Smaller
            // images are enlarged the same way, so 200×100 into 800×800 becomes 800×400.
            if (widthRatio > heightRatio)
            {
                // Wiith is lagest
                newWidth = maxWidth;
                // Math.Round rounds halves to even, so 12.5 becomes 12.
                newHeight = (Convert.ToInt32(Math.Round((oldHeight / widthRatio))));
            }
            else
            {
                // Height wis larger
                newWidth = (Convert.ToInt32(Math.Round((oldWidth / heightRatio))));
                newHeight = (maxHeight);
            }
            // Very thin images can round a side to 0, e.g. 10000×10 into 100×100 gives 100×0,
            // which is raised to 1.
            if (newHeight == 0) newHeight = 1;
            if (newWidth == 0) newWidth = 1;

        }
        public static BitmapImage GetBitmapImageFromImage(System.Drawing.Image image)
        {
            // Goes through the encoded bytes from Utils.ImageToByteArray and decodes them with
            // GetImageFromByteArray.
            return GetImageFromByteArray(Utils.ImageToByteArray(image));
        }

        public static BitmapImage GetImageFromByteArray(byte[] data)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new MemoryStream(data);
            image.EndInit();
            return image;
        }

        /// <summary>
        /// Fiducial width/height size is pixels in Micron
        /// </summary>
        /// <param name="X">Fiducial X location in Aux coord. direction is left to right</param>
        /// <param name="Y">Fiducial Y location in Aux coord. direction is top to bottom</param>
        /// <param name="angle">rotation angle in clockwise. Note: in counter-clockwise in Aux system</param>
        public static bool FiducialLocationToRectangleWithCrosshair(double X, double Y, double angle, double width, double height,
            out Point rect_ulPoint, out Point rect_urPoint, out Point rect_llPoint, out Point rect_lrPoint,
            out Point hline_lPoint, out Point hline_rPoint, out Point vline_uPoint, out Point vline_lPoint)
        {
            // The eight points are first laid out unrotated around (X, Y): the four corners, then
            // the ends of the horizontal and vertical centre lines.
            rect_ulPoint = new Point(X - width / 2, Y - height / 2);
            rect_urPoint = new Point(X + width / 2, Y - height / 2);
            rect_llPoint = new Point(X - width / 2, Y + height / 2);
            rect_lrPoint = new Point(X + width / 2, Y + height / 2);
            hline_lPoint = new Point(X - width / 2, Y);
            hline_rPoint = new Point(X + width / 2, Y);
            vline_uPoint = new Point(X, Y - height / 2);
            vline_lPoint = new Point(X, Y + height / 2);

            Point[] points = new Point[] { rect_ulPoint, rect_urPoint, rect_llPoint, rect_lrPoint,
                hline_lPoint, hline_rPoint, vline_uPoint, vline_lPoint };
            Matrix matrix = new Matrix();
            // RotateAt takes degrees, and with y pointing down a positive angle turns clockwise;
            // e.g. angle 90 at (100, 50) with width 20 moves hline_lPoint from (90, 50) to (100,
            // 40).
            matrix.RotateAt(angle, X, Y);
            matrix.Transform(points);

            // Point is a struct, so the array holds copies, and the transformed values must be
            // copied back into the out parameters.
            rect_ulPoint = points[0];
            rect_urPoint = points[1];
            rect_llPoint = points[2];
            rect_lrPoint = points[3];
            hline_lPoint = points[4];
            hline_rPoint = points[5];
            vline_uPoint = points[6];
            vline_lPoint = points[7];
            return true;
        }

        //From https://stackoverflow.com/questions/30319071/opencv-how-to-visualise-chessboard-corners-in-order
        //	Google 'opencv draw axis' will show a nice example and code on how to write
        public static void DrawCrosshairFullBitmap(Image bitmap, Pen pen, System.Drawing.Point loc)
        {
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                // The Graphics is created and disposed here, so drawing goes straight into the
                // image's pixels.
                DrawCrosshairFullBitmap(graphics, pen, bitmap.Width, bitmap.Height, loc);
            }
        }

        public static void DrawCrosshairFullBitmap(System.Drawing.Graphics graphics, Pen pen, int width, int height, System.Drawing.Point loc)
        {

            // Both lines pass through loc and span the whole image, e.g. loc (30, 40) on 200×100
            // draws (0, 40)-(199, 40) and (30, 0)-(30, 99).
            System.Drawing.Point start = loc, end = loc;
            start.X = 0;
            end.X = width - 1;
            System.Drawing.Point start2 = loc, end2 = loc;
            start2.Y = 0;
            end2.Y = height - 1;

            graphics.DrawLine(pen, start, end);
            graphics.DrawLine(pen, start2, end2);
        }

        public static void DrawCrosshair(System.Drawing.Graphics g, Pen pen, System.Drawing.Rectangle r, float angle)
        {
            using (var rotationMatrix = new System.Drawing.Drawing2D.Matrix())
            {
                //Rotate the matrix.
                PointF midPoint = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);
                // The centre uses integer halves, e.g. a rectangle at (10, 20) sized 101×51 turns
                // about (60, 45).
                rotationMatrix.RotateAt(angle, midPoint);
                //Set the transform for the graphics object, draw and reset the transform for the next loop.
                g.Transform = rotationMatrix;
                DrawCrosshair(g, pen, midPoint, r.Width, r.Height);
                // ResetTransform leaves the identity matrix, not any transform g held before the
                // call.
                g.ResetTransform();
            }
        }

        public static void DrawCrosshair(System.Drawing.Graphics g, Pen pen1, PointF location, float width, float height)
        {
            // Each line is centred on location, so width and height are full line lengths, not
            // half-lengths.
            g.DrawLine(pen1, new PointF(location.X - width / 2, location.Y), new PointF(location.X + width / 2, location.Y));
            g.DrawLine(pen1, new PointF(location.X, location.Y - height / 2), new PointF(location.X, location.Y + height / 2));
        }

        public static void DrawRectangleWithCrosshair(System.Drawing.Graphics g, Pen pen, System.Drawing.Rectangle r)
        {
            // Without rotation the rectangle is drawn as given, and the crosshair meets at its
            // integer-halved centre.
            PointF midPoint = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);
            g.DrawRectangle(pen, r);
            DrawCrosshair(g, pen, midPoint, r.Width, r.Height);
        }

        public static void DrawRectangleWithCrosshair(System.Drawing.Graphics g, Pen pen, System.Drawing.Rectangle r, float angle)
        {
            using (var rotationMatrix = new System.Drawing.Drawing2D.Matrix())
            {
                //Rotate the matrix.
                PointF midPoint = new PointF(r.Left + r.Width / 2, r.Top + r.Height / 2);
                rotationMatrix.RotateAt(angle, midPoint);
                //Set the transform for the graphics object, draw and reset the transform for the next loop.
                g.Transform = rotationMatrix;
                // The rectangle and crosshair are drawn under the same rotation, so they turn
                // together about the centre.
                g.DrawRectangle(pen, r);
                DrawCrosshair(g, pen, midPoint, r.Width, r.Height);
                g.ResetTransform();
            }
        }

        public static void DrawRectangleWithCrosshair(System.Drawing.Graphics g, Pen pen, PointF midPoint, int width, int height, float angle)
        {
            using (var rotationMatrix = new System.Drawing.Drawing2D.Matrix())
            {
                //Rotate the matrix.
                rotationMatrix.RotateAt(angle, midPoint);
                //Set the transform for the graphics object, draw and reset the transform for the next loop.
                g.Transform = rotationMatrix;
                // The rectangle is rebuilt around midPoint with rounded corners, e.g. midPoint
                // (50.5, 20) and width 11 give X = 45, while the crosshair keeps the exact
                // fractional centre.
                var r = new System.Drawing.Rectangle
                {
                    X = (int)Math.Round(midPoint.X - width / 2.0),
                    Y = (int)Math.Round(midPoint.Y - height / 2.0),
                    Width = width,
                    Height = height
                };
                g.DrawRectangle(pen, r);
                DrawCrosshair(g, pen, midPoint, width, height);
                g.ResetTransform();
            }
        }

        /// <summary>
        /// Circle is centred on the point; LL, UL, UR and LR draw an L whose corner sits on the
        /// point; the triangles point down or up.
        /// </summary>
        public enum Marker { Circle, LL, UL, UR, LR, SquareLarge, TriangleDown, TriangleUp };

        public static void MarkPointsOnBitmap(Image bitmap, IEnumerable<System.Drawing.Point> points, Brush brush, Marker marker = Marker.Circle, int size = 50)
        {
            // The pen is 2 pixels wide and uses the given brush; both it and the Graphics are
            // disposed after all points are drawn.
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            using (var pen = new Pen(brush, 2))
            {
                foreach (var p in points)
                {
                    // Only X > Width-1 and Y > Height-1 are rejected, and markers for points
                    // before the offending one are already drawn when the exception is thrown.
                    if (p.X > bitmap.Width - 1 || p.Y > bitmap.Height - 1)
                    {
                        throw new UtilsManagedException(string.Format(
                            "Point {0}, is beyond image (width = {1}, height = {2})",
                            p, bitmap.Width, bitmap.Height),
                            UtilsManagedApplicationErrors.BitmapAttemptToMarkPointBeyondImageSize);
                    }
                    switch (marker)
                    {
                        case Marker.Circle:
                            // size is the circle's diameter, e.g. size 50 at (100, 100) fits the
                            // 50×50 box starting at (75, 75).
                            graphics.DrawEllipse(pen, new System.Drawing.Rectangle
                            {
                                X = p.X - size / 2,
                                Y = p.Y - size / 2,
                                Width = size,
                                Height = size
                            });
                            break;
                        case Marker.LL:
                            graphics.DrawLines(pen, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point{ X=p.X+size, Y=p.Y },
                                new System.Drawing.Point{ X=p.X, Y=p.Y },
                                new System.Drawing.Point{ X=p.X, Y=p.Y-size }
                            });
                            break;
                        case Marker.UL:
                            graphics.DrawLines(pen, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point{ X=p.X, Y=p.Y+size },
                                new System.Drawing.Point{ X=p.X, Y=p.Y },
                                new System.Drawing.Point{ X=p.X+size, Y=p.Y }
                            });
                            break;
                        case Marker.UR:
                            graphics.DrawLines(pen, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point{ X=p.X-size, Y=p.Y },
                                new System.Drawing.Point{ X=p.X, Y=p.Y },
                                new System.Drawing.Point{ X=p.X, Y=p.Y+size }
                            });
                            break;
                        case Marker.LR:
                            graphics.DrawLines(pen, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point{ X=p.X, Y=p.Y-size },
                                new System.Drawing.Point{ X=p.X, Y=p.Y },
                                new System.Drawing.Point{ X=p.X-size, Y=p.Y }
                            });
                            break;
                        case Marker.SquareLarge:
                            // Here size is half the side, so the square spans 2·size around the
                            // point.
                            graphics.DrawRectangle(pen, p.X - size, p.Y - size, 2 * size, 2 * size);
                            break;
                        case Marker.TriangleDown:
                        case Marker.TriangleUp:
                            // tip flips the triangle: TriangleDown with size 50 at (100, 100) has
                            // its base at y = 50 from x = 50 to 150 and its apex at (100, 150).
                            int tip = marker == Marker.TriangleDown ? size : -size;
                            graphics.DrawPolygon(pen, new System.Drawing.Point[]
                            {
                                new System.Drawing.Point{ X=p.X-size, Y=p.Y-tip },
                                new System.Drawing.Point{ X=p.X+size, Y=p.Y-tip },
                                new System.Drawing.Point{ X=p.X, Y=p.Y+tip }
                            });
                            break;
                    }
                }
            }
        }

        public static void DrawBorder(System.Drawing.Graphics graphics, int bitmapWidth, int bitmapHeight, Pen pen)
        {
            System.Drawing.Point pUL = new System.Drawing.Point(0, 0);
            System.Drawing.Point pUR = new System.Drawing.Point(bitmapWidth, 0);
            System.Drawing.Point pLR = new System.Drawing.Point(bitmapWidth, bitmapHeight);
            System.Drawing.Point pLL = new System.Drawing.Point(0, bitmapHeight);
            // Draws the four edges clockwise, starting from the upper-left corner at (0, 0).
            graphics.DrawLine(pen, pUL, pUR);
            graphics.DrawLine(pen, pUR, pLR);
            graphics.DrawLine(pen, pLR, pLL);
            graphics.DrawLine(pen, pLL, pUL);
        }

        public static void DrawGrid(System.Drawing.Graphics graphics, int nCols, int nRows, float cellWidthInPixels, float cellHeightInPixels, int bitmapWidth, int bitmapHeight, Pen pen)
        {
            if (nCols != 0)
            {
                // nCols cells need nCols + 1 lines, including both edges, e.g. 4 columns of 25.5
                // px put lines at x = 0, 25.5, 51, 76.5 and 102.
                for (int i = 0; i <= nCols; ++i)
                {
                    var x = i * cellWidthInPixels;
                    var y = 0f;
                    var x2 = x;
                    var y2 = bitmapHeight;
                    graphics.DrawLine(pen, x, y, x2, y2);
                }
            }
            // Rows follow the same pattern with horizontal lines; a count of 0 draws nothing in
            // that direction.
            if (nRows != 0)
            {
                for (int i = 0; i <= nRows; ++i)
                {
                    var x = 0f;
                    var y = i * cellHeightInPixels;
                    var x2 = bitmapWidth;
                    var y2 = y;
                    graphics.DrawLine(pen, x, y, x2, y2);
                }
            }
        }

        public static System.Drawing.Rectangle FromRect(Rect rect)
        {
            // Each field is rounded on its own with halves going to even, e.g. X 2.5 becomes 2 and
            // 3.5 becomes 4.
            return new System.Drawing.Rectangle
            {
                X = (int)Math.Round(rect.X),
                Y = (int)Math.Round(rect.Y),
                Width = (int)Math.Round(rect.Width),
                Height = (int)Math.Round(rect.Height)
            };
        }

        public static System.Drawing.Rectangle ClipRectangle(double width, double height, System.Drawing.Rectangle rectangle)
        {
            // The casts truncate, e.g. a width of 99.9 becomes 99.
            return ClipRectangle((int)width, (int)height, rectangle);
        }
        public static System.Drawing.Rectangle ClipRectangle(int width, int height, System.Drawing.Rectangle rectangle)
        {
            // The limits for Width and Height are taken from the original X and Y, the room to the
            // right of and below the unclipped position.
            return new System.Drawing.Rectangle
            {
                X = Utils.clip(rectangle.X, 0, width),
                Y = Utils.clip(rectangle.Y, 0, height),
                Width = Utils.clip(rectangle.Width, 0, width - rectangle.X),
                Height = Utils.clip(rectangle.Height, 0, height - rectangle.Y)
            };
        }
    }
}
