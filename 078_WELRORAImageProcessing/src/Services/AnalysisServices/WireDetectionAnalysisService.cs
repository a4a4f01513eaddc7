using System;
using HalconDotNet;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Services.AnalysisServices
{
    /// <summary>
    /// Locates the wire (the region the program ends with): its centre as an offset from the image
    /// centre in pixels (x to the right, y down) and the angle of its smallest enclosing rectangle
    /// in degrees. All three are NaN until a run finds a region; the automation treats NaN as "not
    /// found".
    /// </summary>
    public class WireDetectionAnalysisService : IWireDetectionAnalysis
    {
        private double _xPixel = double.NaN;
        private double _yPixel = double.NaN;
        private double _angle = double.NaN;

        public (double xPixel, double yPixel, double angle)? GetAnalysisResults()
        {
            return (_xPixel, _yPixel, _angle);
        }

        public bool Analyze(ViewModelDrawingItems viewmodeldrawingitems, ImageProcessingData processdata)
        {
            _xPixel = double.NaN;
            _yPixel = double.NaN;
            _angle = double.NaN;
            if (processdata == null) return false;

            if (processdata.InputRegion == null || HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
            {
                Utils.ReportProgress("Wire not detected, region is empty.");
                return false;
            }

            HOperatorSetHelpers.GetImageSize(processdata.GrabbedImage, out double width, out double height);
            using (HObject union = HOperatorSetHelpers.Union1(processdata.InputRegion))
            using (DisposableDictionary<string, HTuple> rectangle = HOperatorSetHelpers.SmallestRectangle2(union))
            {
                if (rectangle == null
                    || !rectangle.TryGetValue("row", out HTuple row) || !rectangle.TryGetValue("column", out HTuple column)
                    || !rectangle.TryGetValue("phi", out HTuple phi) || row.Length == 0)
                {
                    Utils.ReportProgress("Wire not detected.");
                    return false;
                }

                _xPixel = column.D - width / 2.0;
                _yPixel = row.D - height / 2.0;
                _angle = SiUnitsBase.DegreesFromRadians(phi.D);
            }
            return true;
        }
    }
}
