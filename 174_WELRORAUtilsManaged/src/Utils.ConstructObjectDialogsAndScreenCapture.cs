using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WELRORA.UtilsManaged
{
    public static partial class Utils
    {
        /// <summary>
        /// Creates an object of the type with its parameterless constructor, also a non-public
        /// one. A type without such a constructor throws GetConstructorException.
        /// </summary>
        public static object ConstructObject(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor == null)
            {
                throw new GetConstructorException(string.Format("Type '{0}' has no parameterless constructor", type.FullName));
            }
            return constructor.Invoke(null);
        }

        /// <summary>
        /// An open-file dialog titled title, starting in initialDirectory (null: last used);
        /// returns the chosen path or null when cancelled.
        /// </summary>
        public static string GetFilePathDialog(string title, string initialDirectory, string filter)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = title ?? string.Empty,
                Filter = filter,
                CheckFileExists = true,
            };
            if (!string.IsNullOrEmpty(initialDirectory))
            {
                dialog.InitialDirectory = initialDirectory;
            }
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// A folder dialog owned by the window; returns the chosen folder or null when cancelled.
        /// </summary>
        public static string FolderBrowserDialog(Window owner)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result;
                if (owner != null)
                {
                    var ownerHandle = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
                    result = dialog.ShowDialog(new Win32WindowWrapper(ownerHandle));
                }
                else
                {
                    result = dialog.ShowDialog();
                }
                return result == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private sealed class Win32WindowWrapper : System.Windows.Forms.IWin32Window
        {
            public Win32WindowWrapper(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }

        /// <summary>
        /// Renders the visual as it is on screen into a bitmap with the given resolution (96 dpi is
        /// one pixel per device-independent unit); with whiteBackground transparent parts become
        /// white. Returns null for a visual without size.
        /// </summary>
        public static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY, bool whiteBackground)
        {
            if (target == null)
            {
                return null;
            }
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return null;
            }
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(bounds.Width * dpiX / 96.0), (int)Math.Ceiling(bounds.Height * dpiY / 96.0), dpiX, dpiY, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                if (whiteBackground)
                {
                    context.DrawRectangle(Brushes.White, null, new Rect(new Point(), bounds.Size));
                }
                context.DrawRectangle(new VisualBrush(target), null, new Rect(new Point(), bounds.Size));
            }
            bitmap.Render(drawingVisual);
            return bitmap;
        }

        /// <summary>
        /// Saves the image encoded as the file extension says, with the quality (1..100) used by
        /// lossy formats.
        /// </summary>
        public static void SaveBitmapSource(string fileName, BitmapSource bitmapSource, int quality)
        {
            BitmapEncoder encoder = ExtensionToBitmapEncoder(System.IO.Path.GetExtension(fileName), quality);
            if (encoder == null)
            {
                throw new ImageExtensionNotSupportedException(string.Format("Cannot save '{0}': unknown image extension", fileName));
            }
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            using (var stream = System.IO.File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
