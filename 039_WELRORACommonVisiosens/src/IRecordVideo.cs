using System.Drawing.Imaging;

namespace WELRORA.CommonVisiosens
{
    /// <summary>
    /// Records the frames of a camera stream to a video file: StartRecording opens the file,
    /// AddFrame appends one frame of raw pixel data in the given format, StopRecording closes it.
    /// </summary>
    public interface IRecordVideo
    {
        void StartRecording(string path, int frameRate, int width, int height, PixelFormat pixelFormat);
        void AddFrame(byte[] data);
        void StopRecording();
    }
}
