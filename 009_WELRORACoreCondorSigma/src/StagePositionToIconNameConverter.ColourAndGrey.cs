/*
 * Maps a stage position to an icon file name, with one converter for colored icons and one for
 * grey icons. Both use the same mapping, and only the file names differ.
 */
using System.Windows.Data;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    [ValueConversion (typeof(StagePosition), typeof(string))]
    public class StagePositionToIconNameConverter
        : BaseStagePositionToIconNameConverter
    {
        /// <summary>
        /// Positions six and seven reuse the left and right camera icons, and every tool position
        /// or unlisted value falls back to the tool icon.
        /// </summary>
        public override string StagePositionToIconName(StagePosition stagePosition)
        {
            switch (stagePosition)
            {
                case StagePosition.CameraLeft:
                    return "cameraleft.png";
                case StagePosition.ToolUpInChangingPosition:
                    return "tool.png";
                case StagePosition.CameraRight:
                    return "cameraright.png";
                case StagePosition.CameraSix:
                    return "cameraleft.png";
                case StagePosition.CameraSeven:
                    return "cameraright.png";
                // ToolUpInOperationPosition, Retracted and any value not named above all fall
                // through to the tool icon.
                case StagePosition.ToolUpInOperationPosition:
                case StagePosition.Retracted:
                default:
                    return "tool.png";
            }
        }
    }


    [ValueConversion (typeof(StagePosition), typeof(string))]
    public class StagePositionToGreyIconNameConverter
        : BaseStagePositionToIconNameConverter
    {
        /// <summary>
        /// Same mapping as the colored converter, returning the grey variants, for example
        /// CameraSeven gives camerarightgray.png.
        /// </summary>
        public override string StagePositionToIconName(StagePosition stagePosition)
        {
            switch (stagePosition)
            {
                case StagePosition.CameraLeft:
                    return "cameraleftgray.png";
                case StagePosition.ToolUpInChangingPosition:
                    return "toolgray.png";
                case StagePosition.CameraRight:
                    return "camerarightgray.png";
                case StagePosition.CameraSix:
                    return "cameraleftgray.png";
                case StagePosition.CameraSeven:
                    return "camerarightgray.png";
                case StagePosition.ToolUpInOperationPosition:
                case StagePosition.Retracted:
                default:
                    return "toolgray.png";
            }
        }
    }
}
