/*
 * Records a short video with RecordVideo through its IRecordVideo interface and checks the written
 * bytes directly: the RIFF header and size, the AVI frame count, the first frame chunk's size and
 * row layout, and the idx1 index length. A second test checks that an unsupported pixel format is
 * rejected and no file is left behind. IndexOf returns the offset of the first occurrence of a
 * four-character code, which is how the chunks are located.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using WELRORA.CommonVisiosens;
using WELRORA.VideoRecorder;
using Xunit;

namespace WELRORA.VideoRecorder.Tests
{
    public class RecordVideoTests
    {
        /// <summary>
        /// The vEye camera records its stream: two 2 x 2 BGR frames become an AVI with a frame
        /// count of 2, an index of two key frames, and rows stored bottom-up, padded to 4 bytes.
        /// </summary>
        [Fact]
        public void StreamFramesAreRecordedAsAnUncompressedAvi()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            try
            {
                IRecordVideo recorder = new RecordVideo();
                recorder.StartRecording(path, 10, 2, 2, PixelFormat.Format24bppRgb);
                byte[] top = { 1, 2, 3, 4, 5, 6 };
                byte[] bottom = { 7, 8, 9, 10, 11, 12 };
                byte[] frame = new byte[12];
                top.CopyTo(frame, 0);
                bottom.CopyTo(frame, 6);
                recorder.AddFrame(frame);
                recorder.AddFrame(frame);
                recorder.StopRecording();

                byte[] avi = File.ReadAllBytes(path);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                // The RIFF size field leaves out its own 8 bytes of "RIFF" tag and size.
                Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
                Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                Assert.Equal(2, BitConverter.ToInt32(avi, 48)); // avih total frames

                // The first "00db" is taken as the first frame chunk; its size follows the 4-byte
                // tag and its data starts 8 bytes in.
                int chunk = IndexOf(avi, "00db");
                Assert.Equal(16, BitConverter.ToInt32(avi, chunk + 4)); // 2 rows of 8 bytes
                Assert.Equal(new byte[] { 7, 8, 9, 10, 11, 12, 0, 0, 1, 2, 3, 4, 5, 6, 0, 0 },
                    new ArraySegment<byte>(avi, chunk + 8, 16));

                int idx1 = IndexOf(avi, "idx1");
                // Two index entries of 16 bytes each give 32.
                Assert.Equal(32, BitConverter.ToInt32(avi, idx1 + 4));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OnlyTwentyFourAndThirtyTwoBitFramesAreRecorded()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi");
            Assert.Throws<NotSupportedException>(() =>
                new RecordVideo().StartRecording(path, 10, 2, 2, PixelFormat.Format8bppIndexed));
            // Rejecting the format must happen before the file would be created.
            Assert.False(File.Exists(path));
        }

        internal static int IndexOf(byte[] data, string fourCC)
        {
            byte[] pattern = Encoding.ASCII.GetBytes(fourCC);
            // The condition i + 4 <= Length keeps all four compared bytes inside the array; -1
            // means the code was not found.
            for (int i = 0; i + 4 <= data.Length; i++)
            {
                if (data[i] == pattern[0] && data[i + 1] == pattern[1] && data[i + 2] == pattern[2] && data[i + 3] == pattern[3])
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
