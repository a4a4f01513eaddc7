/*
 * Locates a fiducial by fitting a rotated rectangle to the input region. It reports one point near
 * a corner of that rectangle as a pixel offset from the image centre, together with the
 * rectangle's angle in degrees. Analyze resets the stored results and checks the inputs. It then
 * builds the rectangle in one of two ways: as a square around the region's smallest enclosing
 * circle, turned by the first shape-model angle, or, when there are no shape-model results, as the
 * region's smallest rotated rectangle. AnalysisContinued casts lines from the rectangle's centre
 * and from its side points, and intersects them with the rectangle outline and with a circle one
 * pixel smaller than the rectangle's enclosing circle. It writes the selected point into the
 * xPixel, yPixel and hookAngle fields and adds markers, lines and the rectangle to the drawing
 * list, which GetAnalysisResults later reads back.
 */
using HalconDotNet;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Services.AnalysisServices
{
    public class FiducialRecognitionAnalysisService : IFiducialRecognitionAnalysis
    {
        /// <summary>
        /// NaN values mean there is no result. Analyze resets all three values before its checks,
        /// and AnalysisContinued only sets them once its own region check has passed.
        /// </summary>
        public ( double xPixel, double yPixel, double hookAngle) GetAnalysisResults()
        {
            return ( xPixel, yPixel, hookAngle  );
        }

        /// <summary>
        /// These fields carry the outcome from AnalysisContinued to GetAnalysisResults, and each
        /// Analyze call overwrites them.
        /// </summary>
        private double xPixel = double.NaN;
        private double yPixel = double.NaN;
        private double hookAngle = double.NaN;

        public bool Analyze(ViewModelDrawingItems viewmodeldrawingitems, ImageProcessingData processdata)
        {
            // The results are reset first, so any early return below leaves NaN instead of the
            // previous run's values.
            xPixel = double.NaN;
            yPixel = double.NaN;
            hookAngle = double.NaN;
            // A null processdata ends the call with false, without a progress message and without
            // adding any drawing items.
            if (processdata == null) return false;
            // The image width and height are read here and passed on as pixelwidth and
            // pixelheight. The width sets the length of every probe line, and both values centre
            // the final offset.
            HOperatorSetHelpers.GetImageSize(processdata.GrabbedImage, out double xActSize, out double yActSize);
            // A missing or empty input region ends the analysis with a progress message and false.
            if (processdata.InputRegion == null || HalconHelperMethods.IsRegionEmptyCheck(processdata.InputRegion))
            {
                Utils.ReportProgress("Fiducial not detected, region is empty.");
                return false;
            }
            // All input regions are merged into one, so that the enclosing circle or rectangle
            // covers every part of them. The union is disposed when this block ends.
            using (HObject inputRegionUnion = HOperatorSetHelpers.Union1(processdata.InputRegion))
            {
                // Only the row, column and angle arrays of the shape-model result are read; the
                // other two outputs are discarded.
                processdata.GetShapeModelResults(out double[] scaleMinRow, out double[] scaleMinCol, out double[] angles, out _, out _);
                // Any non-null array selects the shape-model branch. The region's own smallest
                // rotated rectangle supplies the angle only when all three arrays are null.
                if (scaleMinRow != null || scaleMinCol != null || angles != null)
                {
                    // An empty array means the model search produced no match, so the analysis
                    // ends with false.
                    if (scaleMinRow.Length == 0 || scaleMinCol.Length == 0 || angles.Length == 0)
                    {
                        Utils.ReportProgress("Fiducial not detected, shapemodel not found.");
                        return false;
                    }
                    // The square's centre and half-size come from the smallest circle that
                    // encloses the merged region, not from the model's row and column arrays.
                    using (DisposableDictionary<string, HTuple> findSVResultsDicOut = HOperatorSetHelpers.SmallestCircle(inputRegionUnion))
                    {
                        findSVResultsDicOut.TryGetValue("row", out HTuple sMRow);
                        findSVResultsDicOut.TryGetValue("column", out HTuple sMColumn);
                        findSVResultsDicOut.TryGetValue("radius", out HTuple sMRadius);
                        // GenRectangle2 takes half-lengths, so using the radius for both gives a
                        // square of side 2·radius, centred on the circle and rotated by the first
                        // model angle. For example, a radius of 50 gives a 100 × 100 square.
                        using (HObject rectangle = HOperatorSetHelpers.GenRectangle2(sMRow, sMColumn, angles.FirstOrDefault(), sMRadius, sMRadius))
                        {
                            // The image height goes to pixelheight and the width to pixelwidth, in
                            // that argument order.
                            AnalysisContinued(processdata, viewmodeldrawingitems, rectangle,   yActSize,  xActSize, angles);
                        }
                    }
                }
                else
                {
                    // Without shape-model results, the region's smallest rotated rectangle gives
                    // the centre, the angle and both half-lengths directly.
                    using (DisposableDictionary<string, HTuple> findSVResultsDicOut = HOperatorSetHelpers.SmallestRectangle2(inputRegionUnion))
                    {
                        findSVResultsDicOut.TryGetValue("row", out HTuple sMRow);
                        findSVResultsDicOut.TryGetValue("column", out HTuple sMColumn);
                        findSVResultsDicOut.TryGetValue("phi", out HTuple angleRad);
                        findSVResultsDicOut.TryGetValue("length1", out HTuple length1);
                        findSVResultsDicOut.TryGetValue("length2", out HTuple length2);
                        // A centre row or column below 1, an angle outside ±π/2 or a negative
                        // half-length counts as no region found. These bounds reject such results
                        // before any lines are built.
                        if (sMRow < 1 || sMColumn < 1 || angleRad < -Math.PI / 2 || angleRad > Math.PI / 2 || length1 < 0 || length2 < 0)
                        {
                            Utils.ReportProgress("Fiducial not detected, region may be empty.");
                            return false;
                        }
                        using (HObject rectangle = HOperatorSetHelpers.GenRectangle2(sMRow, sMColumn, angleRad, length1, length2))
                        {
                            // Here the angle is the phi of that same rectangle, so the probe lines
                            // follow the rectangle's axes.
                            AnalysisContinued(processdata, viewmodeldrawingitems, rectangle,  yActSize,  xActSize, angleRad);
                        }
                    }
                }
            }
            // true here only means the input checks passed. When AnalysisContinued stops at its
            // own check, it only reports progress, and GetAnalysisResults still returns NaN.
            return true;
        }

        /// <summary>
        /// Unpacks the area, row and column entries of an AreaCenter result. A key missing from the
        /// dictionary leaves the matching out value null, and the callers in this class discard the
        /// area.
        /// </summary>
        private static void GetValuesFromAreaDic(DisposableDictionary<string, HTuple> areaDic, out HTuple area, out HTuple cro, out HTuple cco)
        {
            areaDic.TryGetValue("area", out area);
            areaDic.TryGetValue("row", out cro);
            areaDic.TryGetValue("column", out cco);
        }

        /// <summary>
        /// Builds the probe geometry around the fitted rectangle and stores the selected point.
        /// Points are written into vector with X as column and Y as row, and each later step reads
        /// earlier entries: the centre feeds the side points, and the side points feed the lines
        /// that meet the circle. The order of the blocks below therefore has to stay as it is.
        /// </summary>
        private void AnalysisContinued(ImageProcessingData procData, ViewModelDrawingItems viewmodeldrawingitems, HObject rectangle,  double pixelheight,  double pixelwidth, HTuple angle)
        {
            // There is one slot per ENFiducialresults value, indexed by casting the enum to int.
            // Vector is a struct, so assigning vector[i].X changes the stored element in place.
            Vector[] vector = new Vector[9];
            // These give the step along the angle, used as (row step, column step) = (cos, sin)
            // for the centre lines and for the lines from both side points.
            double cosAngle = Math.Cos(angle);
            double sinAngle = Math.Sin(angle);

            // The inner boundary is the rectangle's one-pixel outline. The centre lines are
            // intersected with it to find the side points.
            using (HObject rectlines = HOperatorSetHelpers.Boundary(rectangle, "inner"))
            {
                // The smallest circle around the rectangle supplies the circle whose outline the
                // side-point lines are intersected with.
                using (DisposableDictionary<string, HTuple> findSVResultsDicOut = HOperatorSetHelpers.SmallestCircle(rectangle))
                {
                    findSVResultsDicOut.TryGetValue("row", out HTuple sMRow);
                    findSVResultsDicOut.TryGetValue("column", out HTuple sMColumn);
                    findSVResultsDicOut.TryGetValue("radius", out HTuple sMRadius);
                    // A row or column below 1 or a radius below 2 is rejected before the circle is
                    // built, because the radius is reduced by one next. This return leaves all
                    // three results NaN.
                    if (sMRow < 1 || sMColumn < 1 || sMRadius < 2)
                    {
                        Utils.ReportProgress("Fiducial not detected, problem with detected region.");
                        return;
                    }
                    // The radius is reduced by one, which pulls the circle's outline one pixel
                    // inward from the rectangle's farthest pixels; for example, a radius of 71
                    // becomes 70.
                    using (HObject circle = HOperatorSetHelpers.GenCircle(sMRow, sMColumn, sMRadius - 1))
                    {
                        using (HObject circlelines = HOperatorSetHelpers.Boundary(circle, "inner"))
                        {
                            using (HObject interpoint = HOperatorSetHelpers.Intersection(rectangle, circlelines))
                            {
                                // hookAngle is stored in degrees, converted from the same radians
                                // that set the line directions.
                                hookAngle = SiUnitsBase.DegreesFromRadians(angle);

                                // calculate result 2/ the interpoint between centerx and Y of the hook and hook ( switched comparison x=y and y=x)
                                using (DisposableDictionary<string, HTuple> centerAreaDic = HOperatorSetHelpers.AreaCenter(rectangle))
                                {
                                    // The area centre of the rectangle becomes the Center entry,
                                    // which is the start point for all four centre lines.
                                    GetValuesFromAreaDic(centerAreaDic, out _, out HTuple centerRow, out HTuple centerCol);
                                    vector[(int)ENFiducialresults.Center].X = centerCol;
                                    vector[(int)ENFiducialresults.Center].Y = centerRow;
                                    // Adding 90 degrees gives the direction perpendicular to the
                                    // angle. With angle 0, cos is about 0 and sin is 1, so these
                                    // lines run along the column axis.
                                    double cosAngle90 = Math.Cos(angle + SiUnitsBase.RadiansFromDegrees(90));
                                    double sinAngle90 = Math.Sin(angle + SiUnitsBase.RadiansFromDegrees(90));
                                    // startX90 and endX90 are rows, and startY90 and endY90 are
                                    // columns, matching the row, column order of GenRegionLine.
                                    // Example: a centre at row 200, column 300, with angle 0 and
                                    // width 640, gives an end of (200, 940) and a start of (200,
                                    // -340).
                                    double startX90 = centerRow - pixelwidth * cosAngle90;
                                    double startY90 = centerCol - pixelwidth * sinAngle90;
                                    double endX90 = centerRow + pixelwidth * cosAngle90;
                                    double endY90 = centerCol + pixelwidth * sinAngle90;
                                    // line90 runs from the centre in the +90° direction and
                                    // line90p in the opposite one, so each crosses the rectangle
                                    // outline on one side only. Each half is as long as the image
                                    // width, so it reaches the outline whenever the rectangle's
                                    // half-extent in that direction is shorter than that width.
                                    using (HObject line90 = HOperatorSetHelpers.GenRegionLine(centerRow, centerCol, endX90, endY90))
                                    {
                                        using (HObject line90p = HOperatorSetHelpers.GenRegionLine(startX90, startY90, centerRow, centerCol))
                                        {
                                            // The union of both halves is used only as the drawn
                                            // perpendicular line.
                                            using (HObject lineSum = HOperatorSetHelpers.Union2(line90p, line90))
                                            {
                                                // The centroid of the pixels where line90 crosses
                                                // the outline is stored as the Y side point. With
                                                // angle 0, this is the crossing on the larger-column
                                                // side.
                                                using (HObject xyhookmiddle = HOperatorSetHelpers.Intersection(rectlines, line90))
                                                {
                                                    using (DisposableDictionary<string, HTuple> centerYAreaDic = HOperatorSetHelpers.
                                                        AreaCenter(xyhookmiddle))
                                                    {
                                                        GetValuesFromAreaDic(centerYAreaDic, out _, out HTuple centerYRow,
                                                            out HTuple centerYCol);
                                                        vector[(int)ENFiducialresults.Y].X = centerYCol;
                                                        vector[(int)ENFiducialresults.Y].Y = centerYRow;
                                                    }
                                                }

                                                // The crossing of line90p, on the opposite side,
                                                // becomes the X side point.
                                                using (HObject xyhookmiddle = HOperatorSetHelpers.Intersection(rectlines, line90p))
                                                {
                                                    using (DisposableDictionary<string, HTuple> centerYAreaDic = HOperatorSetHelpers.
                                                        AreaCenter(xyhookmiddle))
                                                    {
                                                        GetValuesFromAreaDic(centerYAreaDic, out _, out HTuple centerYRow,
                                                            out HTuple centerYCol);
                                                        vector[(int)ENFiducialresults.X].X = centerYCol;
                                                        vector[(int)ENFiducialresults.X].Y = centerYRow;
                                                    }
                                                }

                                                // switched X and Y comparison move from center each way on the angle line from calculated valid point coordinates
                                                double startXD = vector[(int)ENFiducialresults.Center].Y - pixelwidth * cosAngle;
                                                // startXD and endXD are rows and startYD and endYD
                                                // are columns, read from the centre's Y (row) and X
                                                // (column). With angle 0, these lines run along the
                                                // row axis.
                                                double startYD = vector[(int)ENFiducialresults.Center].X - pixelwidth * sinAngle;
                                                double endXD = vector[(int)ENFiducialresults.Center].Y + pixelwidth * cosAngle;
                                                double endYD = vector[(int)ENFiducialresults.Center].X + pixelwidth * sinAngle;
                                                // xLineDiagonal goes forward along the angle from
                                                // the centre, and yLineDiagonal goes backward. Their
                                                // outline crossings are the centres of the two sides
                                                // that the perpendicular lines do not reach.
                                                using (HObject xLineDiagonal = HOperatorSetHelpers.GenRegionLine(vector[(int)ENFiducialresults.Center].Y, vector[(int)ENFiducialresults.Center].X, endXD, endYD))
                                                {
                                                    using (HObject yLineDiagonal = HOperatorSetHelpers.GenRegionLine(startXD, startYD, vector[(int)ENFiducialresults.Center].Y, vector[(int)ENFiducialresults.Center].X))
                                                    {
                                                        using (HOperatorSetHelpers.Union2(yLineDiagonal, xLineDiagonal))
                                                        {
                                                            // calculate result 3/ the interpoint between start/center Y and X line
                                                            using (HObject XYDiagonalStart = HOperatorSetHelpers.Intersection(rectlines, yLineDiagonal))
                                                            {
                                                                using (DisposableDictionary<string, HTuple> XYDiagonalStartCenterArea = HOperatorSetHelpers.
                                                                    AreaCenter(XYDiagonalStart))
                                                                {
                                                                    // The backward crossing becomes ResultX1.
                                                                    GetValuesFromAreaDic(XYDiagonalStartCenterArea, out _, out HTuple myrow, out HTuple mycolumn);
                                                                    vector[(int)ENFiducialresults.ResultX1].X = mycolumn;
                                                                    vector[(int)ENFiducialresults.ResultX1].Y = myrow;
                                                                }
                                                            }

                                                            // calculate result 4/ the interpoint between center X and second Y line
                                                            using (HObject XYDiagonalStart = HOperatorSetHelpers.Intersection(rectlines, xLineDiagonal))
                                                            {
                                                                using (DisposableDictionary<string, HTuple> XYDiagonalStartCenterArea = HOperatorSetHelpers.
                                                                    AreaCenter(XYDiagonalStart))
                                                                {
                                                                    // The forward crossing becomes ResultY1.
                                                                    GetValuesFromAreaDic(XYDiagonalStartCenterArea, out _, out HTuple myrow, out HTuple mycolumn);
                                                                    vector[(int)ENFiducialresults.ResultY1].X = mycolumn;
                                                                    vector[(int)ENFiducialresults.ResultY1].Y = myrow;
                                                                }
                                                            }
                                                        }

                                                        // switched Y and X comparison Move from center each way on the 90d line from calculated valid point coordinates
                                                        double startY = vector[(int)ENFiducialresults.X].Y - pixelwidth * cosAngle;
                                                        // The X side point lies on a side that runs along
                                                        // the angle, so these lines follow that side toward
                                                        // both of its ends, where they leave the reduced
                                                        // circle near the rectangle's corners.
                                                        double startX = vector[(int)ENFiducialresults.X].X - pixelwidth * sinAngle;
                                                        double endY = vector[(int)ENFiducialresults.X].Y + pixelwidth * cosAngle;
                                                        double endX = vector[(int)ENFiducialresults.X].X + pixelwidth * sinAngle;
                                                        // yLine goes forward from the X side point, and
                                                        // xLine goes backward.
                                                        using (HObject yLine = HOperatorSetHelpers.GenRegionLine(vector[(int)ENFiducialresults.X].Y, vector[(int)ENFiducialresults.X].X, endY, endX))
                                                        {
                                                            using (HObject xLine = HOperatorSetHelpers.GenRegionLine(startY, startX, vector[(int)ENFiducialresults.X].Y, vector[(int)ENFiducialresults.X].X))
                                                            {
                                                                // calculate result 1/ the interpoint between Start/CenterX/CenterY Line
                                                                using (HObject XYCross1H = HOperatorSetHelpers.Intersection(circlelines, xLine))
                                                                {
                                                                    // Intersecting with the circle outline instead of
                                                                    // the rectangle outline finds where the side line
                                                                    // ends near a corner. The centroid of that crossing
                                                                    // is ResultX1Y1.
                                                                    using (DisposableDictionary<string, HTuple> ACXCenterDived = HOperatorSetHelpers.
                                                                        AreaCenter(XYCross1H))
                                                                    {
                                                                        GetValuesFromAreaDic(ACXCenterDived, out _, out HTuple myrow, out HTuple mycolumn);
                                                                        vector[(int)ENFiducialresults.ResultX1Y1].X = mycolumn;
                                                                        vector[(int)ENFiducialresults.ResultX1Y1].Y = myrow;
                                                                    }
                                                                }

                                                                // The forward line's circle crossing, at the other
                                                                // end of the same side, becomes ResultY1X1.
                                                                using (HObject XYCross1 = HOperatorSetHelpers.Intersection(circlelines, yLine))
                                                                {
                                                                    using (DisposableDictionary<string, HTuple> ACXCenterDived = HOperatorSetHelpers.
                                                                        AreaCenter(XYCross1))
                                                                    {
                                                                        GetValuesFromAreaDic(ACXCenterDived, out _, out HTuple myrow, out HTuple mycolumn);
                                                                        vector[(int)ENFiducialresults.ResultY1X1].X = mycolumn;
                                                                        vector[(int)ENFiducialresults.ResultY1X1].Y = myrow;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // switched Y and X comparison same as other lines 90d line from the center the last result is in xi(column) and yi(row) in the selected corner point
                                                        double startYx = vector[(int)ENFiducialresults.Y].Y - pixelwidth * cosAngle;
                                                        // This is the same construction from the Y side
                                                        // point on the opposite side. With angle 0 and a Y
                                                        // point at row 100, column 350, the lines run down
                                                        // column 350 from row -540 to row 740.
                                                        double startXy = vector[(int)ENFiducialresults.Y].X - pixelwidth * sinAngle;
                                                        double endYx = vector[(int)ENFiducialresults.Y].Y + pixelwidth * cosAngle;
                                                        double endXy = vector[(int)ENFiducialresults.Y].X + pixelwidth * sinAngle;
                                                        using (HObject XYLine = HOperatorSetHelpers.GenRegionLine(vector[(int)ENFiducialresults.Y].Y, vector[(int)ENFiducialresults.Y].X, endYx, endXy))
                                                        {
                                                            using (HObject XYLine0 = HOperatorSetHelpers.GenRegionLine(startYx, startXy, vector[(int)ENFiducialresults.Y].Y, vector[(int)ENFiducialresults.Y].X))
                                                            {
                                                                // calculate result 7/ the interpoint between start/center Y and X on circlelines
                                                                using (HObject XYCross1H = HOperatorSetHelpers.Intersection(circlelines, XYLine0))
                                                                {
                                                                    using (DisposableDictionary<string, HTuple> ACXCenterDived = HOperatorSetHelpers.
                                                                        AreaCenter(XYCross1H))
                                                                    {
                                                                        // The backward crossing becomes ResultY2X2.
                                                                        GetValuesFromAreaDic(ACXCenterDived, out _, out HTuple myrow, out HTuple mycolumn);
                                                                        vector[(int)ENFiducialresults.ResultY2X2].X = mycolumn;
                                                                        vector[(int)ENFiducialresults.ResultY2X2].Y = myrow;
                                                                    }
                                                                }

                                                                // calculate result 8/ the interpoint between center X and second Y on circlelines
                                                                using (HObject XYCross1 = HOperatorSetHelpers.Intersection(circlelines, XYLine))
                                                                {
                                                                    using (DisposableDictionary<string, HTuple> ACXCenterDived = HOperatorSetHelpers.
                                                                        AreaCenter(XYCross1))
                                                                    {
                                                                        // The forward crossing becomes ResultX2Y2, the point
                                                                        // the result is taken from.
                                                                        GetValuesFromAreaDic(ACXCenterDived, out _, out HTuple myrow, out HTuple mycolumn);
                                                                        vector[(int)ENFiducialresults.ResultX2Y2].X = mycolumn;
                                                                        vector[(int)ENFiducialresults.ResultX2Y2].Y = myrow;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // The result is always this forward circle crossing
                                                        // from the Y side point; the other eight points are
                                                        // only drawn.
                                                        ENFiducialresults selectedResult = ENFiducialresults.ResultX2Y2;
                                                        double interpX = vector[(int)selectedResult].X;
                                                        double interpY = vector[(int)selectedResult].Y;
                                                        // Subtracting half the image size turns the point
                                                        // into an offset from the image centre. In a 640 ×
                                                        // 480 image, a point at column 500, row 60 gives an
                                                        // xPixel of 180 and a yPixel of -180.
                                                        xPixel = interpX - pixelwidth / 2;
                                                        yPixel = interpY - pixelheight / 2;
                                                        Trace.WriteLine($"Offset X: { xPixel}, Offset Y: { yPixel}");

                                                        // Enum.GetValues drives this loop, so every enum
                                                        // member needs a slot in vector. Each point is
                                                        // marked with a filled circle of radius 4, and the
                                                        // selected point takes CircleColor to set it apart
                                                        // from the LineColor markers.
                                                        foreach (ENFiducialresults res in Enum.GetValues(typeof(ENFiducialresults)))
                                                        {
                                                            Vector results = vector[(int)res];
                                                            if (res == ENFiducialresults.ResultX2Y2)
                                                            {
                                                                // draw the result
                                                                using (HObject resText = HOperatorSetHelpers.GenCircle(results.Y, results.X, 4))
                                                                {
                                                                    // The marker is stored as a clone, because resText
                                                                    // is disposed when its using block ends.
                                                                    viewmodeldrawingitems.DrawingItems.Add(
                                                                        new HalconDrawingData
                                                                        {
                                                                            Color = procData.CircleColor,
                                                                            HalconObject = resText.Clone(),
                                                                            Mode = "fill"
                                                                        });
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // draw the result
                                                                using (HObject resText = HOperatorSetHelpers.GenCircle(results.Y, results.X, 4))
                                                                {
                                                                    viewmodeldrawingitems.DrawingItems.Add(
                                                                        new HalconDrawingData
                                                                        {
                                                                            Color = procData.LineColor,
                                                                            HalconObject = resText.Clone(),
                                                                            Mode = "fill"
                                                                        });
                                                                }
                                                            }
                                                        }

                                                        // The line regions are added as copies, so the
                                                        // drawing list keeps valid objects after these
                                                        // using blocks end.
                                                        viewmodeldrawingitems.DrawingItems.Add(
                                                                                new HalconDrawingData
                                                                                {
                                                                                    Color = ENColors.blue,
                                                                                    HalconObject = yLineDiagonal.Clone(),
                                                                                    Mode = "fill"
                                                                                });
                                                    }

                                                    // The forward centre line is drawn in LineColor,
                                                    // while the backward one added above is blue.
                                                    viewmodeldrawingitems.DrawingItems.Add(
                                                        new HalconDrawingData
                                                        {
                                                            Color = procData.LineColor,
                                                            HalconObject = xLineDiagonal.Clone(),
                                                            Mode = "fill"
                                                        });
                                                }

                                                // Both perpendicular halves are drawn together as
                                                // one region.
                                                viewmodeldrawingitems.DrawingItems.Add(
                                                    new HalconDrawingData
                                                    {
                                                        Color = procData.LineColor,
                                                        HalconObject = lineSum.Clone(),
                                                        Mode = "fill"
                                                    });
                                            }

                                            // rectangle
                                            viewmodeldrawingitems.DrawingItems.Add(
                                                new HalconDrawingData
                                                {
                                                    Color = procData.LineColor,
                                                    HalconObject = rectangle.Clone(),
                                                    Mode = "margin"
                                                });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
