/*
 * Judges a tool by how even the bottom of its region is across a band of columns. Analyze first
 * scans rows upward from the bottom of the image for the first row where the merged region covers
 * at least the required area. That row's leftmost and rightmost region columns become the band. It
 * then measures, for each band column, how far the lowest region pixel sits above the bottom edge.
 * The spread between the largest and smallest of these distances is compared with the allowed size
 * from the tool inspection UI. The verdict is drawn as text and kept in a field that
 * ToolInspectionAnalysisResult returns.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;

namespace WELRORA.ImageProcessing.Services.AnalysisServices
{
    public class ToolInspectionAnalysisService : IToolInspectionAnalysisService
    {
        private bool _toolInspectionOkay;
        public bool Analyze(ViewModelDrawingItems viewmodeldrawingitems, ImageProcessingData processdata)
        {
            // The result is reset so that every early return reports failure instead of the
            // previous outcome.
            _toolInspectionOkay = false;
            // These early returns add no drawing items.
            if (viewmodeldrawingitems == null || processdata == null)
                return _toolInspectionOkay;
            if (ImageProcessingEditorSingleton.Instance.ToolInspectionServiceUI == null)
                return _toolInspectionOkay;
            if (HalconHelperMethods.IsRegionEmptyCheck(processdata.GrabbedImage))
                return _toolInspectionOkay;
            if (processdata.InputRegion == null || HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
                return _toolInspectionOkay;

            (double requiredArea, double allowedSize) = ImageProcessingEditorSingleton.Instance.ToolInspectionServiceUI.GetParameters();
            HOperatorSetHelpers.GetImageSize(processdata.GrabbedImage, out double xActSize, out double yActSize);
            // The band defaults to the full width, so when no row reaches the required area, the
            // column scan covers columns 0 to width-1.
            int requiredAreaLineIndex = 0;
            int requiredAreaLineIndexEnd = (int)xActSize;
            using (HObject allRegsionUnion = HOperatorSetHelpers.Union1(processdata.InputRegion))
            {
                // Rows are scanned from yActSize down to 1. The first row whose region pixels are
                // at least requiredArea fixes the band and ends the scan.
                for (double putLineIndex = yActSize; putLineIndex > 0; putLineIndex--)
                {
                    using (HObject line = HOperatorSetHelpers.GenRegionLine(putLineIndex, 0, putLineIndex, xActSize))
                    {
                        using (HObject interLine = HOperatorSetHelpers.Intersection(allRegsionUnion, line))
                        {
                            if (!HalconHelperMethods.IsRegionEmptyCheck(interLine))
                            {
                                using (HObject allRegsionLineUnion = HOperatorSetHelpers.Union1(interLine))
                                {
                                    using (DisposableDictionary<string, HalconDotNet.HTuple> areaResults = HOperatorSetHelpers.AreaCenter(allRegsionLineUnion))
                                    {
                                        if (areaResults["area"].D >= requiredArea)
                                        {
                                            // The first output of DistancePr is the minimum
                                            // distance from the given point to the line's region
                                            // pixels. From (row, 0), it gives the leftmost region
                                            // column; from (row, width), it gives the width minus
                                            // the rightmost column. Example: with width 640 and
                                            // pixels from column 100 to 500, distance0 is 100 and
                                            // distanceMax is 140, so the band runs from 100 to
                                            // 500, with 500 excluded by the column loop.
                                            HOperatorSetHelpers.DistancePr(interLine, putLineIndex, 0, out double distance0, out double _);
                                            HOperatorSetHelpers.DistancePr(interLine, putLineIndex, xActSize, out double distanceMax, out _);
                                            requiredAreaLineIndex = (int)Math.Floor(distance0);
                                            requiredAreaLineIndexEnd = (int)Math.Ceiling(xActSize - distanceMax);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The band is drawn as a magenta outline over the full image height.
                using (HObject rect = HOperatorSetHelpers.GenRectangle1(0, requiredAreaLineIndex, yActSize, requiredAreaLineIndexEnd))
                {
                    viewmodeldrawingitems.DrawingItems.Add
                    (new HalconDrawingData
                    {
                        Color = ENColors.magenta,
                        HalconObject = rect.Clone(),
                        Mode = "margin"
                    });
                }
                List<double> valiableLines = new List<double>();

                // Each vertical line through a band column that meets the region adds its minimum
                // distance from the point (height, column), which is how far that column's lowest
                // region pixel sits above the bottom. Columns without region pixels are skipped.
                for (int staticLinesIndex = requiredAreaLineIndex; staticLinesIndex < requiredAreaLineIndexEnd; staticLinesIndex++)
                {
                    using (HObject line = HOperatorSetHelpers.GenRegionLine(0, staticLinesIndex, yActSize, staticLinesIndex))
                    {
                        using (HObject interLine = HOperatorSetHelpers.Intersection(allRegsionUnion, line))
                        {
                            if (!HalconHelperMethods.IsRegionEmptyCheck(interLine))
                            {
                                HOperatorSetHelpers.DistancePr(interLine, yActSize, staticLinesIndex, out double distanceMin, out double _);
                                valiableLines.Add(distanceMin);
                            }
                        }
                    }
                }

                if (valiableLines.Count > 0)
                {
                    double minDistance = valiableLines.Min();
                    // The spread between the largest and smallest distance is what gets compared.
                    // For example, distances of 3, 5 and 8 give 5, which passes with an
                    // allowedSize of 6 and fails with 4.
                    double ROIDif = valiableLines.Max() - valiableLines.Min();
                    // A spread equal to allowedSize still counts as OK.
                    if (ROIDif <= allowedSize)
                    {
                        viewmodeldrawingitems.TextItems.Add
                        (new HalconTextData
                        {
                            Color = ENColors.green,
                            Row = yActSize / 2,
                            Column = xActSize / 4,
                            Text = $"Tool OK, {ROIDif} [pixels] <= {allowedSize} [pixels] allowed range"
                        });
                        _toolInspectionOkay = true;
                        return _toolInspectionOkay;
                    }
                    else
                    {
                        viewmodeldrawingitems.TextItems.Add
                        (new HalconTextData
                        {
                            Color = ENColors.red,
                            Row = yActSize / 2,
                            Column = xActSize / 4,
                            Text = $"Tool not OK, {ROIDif} [pixels] > {allowedSize} [pixels] allowed range"
                        });
                        return _toolInspectionOkay;
                    }
                }
            }

            // This is reached only when no band column met the region, including the case of an
            // empty band.
            viewmodeldrawingitems.TextItems.Add
            (new HalconTextData
            {
                Color = ENColors.red,
                Row = yActSize / 2,
                Column = xActSize / 2,
                Text = $"Tool not OK"
            });

            return _toolInspectionOkay;
        }
        /// <summary>
        /// Returns the outcome of the most recent Analyze call.
        /// </summary>
        public bool ToolInspectionAnalysisResult()
        {
            return _toolInspectionOkay;
        }
    }
}
