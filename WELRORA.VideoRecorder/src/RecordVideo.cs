/*
 * Writes an uncompressed AVI file in three steps that share one open writer. StartRecording writes
 * the RIFF and hdrl headers and opens the movi list, leaving zeroed size and count fields whose
 * stream positions it remembers. AddFrame appends each frame as a chunk and records where it went.
 * StopRecording writes the idx1 index from those records, fills in the remembered fields and
 * closes the file. AddFrame throws unless StartRecording came first, and StopRecording does
 * nothing without it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using WELRORA.CommonVisiosens;

namespace WELRORA.VideoRecorder
{
    /// <summary>
    /// Records camera frames into an uncompressed AVI file (one 24- or 32-bit DIB stream). The
    /// frames come as raw pixel rows, top row first; AVI stores them bottom row first, each row
    /// padded to four bytes. The header counts and the index are written by StopRecording.
    /// </summary>
    public class RecordVideo : IRecordVideo
    {
        /// <summary>
        /// AVIF_HASINDEX in the main header tells readers that an idx1 chunk follows the movi list.
        /// </summary>
        private const int AviFlagHasIndex = 0x10;
        /// <summary>
        /// Every frame is uncompressed, so every index entry is marked as a key frame.
        /// </summary>
        private const int IndexFlagKeyFrame = 0x10;

        private BinaryWriter writer;
        private int width;
        private int height;
        private int bytesPerPixel;
        private int paddedRowSize;
        /// <summary>
        /// These positions point at zeroed fields that StopRecording overwrites once the totals are
        /// known.
        /// </summary>
        private long riffSizePosition;
        private long totalFramesPosition;
        private long lengthPosition;
        private long moviSizePosition;
        /// <summary>
        /// Points at the "movi" FourCC, the base for the movi list size and for every idx1 offset.
        /// </summary>
        private long moviStart;
        /// <summary>
        /// One entry per frame: Key is the chunk offset from moviStart, Value the chunk's data
        /// size.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> index = new List<KeyValuePair<int, int>>();

        public void StartRecording(string path, int frameRate, int width, int height, PixelFormat pixelFormat)
        {
            int bitsPerPixel = Image.GetPixelFormatSize(pixelFormat);
            if (bitsPerPixel != 24 && bitsPerPixel != 32)
            {
                throw new NotSupportedException($"Recording video in pixel format {pixelFormat} is not supported");
            }
            // frameRate divides the microsecond count below, so zero or negative is refused before
            // the file is created.
            if (frameRate <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(frameRate));
            }

            this.width = width;
            this.height = height;
            bytesPerPixel = bitsPerPixel / 8;
            // Rounds each row up to a multiple of four bytes; e.g. width 641 at 3 bytes gives 1923
            // bytes, padded to 1924.
            paddedRowSize = (width * bytesPerPixel + 3) & ~3;
            int frameSize = paddedRowSize * height;
            // Clears old entries so a second recording on the same instance does not index the
            // first one's frames.
            index.Clear();

            writer = new BinaryWriter(File.Create(path));
            WriteFourCC("RIFF");
            // Patched at the end with the file length minus the 8 bytes of "RIFF" and this field.
            riffSizePosition = writer.BaseStream.Position;
            writer.Write(0);
            WriteFourCC("AVI ");

            WriteFourCC("LIST");
            // 192 bytes: "hdrl", the 64-byte avih chunk, then the strl list with its 8-byte
            // header; it must match the bytes written below.
            writer.Write(4 + 8 + 56 + 8 + 4 + 8 + 56 + 8 + 40);
            WriteFourCC("hdrl");
            WriteFourCC("avih");
            writer.Write(56);
            // Integer division, so 30 fps gives 33333.
            writer.Write(1000000 / frameRate);      // microseconds per frame
            writer.Write(frameSize * frameRate);    // max bytes per second
            writer.Write(0);                        // padding granularity
            writer.Write(AviFlagHasIndex);
            totalFramesPosition = writer.BaseStream.Position;
            writer.Write(0);                        // total frames
            writer.Write(0);                        // initial frames
            writer.Write(1);                        // streams
            writer.Write(frameSize);                // suggested buffer size
            writer.Write(width);
            writer.Write(height);
            writer.Write(new byte[16]);             // reserved

            WriteFourCC("LIST");
            // 116 bytes: "strl", the 64-byte strh chunk and the 48-byte strf chunk.
            writer.Write(4 + 8 + 56 + 8 + 40);
            WriteFourCC("strl");
            WriteFourCC("strh");
            writer.Write(56);
            WriteFourCC("vids");
            WriteFourCC("DIB ");
            writer.Write(0);                        // flags
            writer.Write((short)0);                 // priority
            writer.Write((short)0);                 // language
            writer.Write(0);                        // initial frames
            writer.Write(1);                        // scale
            writer.Write(frameRate);                // rate: frames per second = rate / scale
            writer.Write(0);                        // start
            lengthPosition = writer.BaseStream.Position;
            writer.Write(0);                        // length in frames
            writer.Write(frameSize);                // suggested buffer size
            writer.Write(-1);                       // quality: default
            writer.Write(0);                        // sample size: varies
            // Frame rectangle as left, top, right, bottom shorts.
            writer.Write((short)0);
            writer.Write((short)0);
            writer.Write((short)width);
            writer.Write((short)height);

            WriteFourCC("strf");
            writer.Write(40);
            writer.Write(40);                       // BITMAPINFOHEADER size
            writer.Write(width);
            writer.Write(height);                   // positive: rows bottom-up
            writer.Write((short)1);                 // planes
            writer.Write((short)bitsPerPixel);
            writer.Write(0);                        // BI_RGB, uncompressed
            writer.Write(frameSize);
            // Resolution and colour counts, all zero.
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);

            WriteFourCC("LIST");
            moviSizePosition = writer.BaseStream.Position;
            writer.Write(0);
            // Taken after the size field, so the patched movi size counts from "movi" onward.
            moviStart = writer.BaseStream.Position;
            WriteFourCC("movi");
        }

        public void AddFrame(byte[] data)
        {
            if (writer == null)
            {
                throw new InvalidOperationException("Recording has not been started");
            }
            // Input rows are packed with no padding; bytes beyond width × height × bytesPerPixel
            // are ignored.
            int rowSize = width * bytesPerPixel;
            if (data.Length < rowSize * height)
            {
                throw new ArgumentException($"A frame of {width} x {height} needs {rowSize * height} bytes, got {data.Length}", nameof(data));
            }

            // Taken before the chunk header, so the index entry points at this chunk's "00db".
            int offset = (int)(writer.BaseStream.Position - moviStart);
            int frameSize = paddedRowSize * height;
            WriteFourCC("00db");
            writer.Write(frameSize);
            // Between 0 and 3 zero bytes that bring each row up to paddedRowSize.
            var padding = new byte[paddedRowSize - rowSize];
            // The last input row is written first, because the header's positive height declares
            // bottom-up rows.
            for (int row = height - 1; row >= 0; row--)
            {
                writer.Write(data, row * rowSize, rowSize);
                writer.Write(padding);
            }
            index.Add(new KeyValuePair<int, int>(offset, frameSize));
        }

        public void StopRecording()
        {
            // A second call, or a call without StartRecording, returns without writing.
            if (writer == null)
            {
                return;
            }
            // Taken before idx1, so the movi size excludes the index; e.g. one 640×480 24-bit
            // frame gives 4 + 8 + 921600 = 921612.
            long moviEnd = writer.BaseStream.Position;

            WriteFourCC("idx1");
            // Each entry is 16 bytes: FourCC, flags, offset and size.
            writer.Write(index.Count * 16);
            foreach (var entry in index)
            {
                WriteFourCC("00db");
                writer.Write(IndexFlagKeyFrame);
                writer.Write(entry.Key);
                writer.Write(entry.Value);
            }
            long end = writer.BaseStream.Position;

            Patch(riffSizePosition, (int)(end - 8));
            Patch(moviSizePosition, (int)(moviEnd - moviStart));
            Patch(totalFramesPosition, index.Count);
            Patch(lengthPosition, index.Count);

            // With writer null, AddFrame throws and StopRecording returns until the next
            // StartRecording.
            writer.Dispose();
            writer = null;
        }

        /// <summary>
        /// Leaves the stream at the patched field, so it is only called after everything else has
        /// been written.
        /// </summary>
        private void Patch(long position, int value)
        {
            writer.BaseStream.Position = position;
            writer.Write(value);
        }

        /// <summary>
        /// BinaryWriter writes the raw bytes with no length prefix; callers pass four-character
        /// codes.
        /// </summary>
        private void WriteFourCC(string fourCC)
        {
            writer.Write(Encoding.ASCII.GetBytes(fourCC));
        }
    }
}
