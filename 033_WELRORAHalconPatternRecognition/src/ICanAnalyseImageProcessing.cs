/*
 * Declares the contract for an analysis step that draws into a HALCON window using the draw
 * service and processing data, and returns an x and y midpoint and an angle.
 */
using WELRORA.Halcon.VersionIndependent;
using HOperatorSet = HalconDotNet.HOperatorSet;
using HTuple = HalconDotNet.HTuple;
using HWindow = HalconDotNet.HWindow;

namespace WELRORA.Halcon.PatternRecognition
{
    public interface ICanAnalyseImageProcessing : IIndependentCanAnalyze
    {
        void Analysis(Services.HalconViewAreaDrawService service, IImageProcessingData procData, double pixelwidth, double pixelheight, HWindow halconWindow, out double xMidPoint, out double yMidPoint, out double hookAngle);
        string GetDefaultResultFilePath();
    }
}
