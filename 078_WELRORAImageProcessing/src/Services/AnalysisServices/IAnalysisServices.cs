using System.Collections.Generic;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Services.AnalysisServices
{
    /// <summary>
    /// Evaluates the result of an image processing program (the processing data and the drawing
    /// items of the run); true when the analysis found what it looks for.
    /// </summary>
    public interface IAnalysisService
    {
        bool Analyze(ViewModelDrawingItems viewmodeldrawingitems, ImageProcessingData processdata);
    }

    public interface IAOIAnalysisSerivce : IAnalysisService
    {
        bool Percentage { get; set; }
        IList<IImageMeasurementToolkitData> GetAnalysysResults();
    }

    public interface IFiducialRecognitionAnalysis : IAnalysisService
    {
        (double xPixel, double yPixel, double hookAngle) GetAnalysisResults();
    }

    /// <summary>Offset of the found object from the image centre in pixels (x, y) and its angle; NaN when nothing was found.</summary>
    public interface IWireDetectionAnalysis : IAnalysisService
    {
        (double xPixel, double yPixel, double angle)? GetAnalysisResults();
    }

    public interface IScannedTextAnalysisService : IAnalysisService
    {
        List<string> TextElements { get; }
        string GetAnalysisResults();
    }

    public interface IToolInspectionAnalysisService : IAnalysisService
    {
        bool ToolInspectionAnalysisResult();
    }
}
