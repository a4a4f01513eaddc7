/*
 * Declares async grading: it creates or edits an image process from program bytes, computes a
 * percentage for an optional stage position and camera settings, and exposes that percentage.
 */
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CondorSigma.Helper;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
    public interface ICanAutoGrade
    {
        Task<ImageProcessingResult> CreateOrEditImageProcessForGradingAsync(byte[] currentProgram);

        /// <summary>
        /// Returns a plain Task; the resulting value is read afterwards through Percentage.
        /// </summary>
        Task GetAutoGradingPercentageAsync(byte[] currentProgram, StagePosition? stagePosition, byte[] camerasettings);

        byte? Percentage { get; }
    }
}
