/*
 * Contract for an image-processing component that shows or hides a monitor and runs an AOI
 * analysis script over a picture file. It also opens an editor that takes a script and returns one
 * as bytes, and reports image paths.
 */
namespace WELRORA.SigmaInterfaces
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    public interface IAOIImageprocessingInterface
    {
        bool ImageProcessingMonitorShown();
        void ImageProcessingMonitor(bool show);
        void SetImageProcessingMonitorTitle(string monitortitle);
        IList<IImageMeasurementToolkitData> ExecuteAOIAnalyse(string PicturePathFileName, byte[] script, bool DeterminePercentage);
        byte[] OpenAOIMeasurementsEditor(string ImageFilename, byte[] script);
        string GetHalconResultImagePath();
        string GetHalconImagePath();
    }

}
