/*
 * Measures the objects inside an area of interest and hands the results back ordered by
 * rotation-corrected position. With Percentage set, Analyze splits the first remembered region
 * into connected pieces. For each piece it records what share of its area lies inside the second
 * remembered region, plus its width and height. Without Percentage, it copies the measurements
 * already held in the processing data. Analyze also stores the whole first region's orientation
 * and center in fields. GetAnalysysResults reads those fields and the list Analyze built, so
 * Analyze must run first.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Services.AnalysisServices
{
    /// <summary>
    /// Results live in instance fields between the two calls, so one instance holds only the most
    /// recent analysis.
    /// </summary>
    public class AOIAnalysisService : IAOIAnalysisSerivce, IAnalysisService
    {
        /// <summary>
        /// Replaced on every Analyze call; before the first call it is null, and GetAnalysysResults
        /// then returns an empty list.
        /// </summary>
        List<MeasurementData> measurements;

        /// <summary>
        /// Orientation (phi) and center row/column of the first region's enclosing rectangle, used
        /// as the pivot for sorting. They change only in percentage mode when that region is
        /// non-empty; otherwise they keep earlier values, or zero.
        /// </summary>
        double angle, cr, cc;

        /// <summary>
        /// Selects the mode: true computes coverage measurements, false passes the stored
        /// measurements through.
        /// </summary>
        public bool Percentage { get; set; }

        /// <summary>
        /// Returns false only in percentage mode when fewer than two remembered regions exist;
        /// every other path returns true, even if no measurements were produced.
        /// </summary>
        public bool Analyze(ViewModelDrawingItems viewmodeldrawingitems, ImageProcessingData processdata)
        {
            // A fresh list drops the previous call's results, including when this call returns
            // false.
            measurements = new List<MeasurementData>();
            var recRegions = processdata.RememberedRegions;

            if (Percentage)
            {
                // Index 0 is the region to measure and index 1 is the coverage reference, so both
                // must be present.
                if (recRegions == null || recRegions.Count < 2)
                {
                    return false;
                }

                // The remembered region stays owned by the processing data, so it is not disposed
                // here.
                var measRegion = recRegions[0]?.Region;
                {
                    List<HObject> Shapes = new List<HObject>();
                    // An empty measure region produces no measurements but still returns true.
                    if (!HalconHelperMethods.IsRegionEmptyCheck(measRegion))
                    {
                        // Converting to a rotated rectangle first and then taking its smallest
                        // rectangle gives one orientation and center for the whole region. The
                        // fields are assigned only when all three values come back.
                        using (var rect1 = HOperatorSetHelpers.ShapeTrans(measRegion, ENShapeTypes.rectangle2.ToString()))
                        using (var rect2 = HOperatorSetHelpers.SmallestRectangle2(rect1))
                        {
                            if (rect2.TryGetValue("row", out var r) && rect2.TryGetValue("column", out var c) && rect2.TryGetValue("phi", out var p))
                            {
                                angle = p.D;
                                cr = r.D;
                                cc = c.D;
                            }
                        }
                        
                        // Each connected component becomes a separate object to measure.
                        using (var connected = HOperatorSetHelpers.Connection(measRegion))
                        {
                            if (!HalconHelperMethods.IsRegionEmptyCheck(connected))
                            {
                                using (var objectCount = HOperatorSetHelpers.CountObj(connected))
                                {
                                    // HALCON object indices start at 1, so the loop runs from 1
                                    // through the count inclusive.
                                    for (var i = 1; i <= objectCount; i++)
                                    {
                                        var shape = HOperatorSetHelpers.SelectObj(connected, i);
                                        if (!HalconHelperMethods.IsRegionEmptyCheck(shape))
                                        {
                                            // Shapes collected here are created by this method and
                                            // disposed near the end of this block.
                                            Shapes.Add(shape);
                                        }
                                    }
                                }
                            }
                        }

                        var count = Shapes.Count;
                        if (count > 0)
                        {
                            // Arrays default to zero, so a shape whose values could not be read
                            // still reports zeros below.
                            var percentageVals = new double[count];
                            var areaVals = new double[count + 1];
                            var rowVals = new double[count];
                            var colVals = new double[count];
                            var widthVals = new double[count];
                            var heightVals = new double[count];
                            var refAreas = new double[count];

                            // An empty reference region skips all measuring, leaving the list
                            // empty while the method still returns true.
                            var computeRegion = recRegions[1]?.Region;
                            {
                                 if (!HalconHelperMethods.IsRegionEmptyCheck(computeRegion))
                                 {
                                    // Merging the reference region into one region lets each
                                    // intersection measure overlap with all of its parts at once.
                                    using (var computeRegionUnion = HOperatorSetHelpers.Union1(computeRegion))
                                    {
                                        if (!HalconHelperMethods.IsRegionEmptyCheck(computeRegionUnion))
                                        {
                                            for (var i = 0; i < count; i++)
                                            {
                                                var shape = Shapes[i];
                                                using (var areaCenter = HOperatorSetHelpers.AreaCenter(shape))
                                                {
                                                    if (areaCenter.TryGetValue("area", out var a) &&
                                                        areaCenter.TryGetValue("row", out var r) &&
                                                        areaCenter.TryGetValue("column", out var c))
                                                    {
                                                        using (var smallectRectangle2 = HOperatorSetHelpers.SmallestRectangle2(shape))
                                                        {
                                                            if (smallectRectangle2.TryGetValue("row", out var objr) &&
                                                                smallectRectangle2.TryGetValue("column", out var objc) &&
                                                                smallectRectangle2.TryGetValue("phi", out var objp) &&
                                                                smallectRectangle2.TryGetValue("length1", out var objwidth) &&
                                                                smallectRectangle2.TryGetValue("length2", out var objheight))
                                                                {
                                                                    // The reported row and column come from the shape's
                                                                    // area center, not from the rectangle's center.
                                                                    refAreas[i] = a.D;
                                                                    rowVals[i] = r.D;
                                                                    colVals[i] = c.D;
                                                                    // HALCON's smallest rectangle gives half-lengths, so
                                                                    // they are doubled: length1 = 12.5 gives a width of
                                                                    // 25.
                                                                    heightVals[i] = 2 * objheight.D;
                                                                    widthVals[i] = 2 * objwidth.D;
                                                                
                                                                    // The intersection is unioned into one region so
                                                                    // AreaCenter returns a single total area.
                                                                    using (var intersectRegion = HOperatorSetHelpers.Intersection(shape, computeRegionUnion))
                                                                    using (var intersectRegionUnion = HOperatorSetHelpers.Union1(intersectRegion))
                                                                    using (var intersectionAreaCenter = HOperatorSetHelpers.AreaCenter(intersectRegionUnion))
                                                                    {
                                                                        if (intersectionAreaCenter.TryGetValue("area", out var ia) &&
                                                                            intersectionAreaCenter.TryGetValue("row", out var ir) &&
                                                                            intersectionAreaCenter.TryGetValue("column", out var ic))
                                                                        {
                                                                            areaVals[i] = ia.D;
                                                                            // Example: a shape of area 400 with 100 pixels
                                                                            // inside the reference region gives 100 / 400 * 100
                                                                            // = 25.
                                                                            percentageVals[i] = areaVals[i] / refAreas[i] * 100;
                                                                        }
                                                                    }
                                                                }
                                                        }
                                                    }
                                                }
                                            }

                                            // Each shape adds three entries in the order
                                            // Percentage, Width, Height, all sharing its row and
                                            // column. Index is the running list position, so shape
                                            // 2 gets indices 6, 7 and 8, with labels such as
                                            // "Width 2".
                                            for (var i = 0; i < percentageVals.Length; i++)
                                            {
                                                var label = "Percentage";
                                                measurements.Add(new MeasurementData
                                                {
                                                    Index = measurements.Count,
                                                    Type = label,
                                                    Label = string.Format("{0} {1}", label, i),
                                                    Value = percentageVals[i],
                                                    Row = rowVals[i],
                                                    Column = colVals[i],
                                                    Angle = 0
                                                });

                                                label = "Width";
                                                measurements.Add(new MeasurementData
                                                {
                                                    Index = measurements.Count,
                                                    Type = label,
                                                    Label = string.Format("{0} {1}", label, i),
                                                    Value = widthVals[i],
                                                    Row = rowVals[i],
                                                    Column = colVals[i],
                                                    Angle = 0
                                                });

                                                label = "Height";
                                                measurements.Add(new MeasurementData
                                                {
                                                    Index = measurements.Count,
                                                    Type = label,
                                                    Label = string.Format("{0} {1}", label, i),
                                                    Value = heightVals[i],
                                                    Row = rowVals[i],
                                                    Column = colVals[i],
                                                    Angle = 0
                                                });
                                            }
                                        }
                                    }
                                 }
                             }
                        }
                        
                        // Releases the HALCON objects selected earlier, because nothing else holds
                        // them after this method.
                        if (Shapes != null && Shapes.Count > 0)
                        {
                            foreach (var shape in Shapes)
                            {
                                shape.Dispose();
                            }
                            Shapes.Clear();
                        }
                        
                    }
                }

                return true;
            }

            
            // Pass-through mode leaves angle, cr and cc untouched, so sorting uses whatever values
            // they already hold.
            measurements.AddRange(processdata.MeasurementData);
            return true;
        }

        /// <summary>
        /// Copies the stored measurements into a new list ordered for display; the list is empty
        /// when there is nothing to report.
        /// </summary>
        public IList<IImageMeasurementToolkitData> GetAnalysysResults()
        {
            List<IImageMeasurementToolkitData> results = new List<IImageMeasurementToolkitData>();

            if (measurements != null && measurements.Count > 0)
            {
                HalconHelperMethods.NormalizeAngle(angle); 

                // Passed-through data may contain no Width or Height entries; the average then
                // falls back to 0.
                var widths = measurements.Where(meas => meas.Type == "Width").Select(meas => meas.Value).DefaultIfEmpty(0);
                var heights = measurements.Where(meas => meas.Type == "Height").Select(meas => meas.Value).DefaultIfEmpty(0);
                // The rounded average sizes become the spacing used to group positions. For
                // example, widths 24 and 26 average to 25.
                var avgwidth = Math.Round(widths.Average(), 0);
                var avgheight = Math.Round(heights.Average(), 0);

                // If either average is negative, nothing is added and an empty list is returned.
                if (avgheight >= 0 && avgwidth >= 0)
                {
                   // Each measurement's position is corrected for the stored angle about (cr, cc),
                   // turned into a key with the average height or width, and sorted by row key,
                   // then column key. OrderBy is stable, and a shape's three entries share one
                   // position, so they stay together in their original order.
                   foreach (var m in measurements.OrderBy(m => HalconHelperMethods.CalculateRowOrColumn(HalconHelperMethods.CorrectRowForRotation(m.Row, m.Column, cr, cc, angle), avgheight)).ThenBy(m => HalconHelperMethods.CalculateRowOrColumn(HalconHelperMethods.CorrectColForRotation(m.Row, m.Column, cr, cc, angle), avgwidth)))
                    results.Add(m);
                }
            }


            return results;
        }
    }
}
