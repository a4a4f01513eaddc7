/*
 * Two icon-name mappings for stage positions, one giving colored icons and one giving grey
 * variants; the base converter adds the resource folder to the returned name.
 */
using System.Windows.Data;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CoreCondorSigma
{
    [ValueConversion(typeof(StagePosition), typeof(string))]
    public class StagePositionToIconNameConverter : BaseStagePositionToIconNameConverter
    {
        public override string StagePositionToIconName(StagePosition stagePosition)
        {
            // Calibration and fly positions share camera icons by side: Calibration1 and Fly1 use
            // the left camera, Calibration2 and Fly2 the right. Tool and any other position get
            // the tool icon.
            switch (stagePosition)
            {
                case StagePosition.Calibration1:
                    return ("cameraleft.png");

                case StagePosition.Tool:
                    return ("tool.png");

                case StagePosition.Calibration2:
					return ("cameraright.png");

                case StagePosition.Fly1:
                    return ("cameraleft.png");

                case StagePosition.Fly2:
                    return ("cameraright.png");

                default:
                    return ("tool.png");
            }
        }
    }

    [ValueConversion(typeof(StagePosition), typeof(string))]
    public class StagePositionToGreyIconNameConverter : BaseStagePositionToIconNameConverter
    {
        public override string StagePositionToIconName(StagePosition stagePosition)
        {
            // Same mapping as the colored converter with "gray" added to each file name, so both
            // icon sets must keep matching names.
            switch (stagePosition)
            {
                case StagePosition.Calibration1:
                    return ("cameraleftgray.png");

                case StagePosition.Tool:
                    return ("toolgray.png");

                case StagePosition.Calibration2:
					return ("camerarightgray.png");

                case StagePosition.Fly1:
                    return ("cameraleftgray.png");

                case StagePosition.Fly2:
                    return ("camerarightgray.png");

                default:
                    return ("toolgray.png");
            }
        }
    }
}
