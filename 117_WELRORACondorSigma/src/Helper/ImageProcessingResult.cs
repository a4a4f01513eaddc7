/*
 * Groups edited program bytes, a stage position and camera parameter bytes into one mutable
 * result.
 */
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.Helper
{
    public class ImageProcessingResult
    {
        public byte[] EditedProgram { get; set; }
        public StagePosition StagePosition { get; set; }
        public byte[] CameraParameters { get; set; }
    }
}
