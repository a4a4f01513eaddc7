/*
 * Teaches HALCON scaled shape models from an image or a region, stores them as serialized bytes on
 * the ShapeModel, and reads them back to search processed images or to get contours and
 * parameters. FindShapeModel deserializes the stored model and searches the chosen image. It
 * filters and picks matches by the ShapeModel settings, writes them to the processing data, and
 * turns the matched contours into filled regions that replace or extend the input region. Execute
 * runs a program's commands in list order on one shared data object built from the service's
 * grabbed image. Analysis adds result clearing, redraw and optional documentation, and
 * DocumentAnalysis zips the image, result file and program into the service's HALCON path.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependentII;
using WELRORA.Halcon.VersionIndependent.Helpers;
using Drawing = System.Drawing;
using System.IO.Compression;
using HalconDotNet;

namespace WELRORA.Halcon.PatternRecognition.Services
{
    /// <summary>
    /// Static helpers with no fields of their own; all state lives in the ShapeModel, processing
    /// data and draw service passed in.
    /// </summary>
    public class HalconExecuteImageProcessing
    {
        /// <summary>
        /// Builds a bitmap from a three-channel image by passing its red, green and blue plane
        /// pointers, width and height to the version-independent converter. The pointers reach into
        /// the image's own memory, so myHObject must stay alive until the conversion returns.
        /// </summary>
        internal static Drawing.Bitmap HObject2Bitmap(HalconDotNet.HObject myHObject)
        {
            // The fourth output, the pixel type, is discarded; GetImagePointer3 needs an image
            // with three channels.
            HOperatorSet.GetImagePointer3(myHObject, out HTuple pointerred, out HTuple pointergreen, out HTuple pointerblue, out _, out var width, out var height);
            return VersionIndependentII.HalconVersionIndependent.HalconInMemoryBitmap2Bitmap((int)width, (int)height, pointerred.IP, pointergreen.IP, pointerblue.IP);
        }
        /// <summary>
        /// Teaches a scaled shape model from the whole image and stores it serialized in
        /// TeachedShapeModel. Angles are held in degrees on the ShapeModel and converted to
        /// radians, while levels, angle step, scale step and optimization are left to HALCON's
        /// auto.
        /// </summary>
        internal static void TeachShapeModel(HalconDotNet.HObject imageobject,
            ShapeModel shapemodel)
        {
            // Cleared first so that if model creation or serialization throws, the ShapeModel
            // holds no stale model from an earlier teach.
            shapemodel.TeachedShapeModel = null;
            using (var createshapemodel = new HShapeModel())
            {
                using (var shapemodelimage = new HImage(imageobject))
                {
                    // Two forms of the contrast level are kept, the enum's name as a string and
                    // its numeric value; which one is passed depends on whether the numeric value
                    // is zero.
                    string contrastlevel = shapemodel.ContrastLevel.ToString();
                    int contrastlevel1 = (int)shapemodel.ContrastLevel;
                    int mincontrast = shapemodel.TeachedMinContrast;
                    string defaultmincontrast = "";
                    // A TeachedMinContrast of zero is passed as the string auto instead of the
                    // number.
                    if (mincontrast == 0)
                    {
                        defaultmincontrast = "auto";
                    }

                    // Four branches cover each pairing of zero and nonzero contrast level and min
                    // contrast. A zero level passes the enum name and a positive level passes the
                    // integer; a zero min contrast passes auto and a positive one passes the
                    // integer. Example: level value 0 with TeachedMinContrast 15 takes the second
                    // branch, passing the level name and 15. A negative value of either falls
                    // through to the last branch and is passed as a number.
                    if (contrastlevel1 == 0 && mincontrast == 0)
                    {
                        createshapemodel.CreateScaledShapeModel(shapemodelimage, "auto",
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto",
                            shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto",
                            shapemodel.TeachMetric.ToString(), contrastlevel, defaultmincontrast); //auto
                    }
                    else if (contrastlevel1 == 0 && mincontrast > 0)
                    {
                        createshapemodel.CreateScaledShapeModel(shapemodelimage, "auto",
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto",
                            shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto",
                            shapemodel.TeachMetric.ToString(), contrastlevel, mincontrast); //auto     
                    }
                    else if (contrastlevel1 > 0 && mincontrast == 0)
                    {
                        createshapemodel.CreateScaledShapeModel(shapemodelimage, "auto",
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto",
                            shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto",
                            shapemodel.TeachMetric.ToString(), contrastlevel1, defaultmincontrast); //auto     
                    }
                    else
                    {
                        createshapemodel.CreateScaledShapeModel(shapemodelimage, "auto",
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto",
                            shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto",
                            shapemodel.TeachMetric.ToString(), contrastlevel1, mincontrast); //auto  
                    }


                    //Serialize
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Serializing into a byte array lets the model live on the ShapeModel
                        // after the HShapeModel is disposed at the end of the using block; the
                        // other methods here rebuild it with HShapeModel.Deserialize.
                        createshapemodel.Serialize(ms);
                        shapemodel.TeachedShapeModel = ms.ToArray();
                        // Returning inside the using blocks still disposes the stream, the image
                        // and the model.
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Teaches a scaled shape model from the border of a region instead of from image gray
        /// values. The region's outer border and hole borders become XLD contours, which are taught
        /// with ignore_local_polarity and the same degree-to-radian angles and teach scales as the
        /// image-based teach.
        /// </summary>
        internal static void TeachShapeModelfromRegion(HalconDotNet.HObject region,
            ShapeModel shapemodel)
        {
            shapemodel.TeachedShapeModel = null;
            // border_holes yields the outer boundary and the boundary of each hole, so holes in
            // the region become part of the taught shape.
            HOperatorSet.GenContourRegionXld(region, out
                HalconDotNet.HObject contours, "border_holes");
            // A zero TeachedMinContrast is replaced by 10, so an unset value is taught with 10
            // while, for example, 25 stays 25.
            int mincontrast = shapemodel.TeachedMinContrast;
            if (mincontrast == 0)
                mincontrast = 10;
            using (var createshapemodel = new HShapeModel())
            {
                if (mincontrast == 0)
                    createshapemodel.CreateScaledShapeModelXld(new HXLDCont(contours), "auto",
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                            SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend),
                            "auto",
                            shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto",
                            "ignore_local_polarity", 10
                            );
                else
                    createshapemodel.CreateScaledShapeModelXld(new HXLDCont(contours), "auto",
                       SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                        SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend),
                        "auto",
                        shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto",
                        "ignore_local_polarity", mincontrast
                   );
                //Serialize
                using (MemoryStream ms = new MemoryStream())
                {
                    // Same byte-array storage as the image-based teach, so models from either path
                    // are read back the same way.
                    createshapemodel.Serialize(ms);
                    shapemodel.TeachedShapeModel = ms.ToArray();
                }

            }
            // contours comes from the operator set rather than a using block, so it is disposed
            // explicitly once the model has been serialized.
            contours?.Dispose();
        }

        /// <summary>
        /// Returns the contours of the stored model's first pyramid level, or null when there is no
        /// ShapeModel or nothing has been taught. The deserialized model is disposed before
        /// returning, while the returned HXLDCont is left for the caller to own.
        /// </summary>
        internal static HXLDCont ShapeModelToContour(ShapeModel shapemodel)
        {
            HXLDCont contours = null;
            if (shapemodel == null)
                return null;
            if (shapemodel.TeachedShapeModel == null)
                return null;
            using (MemoryStream ms = new MemoryStream(shapemodel.TeachedShapeModel))
            {
                using (var readshapemodel = HShapeModel.Deserialize(ms))
                {
                    // Level 1 is the full-resolution pyramid level, so these contours carry the
                    // taught detail.
                    contours = readshapemodel.GetShapeModelContours(1);
                    return contours;
                }
            }
        }

        /// <summary>
        /// Reads back the parameters HALCON used for the stored model, including the values it
        /// settled on for inputs given as auto. TeachedShapeModel must not be null, since a null
        /// array makes the MemoryStream constructor throw before anything is read.
        /// </summary>
        internal static void GetShapeModelParameters(ShapeModel shapemodel,
            out HTuple levels, out HTuple angleStart, out HTuple angleExtend,
            out HTuple angleStep, out HTuple scaleMin, out HTuple scaleMax, out HTuple scaleStep,
            out HTuple metric, out HTuple mincontrast)
        {
            // These defaults are overwritten by GetShapeModelParams once the stored model has been
            // read.
            levels = 0;
            angleStart = 0;
            angleExtend = 0;
            angleStep = 0;
            scaleMin = 0;
            scaleMax = 0;
            scaleStep = 0;
            metric = "";
            mincontrast = 0;
            using (MemoryStream ms = new MemoryStream(shapemodel.TeachedShapeModel))
            {
                using (var readshapemodel = HShapeModel.Deserialize(ms))
                {
                    HOperatorSet.GetShapeModelParams(readshapemodel, out levels, out angleStart, out angleExtend,
                        out angleStep, out scaleMin, out scaleMax, out scaleStep,
                        out metric, out mincontrast);
                    return;
                }
            }
        }

        /// <summary>
        /// Searches the stored model in the processed image and reports whether at least one match
        /// survived filtering. Matches outside the find angle range or under MinScore are dropped.
        /// Depending on FindResult, one match or all of them are stored in processdata, and their
        /// contours are then written into the input region.
        /// </summary>
        internal static bool FindShapeModel(IImageProcessingData processdata, ShapeModel shapemodel, HalconViewAreaDrawService service)
        {
            bool shapefound = false;
            // An empty input region skips the search and returns false, whichever image would have
            // been used.
            if (!processdata.IsRegionEmpty(processdata.InputRegion))
            {
                HObject processdatainput = null;
                // With Subtract the search domain is the reduced image cut to InputRegion;
                // otherwise the unreduced image is searched whole, and a null unreduced image
                // leaves processdatainput null so the search is skipped.
                if (shapemodel.Subtract)
                {
                    HOperatorSet.ReduceDomain(processdata.ReducedProcessedImage, processdata.InputRegion, out processdatainput);
                }
                else
                {
                    if (processdata.UnreducedProcessedImage != null)
                        processdatainput = new HObject(processdata.UnreducedProcessedImage);
                }


                // The search needs a nonempty domain and a taught model; if either is missing,
                // shapefound stays false.
                if (processdatainput != null &&
                    !processdata.IsRegionEmpty(processdatainput) && shapemodel.TeachedShapeModel != null)
                {
                    // The find angles are converted here but used only to filter matches after the
                    // search; the search call below is given the teach angle range and teach
                    // scales.
                    double anglestart = SiUnitsBase.RadiansFromDegrees(shapemodel.FindAngleStart);
                    double angleextend = SiUnitsBase.RadiansFromDegrees(shapemodel.FindAngleExtend);
                    using (MemoryStream ms = new MemoryStream(shapemodel.TeachedShapeModel))
                    {
                        using (var readshapemodel = HShapeModel.Deserialize(ms))
                        {
                            // Besides the teach angles and scales, the search takes the find
                            // score, match count, overlap, subpixel mode, level count and
                            // greediness.
                            using (var shapemodelimage = new HImage(processdatainput))
                            {
                                //match
                                readshapemodel.FindScaledShapeModel(shapemodelimage,
                                    SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart),
                                    SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend),
                                    shapemodel.TeachMinScale, shapemodel.TeachMaxScale,
                                    shapemodel.FindMinScore,
                                    shapemodel.FindNrMatches, shapemodel.FindMaxOverlap,
                                    shapemodel.FindSubPixel.ToString(), shapemodel.FindNrLevels,
                                    shapemodel.FindGreediniss, out HTuple row, out HTuple column,
                                    out HTuple angle, out HTuple scale, out HTuple score);
                                // No matches gives an empty row tuple, which skips all filtering
                                // and leaves shapefound false.
                                if (row?.Length > 0)
                                {
                                    // The separate tuples are joined into one record per match so
                                    // they can be filtered together without the arrays going out
                                    // of step.
                                    var result = TeachShapeModelHelper.FromShapeModelSeparatedResultsToCombined((double[])row,
                                                                                            (double[])column,
                                                                                            (double[])angle,
                                                                                            (double[])scale,
                                                                                            (double[])score);
                                    // Keeps matches whose angle lies strictly inside the find
                                    // range. Example: FindAngleStart -10 and FindAngleExtend 20
                                    // give about -0.1745 to 0.1745 radians; a match at 0.1 stays,
                                    // one at 0.2 is dropped, and one exactly at either end is
                                    // dropped too because both comparisons are strict.
                                    result = result.Where(r => anglestart < r.Angle && r.Angle < anglestart + angleextend).ToList();

                                    // The search already rejects scores under FindMinScore, so
                                    // this second filter only changes anything when MinScore is
                                    // higher. Example: FindMinScore 0.5 and MinScore 0.7 drop a
                                    // match found at 0.6.
                                    if (shapemodel.MinScore > shapemodel.FindMinScore)
                                    {
                                        result = result.Where((r) => r.Score >= shapemodel.MinScore).ToList();
                                    }

                                    // The FindIndex lookups on result further down index these
                                    // arrays directly, so they rely on the arrays being in the
                                    // same order as result.
                                    TeachShapeModelHelper.FromShapeModelCombinedToSeperatedResults(result,
                                                                                                    out double[] rows,
                                                                                                    out double[] columns,
                                                                                                    out double[] angles,
                                                                                                    out double[] scales,
                                                                                                    out double[] scores);
                                    // The original tuples are replaced so every later step,
                                    // including the count check, sees only filtered matches.
                                    row = rows;
                                    column = columns;
                                    angle = angles;
                                    score = scores;
                                    scale = scales;


                                    // Filtering can remove every match; then nothing is stored and
                                    // shapefound stays false.
                                    if (row.Length > 0)
                                    {
                                        int nr = row.Length;
                                        shapefound = true;
                                        // One match, or FindResult All, stores every surviving
                                        // match; otherwise a single match is picked by the
                                        // criterion in FindResult. A FindResult matching none of
                                        // the branches stores nothing here while shapefound is
                                        // already true.
                                        if (nr == 1 || shapemodel.FindResult == ENFindResult.All)
                                        {
                                            processdata.SetShapeModelResults(row, column, angle, score, scale);
                                        } // filters
                                        else if (shapemodel.FindResult == ENFindResult.Nearest)
                                        {
                                            // Picks the match with the smallest distance from the
                                            // service's image center; strict less-than keeps the
                                            // first of equal distances.
                                            double temp = Double.MaxValue;
                                            int index = 0;
                                            for (int xp = 0; xp < nr; xp++)
                                            {
                                                double temp1 = service.CalculateDistanceFromImageCenter(row[xp], column[xp]);
                                                if (temp1 < temp)
                                                {
                                                    temp = temp1;
                                                    index = xp;
                                                }
                                            }
                                            // Only the chosen match is stored, as single values.
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.BestScore)
                                        {
                                            // Starting at Double.MinValue lets the first score win
                                            // the first comparison; ties keep the earliest match.
                                            // Example: scores 0.8, 0.9, 0.9 select index 1.
                                            double temp = Double.MinValue;
                                            int index = 0;
                                            for (int xp = 0; xp < nr; xp++)
                                            {
                                                double temp1 = score[xp];
                                                if (temp1 > temp)
                                                {
                                                    temp = temp1;
                                                    index = xp;
                                                }
                                            }
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.LowestScore)
                                        {
                                            // Lowest score, starting from Double.MaxValue; ties
                                            // keep the earliest match.
                                            double temp = Double.MaxValue;
                                            int index = 0;
                                            for (int xp = 0; xp < nr; xp++)
                                            {
                                                double temp1 = score[xp];
                                                if (temp1 < temp)
                                                {
                                                    temp = temp1;
                                                    index = xp;
                                                }
                                            }
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.SmallestScale)
                                        {
                                            // Smallest scale; ties keep the earliest. Example:
                                            // scales 1.1, 0.95, 1.0 select index 1.
                                            double temp = Double.MaxValue;
                                            int index = 0;
                                            for (int xp = 0; xp < nr; xp++)
                                            {
                                                double temp1 = scale[xp];
                                                if (temp1 < temp)
                                                {
                                                    temp = temp1;
                                                    index = xp;
                                                }
                                            }
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.LargestScale)
                                        {
                                            // Largest scale, starting from Double.MinValue; ties
                                            // keep the earliest match.
                                            double temp = Double.MinValue;
                                            int index = 0;
                                            for (int xp = 0; xp < nr; xp++)
                                            {
                                                double temp1 = scale[xp];
                                                if (temp1 > temp)
                                                {
                                                    temp = temp1;
                                                    index = xp;
                                                }
                                            }
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.OptimalScale)
                                        {
                                            // Optimal means the scale closest to 1 in either
                                            // direction. Example: scales 0.9, 1.05, 1.2 give
                                            // distances 0.1, 0.05, 0.2, so index 1 is chosen;
                                            // FindIndex returns the first of any tie.
                                            double optimal = result.Min(o => Math.Abs((o.Scale - 1)));
                                            int index = result.FindIndex(p => Math.Abs((p.Scale - 1)) == optimal);
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.SmallestAngle)
                                        {
                                            // This selects by the smallest angle.
                                            // Ties go to the first match with that angle.
                                            double smallestangle = result.Min(o => o.Angle);
                                            int index = result.FindIndex(p => p.Angle == smallestangle);
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.LargestAngle)
                                        {
                                            // This selects by the largest angle.
                                            double maxangle = result.Max(o => o.Angle);
                                            // FindIndex returns the first match holding the
                                            // maximum angle when several share it.
                                            int index = result.FindIndex(p => p.Angle == maxangle);
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }
                                        else if (shapemodel.FindResult == ENFindResult.ClosestToZero)
                                        {
                                            // Compares absolute angles, so -0.05 beats 0.08
                                            // radians; ties go to the first match.
                                            double optimal = result.Min(o => Math.Abs(o.Angle));
                                            int index = result.FindIndex(p => Math.Abs(p.Angle) == optimal);
                                            processdata.SetShapeModelResults(row[index], column[index], angle[index], score[index], scale[index]);
                                        }

                                        // Read back from processdata, so the stored match or
                                        // matches, not the full filtered set, are what the
                                        // progress message reports and what become the input
                                        // region.
                                        processdata.GetShapeModelResults(out HTuple shapeModelRows,
                                                out HTuple shapeModelCols, out HTuple shapeModelAngles,
                                                out HTuple shapeModelScores, out HTuple shapeModelScales);
                                        Utils.ReportProgress($@"Shapemodel found, score(s): '{shapeModelScores}'");
                                        // processdata is cast to ImageProcessingData for the
                                        // region update; readshapemodel is still open here, which
                                        // is why this call sits inside its using block.
                                        SetShapeModelresultsAsInPutRegion(processdata as ImageProcessingData,
                                            shapemodel.Subtract, readshapemodel,
                                            shapeModelRows,
                                            shapeModelCols, shapeModelAngles, shapeModelScores,
                                            shapeModelScales);
                                    }
                                }
                            }
                        }
                    }
                }
                // Disposed on each path through the outer branch, including when the search was
                // skipped.
                processdatainput?.Dispose();
            }

            return shapefound;
        }

        /// <summary>
        /// Turns each match into a filled region of the model's level-1 contours placed at the
        /// match's position, angle and scale, and unites them. The union then replaces InputRegion
        /// when subtract is set, or is added to the existing InputRegion otherwise. Returns without
        /// change if the model or any result tuple is null, or if there are no rows.
        /// </summary>
        private static void SetShapeModelresultsAsInPutRegion(ImageProcessingData imageData, bool subtract, HShapeModel model, HTuple rows, HTuple cols, HTuple angles, HTuple scores, HTuple scales)
        {

            if (model == null || rows == null || cols == null || angles == null || scores == null || scales == null)
                return;
            using (var regionobjectmodel = model.GetShapeModelContours(1))
            {

                int nr = rows.Length;
                if (nr > 0)
                {
                    HObject regionobject = null;
                    //from one region
                    for (int xp = 0; xp < nr; xp++)
                    {
                        // The contours are given relative to the model's reference point, so the
                        // rigid transform maps row 0, column 0, angle 0 to the match pose.
                        // Example: a match at row 100, column 200, angle 0.1 turns the contour by
                        // 0.1 radians and moves its reference point to (100, 200).
                        var newhommat = new HHomMat2D();
                        newhommat.VectorAngleToRigid(0, 0, 0, rows[xp].D, cols[xp].D, angles[xp].D);
                        // Local scaling applies the match scale in the model's own frame before
                        // the rigid move, so a scale of 1.2 enlarges the contour by 20 percent
                        // about its reference point; the moved contour is then filled into a
                        // region.
                        HOperatorSet.GenRegionContourXld(
                            regionobjectmodel.AffineTransContourXld(newhommat.HomMat2dScaleLocal(scales[xp].D, scales[xp].D))
                          , out var affineregion, "filled");
                        // The first region starts the union; each later one is united with the
                        // running result.
                        if (xp == 0)
                        {
                            regionobject = new HObject(affineregion);
                        }
                        else
                        {
                            HOperatorSet.Union2(regionobject, affineregion, out regionobject);
                        }

                        affineregion?.Dispose();
                    }


                    // An empty union leaves InputRegion as it was.
                    if (!imageData.IsRegionEmpty(regionobject))
                    {
                        // Subtract mode replaces the input region with the matches; otherwise the
                        // matches are united with the current input region, so its earlier parts
                        // stay included.
                        if (subtract)
                        {
                            imageData.InputRegion = regionobject;
                            regionobject.Dispose();
                        }
                        else
                        {
                            HOperatorSet.Union2(imageData.InputRegion, regionobject, out
                                HObject newcombiregion);
                            imageData.InputRegion = newcombiregion;
                            regionobject.Dispose();
                            newcombiregion?.Dispose();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the commands from the first up to and including selcommand on one
        /// ImageProcessingData built from the grabbed image, each command working on the state the
        /// ones before it left. Throws a ComputerVisionException flagged for a message box when
        /// there are no commands or no image, and never returns null.
        /// </summary>
        private static IImageProcessingData Execute(IList<IImageProcessingCommand> proglist,
            IImageProcessingCommand selcommand, HalconViewAreaDrawService service)
        {

            if (proglist == null || proglist.Count == 0)
            {
                ComputerVisionException cev = new ComputerVisionException(@"No Halcon script", ApplicationErrors.ExternalModuleError);
                cev.ShowInMessageBox = true;
                throw cev;
            }

            var imageobject = service.GrabbedImage();
            if (imageobject == null)
            {
                ComputerVisionException cev = new ComputerVisionException(@"No image to operate on", ApplicationErrors.ExternalModuleError);
                cev.ShowInMessageBox = true;
                throw cev;
            }
            ImageProcessingData executedataobject = new ImageProcessingData(imageobject);
            // A selcommand that IndexOf cannot find gives -1, and then the whole list runs.
            // Example: with five commands and selcommand at index 2, commands 0, 1 and 2 run.
            int index = proglist.IndexOf(selcommand);
            if (index < 0)
                index = proglist.Count - 1;
            for (int i = 0; i <= index; i++)
                proglist[i].HandleImageProcessingCommand(executedataobject, service);
            return executedataobject;
        }
        /// <summary>
        /// Reports progress, runs the commands, hands the resulting data to the service, and
        /// redraws the unreduced processed image only when redraw is set.
        /// </summary>
        internal static IImageProcessingData Execute(ImageProcessingProgram program,
            IImageProcessingCommand selcommand, HalconViewAreaDrawService service, bool redraw)
        {
            Utils.ReportProgress(@"Executing image recognition");
            IImageProcessingData dataobject = Execute(program.ImageProcessingCommandList, selcommand, service);
            // The private Execute throws rather than returning null, so this check passes whenever
            // it is reached.
            if (dataobject != null)
                service.SetProcessingData(dataobject);
            if (redraw)
                service.Redraw(ENShowStates.UnreducedProcessedImage, null);
            return dataobject;
        }

        /// <summary>
        /// Points the service at an image file, prepares it, and runs the whole program on it,
        /// since selcommand is passed as null. The progress message is written even when service is
        /// null and nothing runs.
        /// </summary>
        internal static IImageProcessingData Analysis(ImageProcessingProgram program, HalconViewAreaDrawService service,
            string imageFileName, ENShowStates showstate)
        {
            WELRORA.UtilsManaged.Utils.ReportProgress($"Analysing '{Path.GetFileName(imageFileName)}' ...");
            if (service == null)
                return null;
            service.SetImageFilePath(imageFileName);
            service.PrepareImage();
            return Analysis(program, null, service, showstate);
        }



        /// <summary>
        /// Clears previous results, runs the program up to selcommand without the built-in redraw,
        /// redraws once in the caller's showstate, and archives the run when the service asks for
        /// documentation.
        /// </summary>
        internal static IImageProcessingData Analysis(ImageProcessingProgram program, IImageProcessingCommand selcommand,
        HalconViewAreaDrawService service, ENShowStates showstate)
        {
            if (service == null)
                return null;
            service.ClearResults();
            // redraw is false so the view is drawn only once, in showstate rather than as the
            // unreduced processed image.
            IImageProcessingData dataobject = Execute(program, selcommand, service, false);
            if (dataobject == null)
                return null;
            //show results
            System.Diagnostics.Trace.WriteLine(@"HalconExecuteImageProcessing.Analysis");
            service.Redraw(showstate, null);
            if (service.IsDocumentationRequired())
                DocumentAnalysis(service, program, showstate);
            return dataobject;
        }

        /// <summary>
        /// Archives one analysis. The image is copied over the default result file path and the
        /// service documents the shown state. The image, result file and program are then gathered
        /// in a folder named from the current time, zipped into halconpath, and the folder is
        /// removed. Nothing happens when the image file does not exist.
        /// </summary>
        static void DocumentAnalysis(HalconViewAreaDrawService service, ImageProcessingProgram program, ENShowStates showstate)
        {
            string imagefile = service.GetImageFilePath();
            string halconpath = service.GetHalconPath();
            string resultfilename = ImageProcessingProgram.GetDefaultResultFilePath(halconpath);
            if (File.Exists(imagefile))
            {
                string imagefilename = Path.GetFileName(imagefile);
                if (resultfilename == null || imagefilename == null)
                    return;
                // Overwrite is allowed here, so each analysis replaces the previous result file.
                File.Copy(imagefile, resultfilename, true);
                service.Document(showstate);

                // File.Copy without overwrite and ZipFile.CreateFromDirectory both throw when
                // their target already exists, so each run needs a process name not used before.
                string processname = VersionIndependent.HalconVersionIndependent.GetProcessnameFromDateTime(DateTime.Now);
                string processpath = Path.Combine(halconpath, processname);
                Directory.CreateDirectory(processpath);

                //copy image file and result file
                File.Copy(imagefile, Path.Combine(processpath, imagefilename));
                // The result file is copied only if it still exists after service.Document has
                // run.
                if (File.Exists(resultfilename))
                    File.Copy(resultfilename, Path.Combine(processpath, Path.GetFileName(resultfilename)));
                //we save our image processing program in the folder
                program.SaveImageProcessingProgram(Path.Combine(processpath, string.Format("{0}.aoi.xml", processname)));
                // The zip is written to halconpath, outside processpath, so deleting the folder
                // afterwards leaves only the archive.
                ZipFile.CreateFromDirectory(processpath, Path.Combine(halconpath, string.Format("{0}.zip", processname)));
                // remove the processing
                Directory.Delete(processpath, true);
            }
        }




    }
}
