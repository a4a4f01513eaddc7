// Stand-in for the IDS peak image library (ids_peak_ipl_dotnet.dll, namespace peak.ipl), with
// only the members this program calls. No camera delivers buffers here, so no image is ever
// converted: turning a buffer into an image reports that there is no device.
using System;
using peak.core;

namespace peak.ipl
{
    public enum PixelFormatName
    {
        BGRa8,
    }

    public class PixelFormat
    {
        public PixelFormat(PixelFormatName name)
        {
            Name = name;
        }

        public PixelFormatName Name { get; }

        /// <summary>
        /// Bytes taken by the given number of pixels; BGRa8 has four bytes per pixel.
        /// </summary>
        public ulong CalculateStorageSizeOfPixels(ulong numberOfPixels) => numberOfPixels * 4;

        public static explicit operator PixelFormat(PixelFormatName name) => new PixelFormat(name);
    }

    public class Image : IDisposable
    {
        public ulong Width() => 0;
        public ulong Height() => 0;
        public PixelFormat PixelFormat() => new PixelFormat(PixelFormatName.BGRa8);
        public IntPtr Data() => IntPtr.Zero;
        public void Dispose() { }
    }

    public class ImageConverter : IDisposable
    {
        public void PreAllocateConversion(PixelFormat source, PixelFormat target, uint width, uint height) { }
        public Image Convert(Image image, PixelFormat target) => image;
        public void Dispose() { }
    }

    public static class ids_peak_ipl_extension
    {
        public static Image BufferToImage(peak.core.Buffer buffer) => throw new InvalidOperationException("No IDS peak device.");
    }
}
