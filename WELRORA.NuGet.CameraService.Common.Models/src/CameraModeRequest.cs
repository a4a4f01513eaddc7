namespace WELRORA.NuGet.CameraService.Common.Models
{
    /// <summary>
    /// One requester's wish for a camera mode and image format. Requesters are told apart by
    /// their hash code.
    /// </summary>
    public class CameraModeRequest
    {
        public CameraModeRequest(int requesterHashCode, string requesterName, CameraMode mode, ImageFormatType imageFormat)
        {
            RequesterHashCode = requesterHashCode;
            RequesterName = requesterName;
            Mode = mode;
            ImageFormat = imageFormat;
        }

        public int RequesterHashCode { get; }
        public string RequesterName { get; }
        public CameraMode Mode { get; set; }
        public ImageFormatType ImageFormat { get; set; }

        public override string ToString()
        {
            return $"{RequesterName}({RequesterHashCode}): {Mode} {ImageFormat}";
        }
    }
}
