/*
 * Teaches, stores and searches HALCON scaled shape models, and runs image-processing programs
 * against a grabbed image. Teaching builds an HShapeModel from an image or from a region's
 * contours. SerializeShapeModel then writes the model and teach region onto the ShapeModel object
 * as byte arrays and, for linked models, registers the teach parameters in the shared
 * ShapeModelDictionarySingleton. FindShapeModel deserializes those bytes, searches the processed
 * image held by IImageProcessingData, keeps one or all matches according to FindResult, stores
 * them on the data and turns them into the next input region. Execute and Analysis run a program's
 * command list in order on one ImageProcessingData and hand the result to the
 * HalconViewAreaDrawService for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HalconDotNet;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.Helpers;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon13.PatternRecognition.Services
{
    /// <summary>
    /// The class has no fields; apart from the shape model dictionary singleton, every method works
    /// only on the objects passed in.
    /// </summary>
    public static class HalconExecuteImageProcessing
    {
        /// <summary>
        /// Reads the red, green and blue plane pointers and the size of a HALCON image, then builds
        /// a System.Drawing.Bitmap from those three planes, so the image must have three channels
        /// for GetImagePointer3 to succeed.
        /// </summary>
        internal static System.Drawing.Bitmap HObject2Bitmap(HObject myHObject)
        {
            HTuple pointerRed, pointerGreen, pointerBlue, type, width, height;
            HOperatorSet.GetImagePointer3(myHObject, out pointerRed, out pointerGreen, out pointerBlue, out type, out width, out height);
            return WELRORA.Halcon.VersionIndependentII.HalconVersionIndependent.HalconInMemoryBitmap2Bitmap(width.I, height.I, pointerRed.IP, pointerGreen.IP, pointerBlue.IP);
        }

        #region ShapeModel
        /// <summary>
        /// Persists a freshly created model onto shapemodel: the optional teach region and the
        /// model go into TeachedRegion and TeachedShapeModel as serialized bytes, and the teach
        /// parameters are stored in the singleton dictionary only for linked models. Does nothing
        /// if shapemodel or model is null; a null region leaves TeachedRegion untouched, so an
        /// earlier region survives.
        /// </summary>
        private static void SerializeShapeModel(ShapeModel shapemodel, HObject region, HShapeModel model)
        {
            if (shapemodel == null || model == null) { return; }

            if (region != null)
            {
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                {
                    region.Serialize(ms);
                    shapemodel.TeachedRegion = ms.ToArray();
                }
            }

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                model.Serialize(ms);
                shapemodel.TeachedShapeModel = ms.ToArray();
                byte[] teachparameters = TeachShapeModelHelper.TeachParametersFromShapeModel(shapemodel);

                // The dictionary is created lazily so the Count and AddShapeModel calls below
                // never see null; this happens even for unlinked models.
                if (ShapeModelDictionarySingleton.Instance.ShapeModelDictionary == null)
                {
                    ShapeModelDictionarySingleton.Instance.SetDictionary(new Dictionary<string, byte[]>());
                }

                // Unlinked models keep their serialized bytes on the object but are not registered
                // under a name.
                if (!shapemodel.ShapeModelLinked) { return; }

                // The first linked model gets a generated name: with an empty dictionary Count + 1
                // is 1, giving "Shapemodel 1", which overwrites any Name already set. Every later
                // model is registered under its existing Name.
                if (ShapeModelDictionarySingleton.Instance.ShapeModelDictionary.Count == 0)
                {
                    string name = string.Format("Shapemodel {0}", ShapeModelDictionarySingleton.Instance.ShapeModelDictionary.Count + 1);
                    shapemodel.Name = name;
                    ShapeModelDictionarySingleton.Instance.AddShapeModel(name, teachparameters);
                    return;
                }

                ShapeModelDictionarySingleton.Instance.AddShapeModel(shapemodel.Name, teachparameters);
            }
        }

        /// <summary>
        /// Teach een shapemodel
        /// </summary>
        /// <param name="imageobject">afbeelding te leren</param>
        /// <param name="region">leerregio</param>
        internal static void TeachShapeModel(HObject imageobject, object region, ShapeModel shapemodel)
        {
            // Cleared first so that, if model creation below throws, the object carries no stale
            // model from an earlier teach.
            shapemodel.TeachedShapeModel = null;
            HShapeModel model = new HShapeModel();
            HImage image = new HImage(imageobject);

            //Contrast parameter bepalen
            string contrastvalue = string.Empty;
            // Defaults to three zeros; the test further down treats an all-zero tuple as no
            // hysteresis and falls through to the single-contrast branches.
            HTuple contrastHysteresis = new HTuple(new int[3]);

            // Hysteresis contrast is used when any of ContrastLow, ContrastHigh or ContrastMinSize
            // is non-zero, e.g. 10, 30 and 15 give the tuple [10, 30, 15]. Otherwise a single
            // contrast string is prepared: "auto" when ContrastLevel is 0, or else that level as
            // text.
            if (shapemodel.ContrastHigh == 0 && shapemodel.ContrastLow == 0 && shapemodel.ContrastMinSize == 0)
            {
                if (shapemodel.ContrastLevel == 0)
                    contrastvalue = "auto";
                else
                    contrastvalue = shapemodel.ContrastLevel.ToString();
            }
            else
            {
                contrastHysteresis = new HTuple(new int[] { shapemodel.ContrastLow, shapemodel.ContrastHigh, shapemodel.ContrastMinSize });
            }

            // contrast and mincontrast choose among the branches below; a mincontrast of 0 is sent
            // as the string "auto" through nonmincontrast.
            int contrast = (int)shapemodel.ContrastLevel;
            int mincontrast = shapemodel.TeachedMinContrast;
            string nonmincontrast = "";
            if (mincontrast == 0) { nonmincontrast = "auto"; }

            // Automatic contrast overrides the level: the contrast string becomes the
            // ENAutoContrasts value and contrast is forced to 0, so a branch passing contrastvalue
            // is taken instead of a numeric one. It has no effect when a hysteresis tuple is set,
            // because that case is checked first.
            if (shapemodel.ContrastAuto)
            {
                contrastvalue = shapemodel.ENAutoContrasts.ToString();
                contrast = 0;
            }

            //Skip en levels bepalen
            int levels = shapemodel.TeachMaxNumberOfLevels;

            // Without hysteresis there are four outcomes: ContrastLevel 0, TeachedMinContrast 0
            // and ContrastAuto off send "auto" and "auto"; ContrastLevel 25 with
            // TeachedMinContrast 5 sends 25 and 5. In every call the angles are converted from
            // degrees to radians, and angle step, scale step and optimization stay "auto".
            if ((int)contrastHysteresis[0] != 0 || (int)contrastHysteresis[1] != 0 || (int)contrastHysteresis[2] != 0)
            {
                if (mincontrast == 0)
                {
                    //levels mincontrast scale
                    model.CreateScaledShapeModel(image, levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", shapemodel.TeachMetric.ToString(), contrastHysteresis, nonmincontrast);
                }
                else
                {
                    //levels scale
                    model.CreateScaledShapeModel(image, levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", shapemodel.TeachMetric.ToString(), contrastHysteresis, mincontrast);
                }
            }
            else
            {
                if (contrast == 0 && mincontrast == 0)
                {
                    //naive shapemodel
                    model.CreateScaledShapeModel(image, levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", shapemodel.TeachMetric.ToString(), contrastvalue, nonmincontrast);
                }
                else if (contrast == 0 && mincontrast > 0)
                {
                    //levels mincontrast
                    model.CreateScaledShapeModel(image, levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", shapemodel.TeachMetric.ToString(), contrastvalue, mincontrast);
                }
                else if (contrast > 0 && mincontrast == 0)
                {
                    //levels contrast
                    model.CreateScaledShapeModel(image, levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", shapemodel.TeachMetric.ToString(), contrast, nonmincontrast);
                }
                else
                {
                    //levels contrast mincontrast
                    model.CreateScaledShapeModel(image, levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", shapemodel.TeachMetric.ToString(), contrast, mincontrast);
                }
            }

            // region is typed object here and is kept only when it is an HObject; any other value
            // arrives as null, so no TeachedRegion is written. The model is disposed after its
            // bytes are stored, leaving the serialized copy as the only form of the taught model.
            SerializeShapeModel(shapemodel, region as HObject, model);
            model.Dispose();
        }

        //Helper for managed Shape models, Tuple to Byte Array
        public static byte[] TupleToByteArray(HTuple tuple)
        {
            // Serializes the tuple in HALCON's own format into a byte array; ByteArrayToTuple
            // reverses it.
            byte[] result = null;
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                tuple.Serialize(ms);
                result = ms.ToArray();
            }

            return result;
        }

        //Helper for managed Shape models, Byte Array to Tuple
        public static HTuple ByteArrayToTuple(byte[] bytearray)
        {
            // Reads back a tuple written by TupleToByteArray; a null array makes the MemoryStream
            // constructor throw ArgumentNullException.
            HTuple output = null;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytearray))
            {
                output = HTuple.Deserialize(stream);
            }

            return output;
        }

        internal static void TeachShapeModelfromRegion(HObject region, ShapeModel shapemodel)
        {
            // Cleared for the same reason as in TeachShapeModel, so a failed teach leaves no
            // earlier model behind.
            shapemodel.TeachedShapeModel = null;
            int levels = shapemodel.TeachMaxNumberOfLevels;
            HObject xlds;
            // The model is taught from contours rather than gray values: "border_holes" takes the
            // region's outer border and the borders of its holes, so inner edges become part of
            // the model too.
            HOperatorSet.GenContourRegionXld(region, out xlds, "border_holes");
            int mincontrast = shapemodel.TeachedMinContrast;

            // Region-based models get a minimum contrast of 10 when none is taught, instead of the
            // "auto" used when teaching from an image.
            if (mincontrast == 0) { mincontrast = 10; }

            HShapeModel model = new HShapeModel();

            // A level count of 0 is sent as "auto". The metric here is always use_polarity,
            // whatever TeachMetric is set to.
            if (levels == 0)
            {
                model.CreateScaledShapeModelXld(new HXLDCont(xlds), "auto", SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", ENMetric.use_polarity.ToString(), mincontrast);
            }
            else
            {
                model.CreateScaledShapeModelXld(new HXLDCont(xlds), levels, SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleStart), SiUnitsBase.RadiansFromDegrees(shapemodel.TeachAngleExtend), "auto", shapemodel.TeachMinScale, shapemodel.TeachMaxScale, "auto", "auto", ENMetric.use_polarity.ToString(), mincontrast);
            }

            // The source region is stored as TeachedRegion; the XLD contours are disposed only
            // after the model has been serialized.
            SerializeShapeModel(shapemodel, region, model);
            model.Dispose();
            if (xlds != null) xlds.Dispose();
        }

        /// <summary>
        /// Returns the taught model's contours at pyramid level 1, the full-resolution level, or
        /// null when nothing has been taught. The temporary deserialized model is disposed here;
        /// the returned contours belong to the caller.
        /// </summary>
        internal static HXLDCont ShapeModelToContour(ShapeModel shapemodel)
        {
            HXLDCont contours = null;
            if (shapemodel == null) return null;
            if (shapemodel.TeachedShapeModel == null) return null;

            using (var ms = new System.IO.MemoryStream(shapemodel.TeachedShapeModel))
            {
                HShapeModel model = HShapeModel.Deserialize(ms);

                contours = model.GetShapeModelContours(1);

                model.Dispose();
            }

            return contours;
        }

        /// <summary>
        /// Reports the parameters stored inside the serialized model rather than the settings on
        /// shapemodel, which can differ where "auto" values were resolved while teaching.
        /// TeachedShapeModel must be set, since a null array makes the MemoryStream constructor
        /// throw. Outputs start as 0 or an empty metric and stay so if deserialization yields null.
        /// </summary>
        internal static void GetShapeModelParameters(ShapeModel shapemodel, out HTuple levels, out HTuple angleStart, out HTuple angleExtend, out HTuple angleStep, out HTuple scaleMin, out HTuple scaleMax, out HTuple scaleStep, out HTuple metric, out HTuple mincontrast)
        {
            levels = angleStart = angleExtend = angleStep = scaleMin = scaleMax = scaleStep = 0;
            metric = "";
            mincontrast = 0;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(shapemodel.TeachedShapeModel))
            {
                HShapeModel model = HShapeModel.Deserialize(ms);
                if (model != null)
                {
                    HOperatorSet.GetShapeModelParams(model, out levels, out angleStart, out angleExtend, out angleStep, out scaleMin,
                                                     out scaleMax, out scaleStep, out metric, out mincontrast);
                    model.Dispose();
                }
            }
        }

        /// <summary>
        /// Searches the processed image for the taught model and returns true when at least one
        /// match survives filtering. It picks the image to search, builds the search parameters and
        /// runs FindScaledShapeModel, then filters by MinScore. Unless FindResult is All or only
        /// one match is left, it keeps one match. It stores the result on processdata and finally
        /// replaces or extends the input region with the matched shapes. Returns false without
        /// searching when the input region is empty, no image is available or no model is taught.
        /// </summary>
        internal static bool FindShapeModel(IImageProcessingData processdata, ShapeModel shapemodel, HalconViewAreaDrawService service)
        {
            bool shapemodelfound = false;
            if (!processdata.IsRegionEmpty(processdata.InputRegion))
            {
                HObject regiontosearch = null;
                // With Subtract the search is limited to InputRegion on the reduced processed
                // image; without it the whole unreduced processed image is searched, and
                // InputRegion only has to be non-empty.
                if (shapemodel.Subtract)
                {
                    HOperatorSet.ReduceDomain(processdata.ReducedProcessedImage, processdata.InputRegion, out regiontosearch);
                }
                else
                { //expected subtract False
                    if (processdata.UnreducedProcessedImage != null)
                    {
                        regiontosearch = new HObject(processdata.UnreducedProcessedImage);
                    }
                }

                if (regiontosearch != null && !processdata.IsRegionEmpty(regiontosearch))
                {
                    if (shapemodel.TeachedShapeModel != null)
                    {
                        // The tuple holds the FindSubPixel mode and, when FindMaxDeformation is 1
                        // or more, a second entry: FindMaxDeformation 2 adds "max_deformation 2".
                        // Below 1 only the sub-pixel mode is passed.
                        HTuple max_deformation = new HTuple(new[] { "", "" });
                        if (shapemodel.FindMaxDeformation >= 1)
                        {
                            string maxDeformationString = string.Format("max_deformation {0}", shapemodel.FindMaxDeformation);
                            max_deformation = new HTuple(new[] { shapemodel.FindSubPixel.ToString(), maxDeformationString });
                        }
                        else
                        {
                            max_deformation = new HTuple(shapemodel.FindSubPixel.ToString());
                        }

                        HTuple levels = new HTuple(shapemodel.FindNrLevels);

                        // Find angles are set in degrees and converted to radians for HALCON; the
                        // scale range searched is the teach range, TeachMinScale to TeachMaxScale.
                        double findhalconanglestart = SiUnitsBase.RadiansFromDegrees(shapemodel.FindAngleStart);
                        double findhalconangleextend = SiUnitsBase.RadiansFromDegrees(shapemodel.FindAngleExtend);

                        using (var ms = new System.IO.MemoryStream(shapemodel.TeachedShapeModel))
                        {
                            // The model must stay alive to the end of this block, because
                            // SetShapeModelresultsAsInPutRegion below takes its contours.
                            using (HShapeModel model = HShapeModel.Deserialize(ms))
                            {
                                using (HImage reducedimage = new HImage(regiontosearch))
                                {
                                    HTuple rows;
                                    HTuple cols;
                                    HTuple angles;
                                    HTuple scores;
                                    HTuple scales;
                                    // rows, cols, angles, scales and scores come back as parallel
                                    // tuples with one entry per match.
                                    model.FindScaledShapeModel(reducedimage, findhalconanglestart, findhalconangleextend, shapemodel.TeachMinScale, shapemodel.TeachMaxScale, shapemodel.FindMinScore, shapemodel.FindNrMatches, shapemodel.FindMaxOverlap, max_deformation, levels, shapemodel.FindGreediniss, out rows, out cols, out angles, out scales, out scores);

                                    if (rows?.Length > 0) //shapemodel found
                                    {
                                        // Matches are merged into one record each. An empty list
                                        // here while rows had entries reports the angle warning,
                                        // and then leaves resultcount at 0 so the method returns
                                        // false.
                                        List<TeachShapeModelHelper.ShapeModelResult> shapemodelresult = TeachShapeModelHelper.FromShapeModelSeparatedResultsToCombined(rows, cols, angles, scales, scores);

                                        if (shapemodelresult.Count == 0)
                                        {
                                            Utils.ReportProgress(string.Format("Shapemodel found, but no results found with an angle between {0} and {1} degrees! Adjust the start angle or extend angle in the find settings.", SiUnitsBase.DegreesFromRadians(findhalconanglestart), SiUnitsBase.DegreesFromRadians(findhalconangleextend)));
                                        }

                                        // A second, stricter score filter: when MinScore is above
                                        // FindMinScore, e.g. 0.7 against 0.5, a match scoring 0.6
                                        // passed the search but is dropped here. When MinScore is
                                        // not higher the list is kept as found.
                                        if (shapemodel.MinScore > shapemodel.FindMinScore)
                                        {
                                            shapemodelresult = shapemodelresult.Where(r => r.Score >= shapemodel.MinScore).ToList();
                                        }

                                        // The filtered list is split back into arrays that replace
                                        // the HALCON tuples, so from here on the arrays and
                                        // shapemodelresult describe the same filtered matches.
                                        TeachShapeModelHelper.FromShapeModelCombinedToSeperatedResults(shapemodelresult, out double[] probrows, out double[] probcols, out double[] probangles, out double[] probscales, out double[] probscores);
                                        rows = probrows;
                                        cols = probcols;
                                        angles = probangles;
                                        scores = probscores;
                                        scales = probscales;

                                        // resultcount can be 0 after the MinScore filter; then
                                        // nothing is stored and the input region is left as it
                                        // was.
                                        int resultcount = rows.Length;

                                        if (resultcount > 0)
                                        {
                                            shapemodelfound = true;

                                            // In this case the whole tuples are stored, so with
                                            // All every remaining match is kept and not
                                            // just one.
                                            if (resultcount == 1 || shapemodel.FindResult == ENFindResult.All)
                                            {
                                                // A single match is stored the same way as All,
                                                // since there is nothing to choose between.
                                                processdata.SetShapeModelResults(rows, cols, angles, scores, scales);
                                            }
                                            else
                                            {
                                                // Each selection below scans the matches and keeps
                                                // the first index that reaches the best value,
                                                // because all comparisons are strict and FindIndex
                                                // returns the first hit; ties go to the earlier
                                                // match. Nearest uses the service's distance from
                                                // the image centre, e.g. distances 40, 12 and 12
                                                // select index 1.
                                                if (shapemodel.FindResult == ENFindResult.Nearest)
                                                {
                                                    double mindis = double.MaxValue;
                                                    int index = 0;

                                                    for (int i = 0; i < resultcount; i++)
                                                    {
                                                        double dis = service.CalculateDistanceFromImageCenter(rows[i], cols[i]);

                                                        if (dis < mindis)
                                                        {
                                                            mindis = dis;
                                                            index = i;
                                                        }
                                                    }

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.BestScore)
                                                {
                                                    // Highest score wins; e.g. scores 0.82, 0.95 and
                                                    // 0.90 select index 1.
                                                    double maxscore = double.MinValue;
                                                    int index = 0;
                                                    for (int i = 0; i < resultcount; i++)
                                                    {
                                                        if (scores[i].D > maxscore)
                                                        {
                                                            maxscore = scores[i].D;
                                                            index = i;
                                                        }
                                                    }

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.LowestScore)
                                                {
                                                    // Lowest score wins; starting at double.MaxValue
                                                    // makes sure the first match is taken before any
                                                    // comparison can fail.
                                                    double minscore = double.MaxValue;
                                                    int index = 0;
                                                    for (int i = 0; i < resultcount; i++)
                                                    {
                                                        if (scores[i].D < minscore)
                                                        {
                                                            minscore = scores[i].D;
                                                            index = i;
                                                        }
                                                    }

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.SmallestScale)
                                                {
                                                    // Smallest scale wins; the running value starts at
                                                    // double.MaxValue so that the first scale always
                                                    // replaces it.
                                                    double maxscale = double.MaxValue;
                                                    int index = 0;
                                                    for (int i = 0; i < resultcount; i++)
                                                    {
                                                        if (scales[i].D < maxscale)
                                                        {
                                                            maxscale = scales[i].D;
                                                            index = i;
                                                        }
                                                    }

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.LargestScale)
                                                {
                                                    // Largest scale wins, starting from double.MinValue
                                                    // so that the first scale always replaces it.
                                                    double maxscale = double.MinValue;
                                                    int index = 0;
                                                    for (int i = 0; i < resultcount; i++)
                                                    {
                                                        if (scales[i].D > maxscale)
                                                        {
                                                            maxscale = scales[i].D;
                                                            index = i;
                                                        }
                                                    }

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.OptimalScale)
                                                {
                                                    // Optimal means the scale closest to 1: scales 0.9,
                                                    // 1.05 and 1.2 deviate by 0.1, 0.05 and 0.2, so
                                                    // index 1 is chosen. The index comes from
                                                    // shapemodelresult and is applied to the arrays
                                                    // rebuilt from it.
                                                    double optimal = shapemodelresult.Min(o => Math.Abs(o.Scale - 1));
                                                    int index = shapemodelresult.FindIndex(p => Math.Abs(p.Scale - 1) == optimal);

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.SmallestAngle)
                                                {
                                                    // Smallest and largest angle compare the signed
                                                    // Angle values, so -0.4 counts as smaller than 0.1.
                                                    double smallestangle = shapemodelresult.Min(o => o.Angle);
                                                    int index = shapemodelresult.FindIndex(p => p.Angle == smallestangle);
                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.LargestAngle)
                                                {
                                                    double maxangle = shapemodelresult.Max(o => o.Angle);
                                                    int index = shapemodelresult.FindIndex(p => p.Angle == maxangle);
                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                                else if (shapemodel.FindResult == ENFindResult.ClosestToZero)
                                                {
                                                    // Closest to zero compares absolute angles: between
                                                    // -0.4 and 0.1 it picks 0.1, where SmallestAngle
                                                    // would pick -0.4.
                                                    double optimal = shapemodelresult.Min(o => Math.Abs(o.Angle));
                                                    int index = shapemodelresult.FindIndex(p => Math.Abs(p.Angle) == optimal);

                                                    processdata.SetShapeModelResults(rows[index], cols[index], angles[index], scores[index], scales[index]);
                                                }
                                            }

                                            // The stored results are read back so the report and
                                            // the region step use exactly what was kept, either
                                            // all matches or the single chosen one.
                                            processdata.GetShapeModelResults(out HTuple row, out HTuple col, out HTuple angle, out HTuple score, out HTuple scale);
                                            Utils.ReportProgress(string.Format("Shapemodel found, score(s): '{0}'", score));

                                            // The kept matches become the next input region; this
                                            // call has to stay inside the model's using block
                                            // because the contours come from model.
                                            SetShapeModelresultsAsInPutRegion(processdata as ImageProcessingData, shapemodel.Subtract, model, row, col, angle, score, scale);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Disposed whether the search ran or was skipped, once the image is no longer
                // needed.
                if (regiontosearch != null) { regiontosearch.Dispose(); }
            }

            return shapemodelfound;
        }

        /// <summary>
        /// Turns matches into a region: the model contours at full resolution are filled and
        /// unioned after being placed on each match. Any null argument, no matches or an empty
        /// union leaves InputRegion unchanged. With subtract the union replaces InputRegion;
        /// otherwise it is added to the existing InputRegion.
        /// </summary>
        private static void SetShapeModelresultsAsInPutRegion(ImageProcessingData imageData, bool subtract, HShapeModel model, HTuple rows, HTuple cols, HTuple angles, HTuple scores, HTuple scales)
        {
            if (model == null || rows == null || cols == null || angles == null || scores == null || scales == null) { return; }

            using (HXLDCont modelcontours = model.GetShapeModelContours(1))
            {
                int shapemodelfound = rows.Length;
                if (shapemodelfound > 0)
                {
                    HObject resultingregion = null;

                    for (int i = 0; i < shapemodelfound; i++)
                    {
                        HHomMat2D matrix = new HHomMat2D();
                        // The rigid transform moves contours from the model origin (0, 0, 0) to
                        // the match's row, column and angle; HomMat2dScaleLocal then applies the
                        // match scale in model coordinates, before that rotation and translation.
                        matrix.VectorAngleToRigid(0, 0, 0, rows[i].D, cols[i].D, angles[i].D);

                        HObject region;
                        HOperatorSet.GenRegionContourXld(modelcontours.AffineTransContourXld(matrix.HomMat2dScaleLocal(scales[i].D, scales[i].D)), out region, "filled");

                        // The first filled region seeds the union and each later one is merged
                        // into it, e.g. three matches give one region covering all three shapes.
                        if (i == 0)
                        {
                            resultingregion = new HObject(region);
                        }
                        else
                        {
                            HOperatorSet.Union2(resultingregion, region, out resultingregion);
                        }

                        region.Dispose();
                    }

                    if (!imageData.IsRegionEmpty(resultingregion))
                    {
                        if (subtract)
                        {
                            imageData.InputRegion = resultingregion;
                            resultingregion.Dispose();
                        }
                        else
                        {
                            HOperatorSet.Union2(imageData.InputRegion, resultingregion, out HObject result);
                            imageData.InputRegion = result;
                            resultingregion.Dispose();

                            if (result != null)
                            {
                                result.Dispose();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region execute
        /// <summary>
        /// Runs the command list on a new ImageProcessingData built from the grabbed image, from
        /// the first command up to and including selcommand. When the list is null or empty or no
        /// image is grabbed, it throws a ComputerVisionException flagged for a message box, so it
        /// never returns null.
        /// </summary>
        private static IImageProcessingData Execute(System.ComponentModel.BindingList<IImageProcessingCommand> proglist, IImageProcessingCommand selcommand, HalconViewAreaDrawService service)
        {
            if (proglist == null || proglist.Count == 0)
            {
                var ex = new ComputerVisionException("No Halcon script", ApplicationErrors.InvalidArgumentException);
                ex.ShowInMessageBox = true;
                throw ex;
            }

            HObject image = service.GrabbedImage();
            if (image == null)
            {
                var ex = new ComputerVisionException("No image to operate on", ApplicationErrors.InvalidArgumentException);
                ex.ShowInMessageBox = true;
                throw ex;
            }

            ImageProcessingData processdata = new ImageProcessingData(image);

            //Bepalen hoeveel commands moeten uitgevoerd worden
            int executeindex = proglist.IndexOf(selcommand);

            //Als het object niet in de procesorglist wordt gevonden
            //dan wordt alles uitgevoerd.
            if (executeindex < 0) { executeindex = proglist.Count - 1; }

            // Five commands with selcommand at index 2 run commands 0, 1 and 2; a selcommand not
            // in the list gives -1 and all five run. Every command shares the same processdata, so
            // each one sees the state left by those before it.
            for (int i = 0; i <= executeindex; i++)
            {
                proglist[i].HandleImageProcessingCommand(processdata, service);
            }

            return processdata;
        }

        /// <summary>
        /// Reports progress, runs the commands, hands the data to the service, and redraws the
        /// unreduced processed image only when redraw is true; Analysis passes false and redraws
        /// itself with its own show state.
        /// </summary>
        internal static IImageProcessingData Execute(ImageProcessingProgram program, IImageProcessingCommand selcommand, HalconViewAreaDrawService service, bool redraw)
        {
            Utils.ReportProgress("Executing image recognition");

            IImageProcessingData processdata = Execute(program.ImageProcessingCommandList, selcommand, service);
            if (processdata != null)
            {
                service.SetProcessingData(processdata);
            }

            if (redraw)
            {
                service.Redraw(ENShowStates.UnreducedProcessedImage, null);
            }

            return processdata;
        }

        /// <summary>
        /// Loads an image file into the service, then analyses it with the whole program, since no
        /// command is selected, and without test offsets. Returns null when service is null; the
        /// progress message is reported before that check.
        /// </summary>
        internal static IImageProcessingData Analysis(ImageProcessingProgram program, HalconViewAreaDrawService service, string imageFileName, ENShowStates showstate)
        {
            Utils.ReportProgress("Analysing '" + System.IO.Path.GetFileName(imageFileName) + "' ...");

            //Laad het bestand in het HWindowControl

            if (service == null) { return null; }
            service.SetImageFilePath(imageFileName);
            service.PrepareImage();

            return Analysis(program, null, service, showstate, null);
        }

        /// <summary>
        /// Clears the service's previous results, runs the program up to selcommand without the
        /// intermediate redraw, and attaches the test offsets to the data. It then redraws once in
        /// the requested show state, passing the program along. Returns null when service is null.
        /// </summary>
        internal static IImageProcessingData Analysis(ImageProcessingProgram program, IImageProcessingCommand selcommand, HalconViewAreaDrawService service, ENShowStates showstate, IImageProsessingTestOffsets offsets)
        {
            if (service == null) { return null; }

            service.ClearResults();

            IImageProcessingData processdata = Execute(program, selcommand, service, false);

            if (processdata == null) { return null; }

            processdata.TestOffsets = offsets;

            System.Diagnostics.Trace.WriteLine("HalconExecuteImageProcessing.Analysis");
            service.Redraw(showstate, program);

            return processdata;
        }
        #endregion
    }
}
