/*
 * Auto-grading of images. One method creates or edits a grading program held as bytes and returns
 * a stage position and camera settings. The other computes the result exposed by the nullable
 * Percentage.
 */
namespace WELRORA.SigmaInterfaces
{
    public interface ICanAutoGrade
    {
        void CreateOrEditImageProcessForGrading(byte[] currentProgram, out byte[] editedProgram, out StagePosition stagePosition,  out byte[] cameraParameters);
        /// <summary>
        /// Takes the same kinds of values that CreateOrEditImageProcessForGrading hands back:
        /// program bytes, a stage position and camera settings.
        /// </summary>
        void GetAutoGradingPercentage(byte[] currentProgram, StagePosition? stagePosition, byte[] camerasettings);
        byte? Percentage { get; }

    }
}
