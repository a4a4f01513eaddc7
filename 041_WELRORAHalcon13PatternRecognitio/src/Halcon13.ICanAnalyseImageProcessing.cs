/*
 * Contract for an analysis step that measures processed image data in a HALCON window and returns
 * midpoint and angle, plus its default result file path.
 */
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon13.PatternRecognition.Services;

namespace WELRORA.Halcon13.PatternRecognition
{
    public interface ICanAnalyseImageProcessing : IIndependentCanAnalyze
    {
        void  Analysis(HalconViewAreaDrawService service, IImageProcessingData procData, double pixelwidth, double pixelheight, HalconDotNet.HWindow halconWindow, out double xMidPoint, out double yMidPoint, out double hookAngle);
        string GetDefaultResultFilePath();
    }
}
