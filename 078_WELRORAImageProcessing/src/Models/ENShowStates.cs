/*
 * Four display modes stored in a byte, with PictureMode as zero.
 */
namespace WELRORA.ImageProcessing.Models
{
    public enum ENShowStates : byte
    {
        PictureMode,
        ExecuteMode,
        AnalysisMode,
        ViewModelMode
    }
}
