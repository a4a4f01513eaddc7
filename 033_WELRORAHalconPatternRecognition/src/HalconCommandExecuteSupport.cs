/*
 * Runs HALCON operators for the pattern-recognition pipeline: it sets up the HALCON memory caches,
 * creates the HALCON drawing service, view and view model, teaches and displays shape models, and
 * implements one executor per image-processing command. The executors share one working state, an
 * ImageProcessingData holding a reduced and an unreduced processed image, the current InputRegion,
 * a list of remembered regions and a list of measurements. A typical executor casts the
 * version-independent data to ImageProcessingData and computes a new HALCON object from those
 * properties. It assigns the result back to a property and then disposes its local handle. Regions
 * stored by RememberRegionExecute under a GuID are later found by that GuID in the measurement
 * commands, which append MeasurementData entries indexed by the list count at the time of adding.
 */
using HalconDotNet;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;
using WELRORA.Halcon.PatternRecognition;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.Halcon.PatternRecognition.ViewModel;
using WELRORA.Halcon.PatternRecognition.Views;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.PatternRecognition
{
    public class HalconCommandExecuteSupport : IHalconCommandExecuteSupport
    {
        /// <summary>
        /// Set by SetMemoryCache and cleared by ClearMemoryCache, so repeated SetMemoryCache calls
        /// skip the SetSystem calls until a clear has run.
        /// </summary>
        private bool _memorycachset = false;

        public void SetMemoryCache()
        {
            if (!_memorycachset)
            {
                // The capacity value is 2^24, which is 16 MiB when counted in bytes.
                HOperatorSet.SetSystem((HTuple)"image_cache_capacity", (HTuple)16777216);
                HOperatorSet.SetSystem((HTuple)"global_mem_cache", (HTuple)"exclusive");
                HOperatorSet.SetSystem((HTuple)"temporary_mem_cache", (HTuple)"true");
                _memorycachset = true;
            }
        }

        public void ClearMemoryCache()
        {
            // Undoes SetMemoryCache: zero cache capacity, a cleanup of the global cache and no
            // temporary cache. Resetting the flag lets the next SetMemoryCache apply its settings
            // again.
            HOperatorSet.SetSystem((HTuple)"image_cache_capacity", (HTuple)0);
            HOperatorSet.SetSystem((HTuple)"global_mem_cache", (HTuple)"cleanup");
            HOperatorSet.SetSystem((HTuple)"temporary_mem_cache", (HTuple)"false");
            _memorycachset = false;
        }

        public IViewAreaDrawService GetDrawService()
        {
            // Each call returns a new service; nothing here keeps or shares it.
            return new HalconViewAreaDrawService();
        }

        public IViewAreaDrawViewModel GetDrawViewModel(bool teachmode)
        {
            return new ViewModelUserControlHalconViewArea();
        }

        public System.Windows.UIElement GetDrawView()
        {
            return new ViewUserControlHalconViewArea();
        }

        public IIndependentImageProcessingData Execute(ImageProcessingProgram program, IImageProcessingCommand selcommand, IViewAreaDrawService service, bool redraw)
        {
            // The service is passed on through an "as" cast, so a service of any other type
            // reaches the executor as null.
            return HalconExecuteImageProcessing.Execute(program, selcommand, service as HalconViewAreaDrawService, redraw);
        }

        public IIndependentImageProcessingData Analysis(ImageProcessingProgram program, IImageProcessingCommand selcommand, IViewAreaDrawService service, ENShowStates showstate, WELRORA.SigmaInterfaces.IImageProsessingTestOffsets offsets)
        {
            // Delegates with the chosen show state; the remaining inputs are handled by
            // HalconExecuteImageProcessing.Analysis.
            return HalconExecuteImageProcessing.Analysis(program, selcommand, service as HalconViewAreaDrawService, showstate);
        }

        /// <summary>
        /// Reports through the out parameters. DarkGreen with a null message means nothing was
        /// taught because the shape model or the image was missing, Red means teaching failed, and
        /// Green means success.
        /// </summary>
        public void TeachFromImage(IViewAreaDrawService service, ShapeModel shapemodel, object selection, out string message, out SolidColorBrush brush)
        {
            brush = Brushes.DarkGreen;
            message = null;

            // The image comes from the service's loaded image; it is null when the service is not
            // a HalconViewAreaDrawService or has no image.
            HObject image = (service as HalconViewAreaDrawService)?.GetLoadedImage();

            var region = selection as HObject;
            if (region != null)
            {
                // Restricting the image domain to the user's selection makes the model learn only
                // the selected area. The reduced image replaces only the local variable, not the
                // service's image.
                HOperatorSet.ReduceDomain(image, region, out image);
            }

            if (shapemodel != null && image != null)
            {
                HalconExecuteImageProcessing.TeachShapeModel(image, shapemodel);

                // TeachShapeModel signals failure by leaving TeachedShapeModel null, so that
                // property is the only success test.
                if (shapemodel.TeachedShapeModel == null)
                {
                    message = "Error while teaching shape model from image.";
                    brush = Brushes.Red;
                    return;
                }
                else
                {
                    message = "Shape model from image has been taught succesfully.";
                    brush = Brushes.Green;
                }
            }

        }

        public object DeSerializeRegion(byte[] region)
        {
            // No input is deserialized; the result is null for any byte array.
            return null;
        }

        /// <summary>
        /// Same reporting scheme as TeachFromImage. The model is taught directly from the selection
        /// region without an image, and nothing happens unless the selection is an HObject.
        /// </summary>
        public void TeachFromRegion(ShapeModel shapemodel, object selection, out string message, out SolidColorBrush brush)
        {
            brush = Brushes.DarkGreen;
            message = null;

            if (shapemodel != null)
            {
                HObject region = selection as HObject;

                //faster and less memory than passing on an xld contour
                if (region != null)
                {
                    HalconExecuteImageProcessing.TeachShapeModelfromRegion(region, shapemodel);

                    if (shapemodel.TeachedShapeModel == null)
                    {
                        message = "Error while teaching shape model from region.";
                        brush = Brushes.Red;
                        return;
                    }
                    else
                    {
                        message = "Shape model from region has been taught succesfully.";
                        brush = Brushes.Green;
                    }
                }
            }
        }

        public void ShowShapeModel(IViewAreaDrawService service, ShapeModel shapemodel)
        {
            // The taught model is turned into a contour. When that gives null, nothing is shown.
            // Otherwise the contour is disposed right after it has been handed to ShowContour.
            var contour = HalconExecuteImageProcessing.ShapeModelToContour(shapemodel);
            if (contour != null)
            {
                (service as HalconViewAreaDrawService)?.ShowContour(contour, true);
                contour.Dispose();
            }
        }

        /// <summary>
        /// Builds a region from the drawn corners (r1,c1) and (r2,c2), as an axis-aligned rectangle
        /// or, when drawrectangle is false, as the ellipse inscribed in it. It adds that region to
        /// the existing selection and redraws. Callers pass the returned region back in as the next
        /// selection, so successive drawings add up.
        /// </summary>
        public object ShowDrawnRectangleAndSelection(IViewAreaDrawService service, double r1, double c1, double r2, double c2, bool drawrectangle, object selection, ENColors color)
        {
            HObject rectangle = null;

            HOperatorSet.GenRectangle1(out rectangle, (HTuple)r1, (HTuple)c1, (HTuple)r2, (HTuple)c2);

            var region = selection as HObject;

            if (!drawrectangle)
            {
                // Example: r1=10, c1=20, r2=50, c2=100 gives width 80 and height 40. AreaCenter of
                // the rectangle gives the centre (30, 60), and the ellipse gets radius 40 along
                // the column axis (phi 0) and radius 20 along the row axis. A zero or negative
                // extent keeps the rectangle.
                double width = c2 - c1;
                double height = r2 - r1;

                if (width > 0 && height > 0)
                {
                    HTuple selrow, selcol, selsize;
                    HOperatorSet.AreaCenter(rectangle, out selsize, out selrow, out selcol);
                    HOperatorSet.GenEllipse(out rectangle, selrow, selcol, (HTuple)0, (HTuple)(width / 2d), (HTuple)(height / 2d));
                }
            }

            if (rectangle != null)
            {
                if (region == null)
                {
                    region = rectangle;
                }
                else
                {
                    // A second or later drawing is merged with the earlier selection, so the
                    // selection can only grow here.
                    HOperatorSet.Union2(rectangle, region, out region);
                }

                // The view is redrawn first so the merged region is painted over a fresh
                // single-image view rather than over earlier overlays.
                service.Redraw(ENShowStates.Single, null);
                (service as HalconViewAreaDrawService)?.ShowRegion(region, color);
            }

            return region;
        }

        /// <summary>
        /// Returns the midpoint between the low and high gray values inside the region as
        /// "Brightness N", or null when the image or region is empty.
        /// </summary>
        public string GetBaseBrightnessInformation(object area, object region)
        {
            HObject areaimage = area as HObject;
            HObject roi = region as HObject;

            if (ImageProcessingData.IsRegionEmptyCheck(areaimage)
                || ImageProcessingData.IsRegionEmptyCheck(roi))
            {
                return null;
            }

            HObject grayimage;
            HOperatorSet.Rgb1ToGray(areaimage, out grayimage);

            //get minmax threshold to show in info box
            HTuple min, max, range;
            // The 5 percent cut at both ends of the histogram keeps a few extreme pixels from
            // setting min and max.
            HOperatorSet.MinMaxGray(roi, grayimage, (HTuple)5, out min, out max, out range);
            if (grayimage != null)
            {
                grayimage.Dispose();
            }
            if (min == null || max == null || range == null)
            {
                return null;
            }

            // Convert.ToInt32 rounds halves to even: min 40 and max 201 give 120.5, which becomes
            // 120.
            int threshold = Convert.ToInt32(0.5 * (min.D + max.D));

            return string.Format("Brightness {0}", threshold);
        }

        /// <summary>
        /// The reduced and unreduced images are always transformed the same way so that both keep
        /// the same channel layout. A single-channel image is left unchanged, and so is any image
        /// when BWMode is off and ChannelNr is 0.
        /// </summary>
        public void AccessChannelExecute(AccessChannelImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            if (!(idprocessData is ImageProcessingData processData))
            {
                return;
            }

            HTuple numchannels;
            HOperatorSet.CountChannels(processData.ReducedProcessedImage, out numchannels);

            // BWMode wins over ChannelNr: a multi-channel image becomes gray even if a channel
            // number is also set.
            if (command.BWMode && numchannels > 1)
            {
                HObject newimage;
                HOperatorSet.Rgb1ToGray(processData.ReducedProcessedImage, out newimage);
                processData.ReducedProcessedImage = newimage;
                // The local handle is disposed only after it has been assigned to the property.
                newimage?.Dispose();

                HObject oldimage;
                HOperatorSet.Rgb1ToGray(processData.UnreducedProcessedImage, out oldimage);
                processData.UnreducedProcessedImage = oldimage;
                oldimage?.Dispose();
            }
            else if (command.ChannelNr != 0 && numchannels > 1)
            {
                if (command.ColorSpace == "rgb")
                {
                    HObject newimage;
                    HOperatorSet.AccessChannel(processData.ReducedProcessedImage, out newimage, command.ChannelNr);
                    processData.ReducedProcessedImage = newimage;
                    newimage?.Dispose();

                    HObject oldimage;
                    HOperatorSet.AccessChannel(processData.UnreducedProcessedImage, out oldimage, command.ChannelNr);
                    processData.UnreducedProcessedImage = oldimage;
                    oldimage?.Dispose();
                }
                else
                {
                    HObject newimage;
                    // Other colour spaces are converted from RGB first. When GetColorSpaceChannel
                    // leaves newimage null (channel number outside 1 to 3, or an empty channel),
                    // null is assigned to the image.
                    GetColorSpaceChannel(processData.ReducedProcessedImage, out newimage, command.ColorSpace, command.ChannelNr);
                    processData.ReducedProcessedImage = newimage;
                    newimage?.Dispose();

                    HObject oldimage;
                    GetColorSpaceChannel(processData.UnreducedProcessedImage, out oldimage, command.ColorSpace, command.ChannelNr);
                    processData.UnreducedProcessedImage = oldimage;
                    oldimage?.Dispose();
                }
            }
        }

        /// <summary>
        /// The same mode, contrast, theta and iteration count are applied to both images. The mode
        /// enum's member name is the string HALCON receives.
        /// </summary>
        public void AnsitropicDiffusionExecute(AnisotropicDiffusionImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData == null)
            {
                return;
            }

            HObject imagetreated;
            HObject imagenottreated;

            HOperatorSet.AnisotropicDiffusion(processData.ReducedProcessedImage, out imagetreated, command.Mode.ToString(), (HTuple)command.Contrast,
                                                             command.Theta, command.Iterations);

            HOperatorSet.AnisotropicDiffusion(processData.UnreducedProcessedImage, out imagenottreated, command.Mode.ToString(), (HTuple)command.Contrast,
                                                            command.Theta, command.Iterations);

            processData.ReducedProcessedImage = imagetreated;
            processData.UnreducedProcessedImage = imagenottreated;

            imagetreated?.Dispose();
            imagenottreated.Dispose();
        }

        /// <summary>
        /// Splits the input region into connected components, keeps those whose circularity or
        /// rectangularity lies between FromValue and 1, and merges the survivors back into one
        /// region.
        /// </summary>
        public void CircularityOrRectangularityExecute(CircularityorRectangularityImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData.IsRegionEmpty(processData?.InputRegion))
            {
                return;
            }

            HObject connections;

            HOperatorSet.Connection(processData.InputRegion, out connections);

            if (connections != null)
            {
                if (command.Circularity)
                {
                    // Both features are at most 1, so the upper bound of 1 keeps every component
                    // at or above FromValue.
                    HOperatorSet.SelectShape(connections, out connections, (HTuple)"circularity", (HTuple)"and", command.FromValue, (HTuple)1);
                }
                else
                {
                    HOperatorSet.SelectShape(connections, out connections, (HTuple)"rectangularity", (HTuple)"and", command.FromValue, (HTuple)1);
                }

                if (connections != null)
                {

                    HObject newRegion;

                    HOperatorSet.Union1(connections, out newRegion);

                    // The merged survivors replace the input region, even when none passed the
                    // filter.
                    processData.InputRegion = newRegion;

                    newRegion?.Dispose();
                }
                else
                {
                    processData.InputRegion = null;
                }
            }

            connections?.Dispose();
        }

        /// <summary>
        /// Picks connected components near a reference point, either the image centre or the
        /// commanded Row/Col. With CenterRegion, components are filtered by the position of their
        /// centre and then either the nearest one or all survivors are kept. Without it, the region
        /// is clipped to a rectangle around the point.
        /// </summary>
        public void ClosestRegionsToRowColumnExecute(ClosestRegionsToRowColumn command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData.IsRegionEmpty(processData?.InputRegion))
            {
                return;
            }

            HTuple row;
            HTuple col;

            HObject connections;

            HOperatorSet.Connection(processData.InputRegion, out connections);

            if (connections != null)
            {
                if (command.Center)
                {
                    HTuple height, width;

                    // GetImageSize returns width before height; the centre is half of each.
                    HOperatorSet.GetImageSize(processData.GrabbedImage, out width, out height);

                    row = height / 2;
                    col = width / 2;
                }
                else
                {
                    row = command.Row;
                    col = command.Col;
                }

                if (command.CenterRegion)
                {
                    // Zero for both distances switches the row filter off, not to a zero-wide
                    // band. The trace message is skipped in Nearest mode, where no filter is
                    // expected.
                    if (command.RowNegDist == 0 && command.RowPosDist == 0)
                    {
                        if (!command.Nearest)
                        {
                            Trace.WriteLine("Both row distances are zero. Row distances are ignored.");
                        }
                    }
                    else
                    {
                        // Keeps components whose centre row lies in [row − RowNegDist, row +
                        // RowPosDist]; for example row 240 with distances 20 and 30 keeps centres
                        // in rows 220 to 270.
                        HOperatorSet.SelectShape(connections, out connections, (HTuple)"row", (HTuple)"and", row - command.RowNegDist, row + command.RowPosDist);
                    }
                    if (command.ColNegDist == 0 && command.ColPosDist == 0)
                    {
                        if (!command.Nearest)
                        {
                            Trace.WriteLine("Both column distances are zero. Column distances are ignored.");
                        }
                    }
                    else
                    {
                        // Same window test along the column axis, applied to what survived the row
                        // filter.
                        HOperatorSet.SelectShape(connections, out connections, (HTuple)"column", (HTuple)"and", col - command.ColNegDist, col + command.ColPosDist);
                    }

                    if (connections != null)
                    {
                        HObject selected = null;
                        HObject newRegion = null;

                        if (command.Nearest)
                        {
                            HTuple connectionCount;

                            HOperatorSet.CountObj(connections, out connectionCount);

                            if (connectionCount > 0)
                            {
                                // Starts at the largest double so the first non-empty component
                                // always becomes the initial candidate.
                                double mindist = double.MaxValue;

                                // HALCON object indices start at 1, so the loop runs from 1 to connectionCount
                                // inclusive.
                                for (HTuple i = 1; i <= connectionCount; i = (HTuple)((int)i + 1))
                                {
                                    HObject region;

                                    HOperatorSet.SelectObj(connections, out region, i);

                                    if (region != null)
                                    {
                                        if (!processData.IsRegionEmpty(region))
                                        {

                                            HTuple distance, index;

                                            // The first output is the smallest distance from the
                                            // reference point to any pixel of the component.
                                            HOperatorSet.DistancePr(region, row, col, out distance, out index);

                                            // The strict comparison keeps the earlier component
                                            // when two are equally close.
                                            if (distance < mindist)
                                            {
                                                mindist = (double)distance;

                                                // A new HObject is kept as the candidate, because
                                                // the selected component itself is disposed at the
                                                // end of the iteration.
                                                selected = new HObject(region);
                                            }

                                            region?.Dispose();
                                        }
                                    }
                                }

                                if (selected != null)
                                {
                                    if (!processData.IsRegionEmpty(selected))
                                    {
                                        newRegion = new HObject(selected);
                                    }

                                }
                            }
                        }
                        else
                        {
                            HOperatorSet.Union1(connections, out newRegion);
                        }

                        // When no component survived or all were empty, newRegion is still null
                        // here and the input region becomes null.
                        processData.InputRegion = newRegion;

                        selected?.Dispose();

                        newRegion?.Dispose();
                    }
                    else
                    {
                        processData.InputRegion = null;
                    }
                }
                else
                {
                    HObject extrarectangle;

                    // Example: reference point (240, 320) with RowNegDist 20, ColNegDist 10,
                    // RowPosDist 30 and ColPosDist 40 gives the rectangle from (220, 310) to (270,
                    // 360). Every distance defaults into this rectangle, so zero distances here
                    // leave a single point.
                    HOperatorSet.GenRectangle1(out extrarectangle, row - command.RowNegDist, col - command.ColNegDist, row + command.RowPosDist, col + command.ColPosDist);

                    HObject newRegion;

                    // The intersection cuts through components instead of selecting whole ones, as
                    // the CenterRegion branch does.
                    HOperatorSet.Intersection(extrarectangle, processData.InputRegion, out newRegion);

                    processData.InputRegion = newRegion;

                    extrarectangle?.Dispose();

                    newRegion?.Dispose();
                }
            }

            connections?.Dispose();
        }

        public void DilationExecute(DilationImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData.IsRegionEmpty(processData?.InputRegion))
            {
                return;
            }

            HObject dilation;
            HObject newRegion;

            // Rectangle uses Width and Height; every other element uses a circle of Diameter. The
            // result is merged into one region either way.
            if (command.StructElement == ENStructuringElements.Rectangle)
            {
                HOperatorSet.DilationRectangle1(processData.InputRegion, out dilation, (HTuple)command.Width, (HTuple)command.Height);
                HOperatorSet.Union1(dilation, out newRegion);

                dilation?.Dispose();
            }
            else
            {
                HOperatorSet.DilationCircle(processData.InputRegion, out dilation, (HTuple)command.Diameter);
                HOperatorSet.Union1(dilation, out newRegion);

                dilation?.Dispose();
            }

            // With a remembered region, the dilated result is clipped to it, so growth cannot
            // leave that area. With no remembered regions, or an empty current one, the unclipped
            // result is used.
            if (command.UseCurrentlyRememberedRegion)
            {
                if (processData.RememberedRegions != null && processData.RememberedRegions.Count > 0)
                {
                    HObject rememberedregion = processData.GetCurrentlyRememberedRegion()?.Region as HObject;

                    if (!processData.IsRegionEmpty(rememberedregion))
                    {
                        HOperatorSet.Intersection(rememberedregion, newRegion, out newRegion);
                    }
                }
            }
            processData.InputRegion = newRegion;

            newRegion?.Dispose();
        }

        /// <summary>
        /// Learns a scaled shape model from the current reduced image, searches that same image for
        /// it, and replaces the input region with the filled outline of the model contours moved to
        /// the found pose. Nothing changes when no match is found.
        /// </summary>
        public void EdgefinderBasedOnContrastExecute(EdgeFinderBasedonContrast command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData == null)
            {
                return;
            }

            // The command angles are in degrees, and HALCON's shape-model operators take radians.
            HTuple radstart = (HTuple)SiUnitsBase.RadiansFromDegrees(command.AngleStart);
            HTuple radextent = (HTuple)SiUnitsBase.RadiansFromDegrees(command.AngleExtend);

            HTuple shapeModel;

            // The scale range 0.9 to 1.01 and the contrast come from here; "auto" leaves levels,
            // angle step, scale step and minimum contrast for HALCON to choose. "use_polarity"
            // matches only edges with the same light/dark direction as the model.
            HOperatorSet.CreateScaledShapeModel(processData.ReducedProcessedImage, "auto",
                                                            radstart, radextent, "auto",
                                                            (HTuple)0.9, (HTuple)1.01, "auto", "auto",
                                                            "use_polarity", (HTuple)command.Contrast, "auto", out shapeModel);

            HObject shapecontours;
            HOperatorSet.GetShapeModelContours(out shapecontours, shapeModel, (HTuple)1);

            HTuple numLevels, angleStep, scaleStep, metric, minContrast;
            HTuple angleMin, angleExtent, minScale, maxScale;

            // Reading the parameters back gives the resolved angle range that the search below
            // uses in place of the "auto" settings.
            HOperatorSet.GetShapeModelParams(shapeModel, out numLevels, out angleMin, out angleExtent, out angleStep, out minScale,
                                                            out maxScale, out scaleStep, out metric, out minContrast);

            HOperatorSet.GetShapeModelContours(out shapecontours, shapeModel, (HTuple)1);

            HTuple row, col, angle, score;

            HOperatorSet.FindShapeModel(processData.ReducedProcessedImage, shapeModel,
                                                            angleMin, angleExtent, minScale,
                                                            (HTuple)command.NrMatches, (HTuple)command.MaxOverlap, (HTuple)command.SubPixel.ToString(), (HTuple)0,
                                                            (HTuple)0, out row, out col, out angle, out score);

            // Row, column and angle are all required before a pose can be built; with no match the
            // input region is left as it was.
            if (row.Length > 0 && col.Length > 0 && angle.Length > 0)
            {
                HTuple sourceToTarget;
                // Model contours are relative to the model origin, so the rigid transform from (0,
                // 0, angle 0) to the found row, column and angle moves them onto the match.
                HOperatorSet.VectorAngleToRigid((HTuple)0, (HTuple)0, (HTuple)0, row, col, angle, out sourceToTarget);

                HTuple scaletrans;
                // Scaling by 1.0 in both directions about the found point leaves the mapping the
                // same as sourceToTarget.
                HOperatorSet.HomMat2dScale(sourceToTarget, (HTuple)1.0, (HTuple)1.0, row, col, out scaletrans);

                HObject foundshape;
                HOperatorSet.AffineTransContourXld(shapecontours, out foundshape, scaletrans);

                HTuple Y12, X12;
                HOperatorSet.AffineTransPixel(scaletrans, row, col, out Y12, out X12);


                if (foundshape != null)
                {
                    HObject region;

                    // "filled" turns the closed outline into a solid area, and Union1 merges the
                    // parts into one region before it replaces the input region.
                    HOperatorSet.GenRegionContourXld(foundshape, out region, (HTuple)"filled");
                    HOperatorSet.Union1(region, out region);

                    processData.InputRegion = region;

                    region?.Dispose();

                    foundshape?.Dispose();
                }
            }
            shapecontours?.Dispose();
        }

        /// <summary>
        /// Shrinks the input region with a Width×Height rectangle or a circle of Diameter and
        /// merges the result. Erosion can remove the region entirely, and that empty result is
        /// still assigned.
        /// </summary>
        public void ErosionExecute(ErosionImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData == null)
            {
                return;
            }

            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            if (command.StructElement == ENStructuringElements.Rectangle)
            {
                HObject erosion;
                HObject newRegion;

                HOperatorSet.ErosionRectangle1(processData.InputRegion, out erosion, (HTuple)command.Width, (HTuple)command.Height);
                HOperatorSet.Union1(erosion, out newRegion);

                processData.InputRegion = newRegion;

                erosion?.Dispose();
                newRegion?.Dispose();
            }
            else
            {
                HObject erosion;
                HObject newRegion;

                HOperatorSet.ErosionCircle(processData.InputRegion, out erosion, (HTuple)command.Diameter);
                HOperatorSet.Union1(erosion, out newRegion);

                processData.InputRegion = newRegion;

                erosion?.Dispose();
                newRegion?.Dispose();
            }
        }

        public void FillUpShapeExecution(FillUpShapeImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData == null)
            {
                return;
            }

            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            // FillWithShape fills only the holes whose Feature value lies between Min and Max;
            // otherwise every hole is filled.
            if (command.FillWithShape)
            {
                HObject region;

                HOperatorSet.FillUpShape(processData.InputRegion, out region, command.Feature.ToString(), (HTuple)command.Min, (HTuple)command.Max);

                processData.InputRegion = region;

                region?.Dispose();
            }
            else
            {
                HObject region;

                HOperatorSet.FillUp(processData.InputRegion, out region);

                processData.InputRegion = region;

                region?.Dispose();
            }
        }

        public void InvertRegionOrImageExecute(InvertRegionOrImageImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            // In image mode both images have their gray values inverted and the region stays
            // untouched; in region mode the images stay untouched.
            if (command.Image)
            {
                HObject invertimage;
                HObject invertimage2;

                HOperatorSet.InvertImage(processData.ReducedProcessedImage, out invertimage);
                HOperatorSet.InvertImage(processData.UnreducedProcessedImage, out invertimage2);

                processData.ReducedProcessedImage = invertimage;
                processData.UnreducedProcessedImage = invertimage2;

                invertimage?.Dispose();
                invertimage2?.Dispose();
            }
            else
            {
                if (!processData.IsRegionEmpty(processData.InputRegion))
                {
                    HObject region;

                    // The unreduced image takes part through its domain, so the result is
                    // everything in that domain outside the current region.
                    HOperatorSet.Difference(processData.UnreducedProcessedImage, processData.InputRegion, out region);

                    if (command.UseCurrentlyRememberedRegion)
                    {
                        if (processData.RememberedRegions != null)
                        {
                            // This command uses the last remembered region, whereas dilation and
                            // threshold ask GetCurrentlyRememberedRegion. An empty remembered
                            // region leaves the complement unclipped.
                            HObject rememberedregion = processData.RememberedRegions.LastOrDefault()?.Region as HObject;
                            if (!processData.IsRegionEmpty(rememberedregion))
                            {
                                HOperatorSet.Intersection(rememberedregion, region, out region);
                            }
                        }
                    }
                    processData.InputRegion = region;
                    region?.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends Area, Width, Height and Angle measurements for a region. With Combine it adds
        /// one set for all connected components together; without it, one set per component. The
        /// region is empty-checked before and after splitting, and nothing is appended in either
        /// empty case.
        /// </summary>
        private void PerformMeasureSizeAreaOrAngleExecute(MeasureSizeAreaOrAngle command, ImageProcessingData processData, HObject region, string label)
        {
            if (processData.IsRegionEmpty(region))
            {
                return;
            }

            HObject connections;
            HOperatorSet.Connection(region, out connections);

            if (processData.IsRegionEmpty(connections))
            {
                return;
            }

            HObject contours;
            // Each component's border is converted to an XLD contour, so the area, centre and
            // smallest rotated rectangle below come from contours, one value per component.
            HOperatorSet.GenContourRegionXld(connections, out contours, (HTuple)"border");

            HTuple resarea, resrow, rescol, respoint;
            HOperatorSet.AreaCenterXld(contours, out resarea, out resrow, out rescol, out respoint);

            HTuple row1, col1, phi, length1, length2;
            HOperatorSet.SmallestRectangle2Xld(contours, out row1, out col1, out phi, out length1, out length2);

            // The number of components is taken from the length of the area tuple; the other
            // tuples have the same length.
            int numregions = resarea.Length;

            if (numregions > 0)
            {
                if (command.Combine)
                {
                    // The combined area is the sum of all component areas, while row, column and
                    // angle are plain averages that take no account of component size.
                    processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                    {
                        Index = processData.MeasurementData.Count,
                        Label = label,
                        Type = "Area",
                        Value = (double)resarea.TupleSum(),
                        Row = (double)(resrow.TupleSum() / resrow.Length),
                        Column = (double)(rescol.TupleSum() / rescol.Length),
                        Angle = (double)(phi.TupleSum() / phi.Length)
                    });

                    HObject combinedComponents;
                    HOperatorSet.Union1(connections, out combinedComponents);

                    HTuple carea;
                    HTuple crow;
                    HTuple ccolumn;

                    HOperatorSet.AreaCenter(combinedComponents, out carea, out crow, out ccolumn);

                    HTuple crow1;
                    HTuple ccol1;
                    HTuple cphi;
                    HTuple clength1;
                    HTuple clength2;

                    HOperatorSet.SmallestRectangle2(combinedComponents, out crow1, out ccol1, out cphi, out clength1, out clength2);

                    // The rectangle operators return half-lengths, hence the factor 2. The width
                    // is the smaller of the union's rotated-rectangle length and the summed
                    // component lengths. Example: components with length1 10 and 15 and a union
                    // with clength1 40 give 80 against 50, so the width is 50.
                    HTuple cwidth1 = (HTuple)2 * clength1;
                    HTuple cwidth2 = (HTuple)2 * length1.TupleSum();

                    HTuple cwidth = cwidth2 > cwidth1 ? cwidth1 : cwidth2;

                    processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                    {
                        Index = processData.MeasurementData.Count,
                        Label = label,
                        Type = "Width",
                        Value = (double)cwidth,
                        Row = (double)crow,
                        Column = (double)ccolumn,
                        Angle = (double)cphi
                    });

                    // Height uses the same rule with the second half-lengths.
                    HTuple cheight1 = (HTuple)2 * clength2;
                    HTuple cheight2 = (HTuple)2 * length2.TupleSum();

                    HTuple cheight = cheight2 > cheight1 ? cheight1 : cheight2;

                    processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                    {
                        Index = processData.MeasurementData.Count,
                        Label = label,
                        Type = "Height",
                        Value = (double)cheight,
                        Row = (double)crow,
                        Column = (double)ccolumn,
                        Angle = (double)cphi
                    });

                    // The Angle value is the union's rectangle orientation in radians.
                    processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                    {
                        Index = processData.MeasurementData.Count,
                        Label = label,
                        Type = "Angle",
                        Value = (double)cphi,
                        Row = (double)crow,
                        Column = (double)ccolumn,
                        Angle = (double)cphi
                    });
                }
                else
                {
                    for (int i = 0; i < numregions; i++)
                    {
                        // A lone component keeps the plain label and several get "label 0", "label
                        // 1" and so on. A null label becomes empty only in the single-component
                        // case.
                        string boxlabel = (numregions < 2 ? label : string.Format("{0} {1}", label, i)) ?? string.Empty;

                        processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                        {
                            Index = processData.MeasurementData.Count,
                            Label = boxlabel,
                            Type = "Area",
                            Value = (double)resarea[i],
                            Row = (double)resrow[i],
                            Column = (double)rescol[i],
                            Angle = (double)phi[i]
                        });

                        // Width and height per component are twice the half-lengths of its own
                        // rotated rectangle, located at that rectangle's centre.
                        processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                        {
                            Index = processData.MeasurementData.Count,
                            Label = boxlabel,
                            Type = "Width",
                            Value = 2 * (double)length1[i],
                            Row = (double)row1[i],
                            Column = (double)col1[i],
                            Angle = (double)phi[i]
                        });

                        processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                        {
                            Index = processData.MeasurementData.Count,
                            Label = boxlabel,
                            Type = "Height",
                            Value = 2 * (double)length2[i],
                            Row = (double)row1[i],
                            Column = (double)col1[i],
                            Angle = (double)phi[i]
                        });

                        processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                        {
                            Index = processData.MeasurementData.Count,
                            Label = boxlabel,
                            Type = "Angle",
                            Value = (double)phi[i],
                            Row = (double)row1[i],
                            Column = (double)col1[i],
                            Angle = (double)phi[i]
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Measures either a remembered region looked up by its GuID in Source, with the remembered
        /// label, or the current input region with the command's label. An unknown GuID passes null
        /// and adds nothing.
        /// </summary>
        public void MeasureSizeAreaOrAngleExecute(MeasureSizeAreaOrAngle command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData == null)
            {
                return;
            }

            if (command.UseRememberedRegions)
            {
                var region = processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Source);

                PerformMeasureSizeAreaOrAngleExecute(command, processData, region?.Region as HObject, region?.Label);
            }
            else
            {
                PerformMeasureSizeAreaOrAngleExecute(command, processData, processData.InputRegion, command.Label);
            }

            // Every entry in the list is traced, including those added by earlier commands in the
            // same run.
            if (processData.MeasurementData.Count > 0)
            {
                foreach (var data in processData.MeasurementData)
                {
                    Trace.WriteLine(string.Format("Meas. data {0}, label = '{1}', type={2}, val={3:F3}, row={4:F1}, col={5:F1}, angle={6:F1}",
                                                    data.Index, data.Label, data.Type, data.Value, data.Row, data.Column, data.Angle));
                }
            }

        }

        /// <summary>
        /// Finds the source and target remembered regions by GuID. It does nothing when either is
        /// missing or empty. Otherwise it measures their angle, which takes precedence over TypeNr,
        /// or one of four distances.
        /// </summary>
        public void MeasureDistanceBetweenRegions(MeasureDistancesOrAnglesBetweenRegions command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            Trace.WriteLine(string.Format("Lookup source '{0}', lookup target '{1}'", command.Source, command.Target));

            HObject source = (processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Source))?.Region as HObject;
            HObject target = (processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Target))?.Region as HObject;

            if (processData.IsRegionEmpty(source) || processData.IsRegionEmpty(target))
            {
                return;
            }

            string sourcelabel = (processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Source))?.Label;
            string targetlabel = (processData.RememberedRegions.FirstOrDefault(r => r.GuID == command.Target))?.Label;

            if (command.Angle)
            {
                MeasureAngleBetweenRegions(processData, source, target, sourcelabel, targetlabel);
                return;
            }

            // TypeNr 0 is the shortest Euclidean distance, 1 the centre distance, 2 the shortest
            // Manhattan distance and 3 the Manhattan centre distance; any other value adds no
            // measurement.
            switch (command.TypeNr)
            {
                case 0:
                    {
                        MeasureShortestDistance(processData, source, target, sourcelabel, targetlabel, false);
                    }
                    break;
                case 1:
                    {
                        MeasureCenterDistance(processData, source, target, sourcelabel, targetlabel, false);
                    }
                    break;
                case 2:
                    {
                        MeasureShortestDistance(processData, source, target, sourcelabel, targetlabel, true);
                    }
                    break;
                case 3:
                    {
                        MeasureCenterDistance(processData, source, target, sourcelabel, targetlabel, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds the four standard entries for the box spanned between two measured points: Width is
        /// the column distance, Height the row distance, Area their product, and Angle is always 0.
        /// </summary>
        private static void AddDefaultMeasurementsForAOIView(ImageProcessingData processData, string label, HTuple centerrow, HTuple centercol, HTuple rowdist, HTuple coldist)
        {
            processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
            {
                Index = processData.MeasurementData.Count,
                Label = label,
                Type = "Width",
                Value = (double)coldist,
                Row = (double)centerrow,
                Column = (double)centercol,
                Angle = 0
            });

            processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
            {
                Index = processData.MeasurementData.Count,
                Label = label,
                Type = "Height",
                Value = (double)rowdist,
                Row = (double)centerrow,
                Column = (double)centercol,
                Angle = 0
            });

            processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
            {
                Index = processData.MeasurementData.Count,
                Label = label,
                Type = "Area",
                Value = (double)(rowdist * coldist),
                Row = (double)centerrow,
                Column = (double)centercol,
                Angle = 0
            });
            processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
            {
                Index = processData.MeasurementData.Count,
                Label = label,
                Type = "Angle",
                Value = 0.0,
                Row = (double)centerrow,
                Column = (double)centercol,
                Angle = 0
            });
        }

        private void MeasureShortestDistance(ImageProcessingData processData, HObject source, HObject target, string sourcelabel, string targetlabel, bool manhattan)
        {

            // Merging each input into a single region makes the distance operator return one
            // result instead of one per object pair.
            HOperatorSet.Union1(source, out source);
            HOperatorSet.Union1(target, out target);

            HTuple distance, row1, col1, row2, col2;
            // DistanceRrMin gives the minimum distance and the closest pixel pair, (row1, col1) on
            // the source and (row2, col2) on the target.
            HOperatorSet.DistanceRrMin(source, target, out distance, out row1, out col1, out row2, out col2);
            HTuple sizex = row2 - row1;
            HTuple sizey = col2 - col1;
            // cx and cy are the row and column midway between the two closest points, where the
            // measurement is shown.
            HTuple cx = row1 + (HTuple)0.5 * (row2 - row1);
            HTuple cy = col1 + (HTuple)0.5 * (col2 - col1);

            // Example: closest points (10, 20) and (13, 24) give a 3-row by 4-column box centred
            // at (11.5, 22), with Height 3, Width 4 and Area 12. The Euclidean distance is 5 and
            // the Manhattan distance is 7.
            AddDefaultMeasurementsForAOIView(processData, sourcelabel, cx, cy, (HTuple)Math.Abs((int)sizex), (HTuple)Math.Abs((int)sizey));

            if (manhattan)
            {
                processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                {
                    Index = processData.MeasurementData.Count,
                    Label = "Shortest Manhattan distance From '" + sourcelabel + "' to '" + targetlabel + "'",
                    Type = "Distance",
                    Value = (double)Math.Abs((int)(row2 - row1)) + (double)Math.Abs((int)(col2 - col1)),
                    Row = (double)cx,
                    Column = (double)cy,
                    Angle = 0
                });
            }
            else
            {
                processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                {
                    Index = processData.MeasurementData.Count,
                    Label = "Shortest distance From '" + sourcelabel + "' to '" + targetlabel + "'",
                    Type = "Distance",
                    Value = (double)distance,
                    Row = (double)cx,
                    Column = (double)cy,
                    Angle = 0
                });
            }
        }

        private void MeasureCenterDistance(ImageProcessingData processData, HObject source, HObject target, string sourcelabel, string targetlabel, bool manhattan)
        {
            HOperatorSet.Union1(source, out source);
            HOperatorSet.Union1(target, out target);

            HTuple area1, row1, col1, area2, row2, col2;
            // Region centres from AreaCenter are sub-pixel values, so these differences can be
            // fractional.
            HOperatorSet.AreaCenter(source, out area1, out row1, out col1);
            HOperatorSet.AreaCenter(target, out area2, out row2, out col2);

            HTuple sizex = row2 - row1;
            HTuple sizey = col2 - col1;

            HTuple cx = row1 + (HTuple)0.5 * (row2 - row1);
            HTuple cy = col1 + (HTuple)0.5 * (col2 - col1);

            // Example: centres (100, 50) and (130, 90) give differences 30 and 40. That is a
            // distance of 50, a Manhattan distance of 70 and a midpoint of (115, 70).
            double distance = Math.Sqrt((double)(sizex * sizex + sizey * sizey));

            // Unlike the shortest-distance case, the signed differences are passed on, so Width,
            // Height and Area are negative when the target lies above or left of the source.
            AddDefaultMeasurementsForAOIView(processData, sourcelabel, cx, cy, sizex, sizey);

            if (manhattan)
            {
                processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                {
                    Index = processData.MeasurementData.Count,
                    Label = "Center Manhattan distance From '" + sourcelabel + "' to '" + targetlabel + "'",
                    Type = "Distance",
                    Value = Math.Abs((double)row2 - (double)row1) + Math.Abs((double)col2 - (double)col1),
                    Row = (double)cx,
                    Column = (double)cy,
                    Angle = 0
                });
            }
            else
            {
                processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                {
                    Index = processData.MeasurementData.Count,
                    Label = "Center distance From '" + sourcelabel + "' to '" + targetlabel + "'",
                    Type = "Distance",
                    Value = distance,
                    Row = (double)cx,
                    Column = (double)cy,
                    Angle = 0
                });
            }
        }

        /// <summary>
        /// Each merged region's border is fitted with its smallest rotated rectangle. The result is
        /// the target orientation minus the source orientation in radians, placed midway between
        /// the two rectangle centres.
        /// </summary>
        private void MeasureAngleBetweenRegions(ImageProcessingData processData, HObject source, HObject target, string sourcelabel, string targetlabel)
        {
            HOperatorSet.Union1(source, out source);
            HOperatorSet.Union1(target, out target);

            HObject smsource;
            HOperatorSet.GenContourRegionXld(source, out smsource, (HTuple)"border");
            HObject smtarget;
            HOperatorSet.GenContourRegionXld(target, out smtarget, (HTuple)"border");

            HTuple row1, col1, phi1, length1_1, length1_2;
            HOperatorSet.SmallestRectangle2Xld(smsource, out row1, out col1, out phi1, out length1_1, out length1_2);
            HTuple row2, col2, phi2, length2_1, length2_2;
            HOperatorSet.SmallestRectangle2Xld(smtarget, out row2, out col2, out phi2, out length2_1, out length2_2);

            if (phi1 != null && phi2 != null)
            {
                processData.MeasurementData.Add(new WELRORA.Halcon.VersionIndependent.MeasurementData()
                {
                    Index = processData.MeasurementData.Count,
                    Label = "Angle between '" + sourcelabel + "' and '" + targetlabel + "'",
                    Type = "Angle",
                    Value = (double)(phi2 - phi1),
                    Row = (double)(row1 + (HTuple)0.5 * (row2 - row1)),
                    Column = (double)(col1 + (HTuple)0.5 * (col2 - col1)),
                    Angle = 0
                });
            }
        }

        /// <summary>
        /// Builds a rotated rectangle from the commanded corners. With Substract it replaces the
        /// input region; otherwise it is united with the existing region, and nothing happens when
        /// there is no existing region.
        /// </summary>
        public void RegionOfInterestExecute(RegionOfInteresImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            // Example: rows 100 to 200 and columns 50 to 350 give half-extents 50 and 150 and a
            // centre of (150, 200).
            double orow = (command.Row2 - command.Row1) / 2.0;
            double ocol = (command.Col2 - command.Col1) / 2.0;

            double crow = command.Row1 + orow;
            double ccol = command.Col1 + ocol;

            Trace.WriteLine(string.Format("Center row {0}, col {1}, width {2}, height {3}, rotation {4}", crow, ccol, orow, ocol, command.Rotation));

            HObject newRegion;

            // The rectangle turns by Rotation degrees about its centre. Its first half-length (150
            // in the example) runs along the column axis at zero rotation.
            HOperatorSet.GenRectangle2(out newRegion, (HTuple)crow, (HTuple)ccol, (HTuple)SiUnitsBase.RadiansFromDegrees(command.Rotation), (HTuple)ocol, (HTuple)orow);
            if (newRegion != null)
            {
                if (command.Substract)
                {
                    processData.InputRegion = newRegion;
                    newRegion?.Dispose();
                }
                else
                {
                    if (processData.IsRegionEmpty(processData.InputRegion))
                    {
                        return;
                    }

                    HObject region;

                    HOperatorSet.Union2(newRegion, processData.InputRegion, out region);

                    if (processData.IsRegionEmpty(region))
                    {
                        return;
                    }

                    processData.InputRegion = region;

                    region.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies up to three filters in order: width, then height, then area. Each splits the
        /// region into components, keeps those inside the commanded range and merges them. When a
        /// filter keeps nothing the input region becomes null and the later filters are skipped.
        /// </summary>
        public void RegionSizeOrAreaSelectionExecute(RegionSelectionSizeOrArea command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            if (command.CheckWidth)
            {
                HObject connections;
                HOperatorSet.Connection(processData.InputRegion, out connections);

                if (!processData.IsRegionEmpty(connections))
                {
                    HObject selected;

                    // Width and height here are the sizes of each component's axis-parallel
                    // bounding box, inclusive of both limits.
                    HOperatorSet.SelectShape(connections, out selected, (HTuple)"width", (HTuple)"and", (HTuple)command.MinWidth, (HTuple)command.MaxWidth);

                    if (!processData.IsRegionEmpty(selected))
                    {
                        HObject merged;

                        HOperatorSet.Union1(selected, out merged);

                        processData.InputRegion = merged;

                        merged?.Dispose();

                        selected?.Dispose();
                    }
                    else
                    {
                        processData.InputRegion = null;
                    }
                    connections?.Dispose();
                }
            }
            //exit immediately if no region is available 
            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            if (command.CheckHeight)
            {
                HObject connections;
                HOperatorSet.Connection(processData.InputRegion, out connections);

                if (!processData.IsRegionEmpty(connections))
                {
                    HObject selected;

                    HOperatorSet.SelectShape(connections, out selected, (HTuple)"height", (HTuple)"and", (HTuple)command.MinHeight, (HTuple)command.MaxHeight);

                    if (!processData.IsRegionEmpty(selected))
                    {
                        HObject merged;

                        HOperatorSet.Union1(selected, out merged);

                        processData.InputRegion = merged;

                        merged?.Dispose();
                        selected?.Dispose();
                    }
                    else
                    {
                        processData.InputRegion = null;
                    }
                    connections?.Dispose();
                }
            }
            //exit immediately if no region is available 
            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            if (command.CheckArea)
            {
                HObject connections;
                HOperatorSet.Connection(processData.InputRegion, out connections);

                if (!processData.IsRegionEmpty(connections))
                {
                    HObject selected;

                    HOperatorSet.SelectShape(connections, out selected, (HTuple)"area", (HTuple)"and", (HTuple)command.MinArea, (HTuple)command.MaxArea);

                    if (!processData.IsRegionEmpty(selected))
                    {
                        HObject merged;

                        HOperatorSet.Union1(selected, out merged);

                        processData.InputRegion = merged;

                        merged?.Dispose();
                        selected?.Dispose();
                    }
                    else
                    {
                        processData.InputRegion = null;
                    }
                }
                connections?.Dispose();
            }
        }

        public void RememberRegionExecute(RememberNewCurrentRegionImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;

            if (processData == null)
            {
                return;
            }

            // The stored label and GuID are what the measurement commands later look the region up
            // by.
            processData.AddCurrentInputRegionToRememberedRegions(command.Label, command.GuID);
        }

        /// <summary>
        /// Scales the input region about the centre of its bounding box to the commanded size, then
        /// restricts the unreduced image to the scaled region to form the new reduced image.
        /// </summary>
        public void ResizeRegionExecute(ResizeRegionImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            HObject srectx;
            HOperatorSet.ShapeTrans(processData.InputRegion, out srectx, (HTuple)"rectangle1");

            HTuple rowbegin, colbegin, rowend, colend, largetterradius;
            // On the bounding rectangle, DiameterRegion returns two opposite corners, so their
            // differences are the rectangle's extents.
            HOperatorSet.DiameterRegion(srectx, out rowbegin, out colbegin, out rowend, out colend, out largetterradius);

            HTuple area, centerrow, centercol;
            HOperatorSet.AreaCenter(srectx, out area, out centerrow, out centercol);

            // Example: a bounding box over rows 10 to 49 and columns 20 to 119 gives width = 40
            // (the row extent) and height = 100 (the column extent), each counted inclusive of
            // both end pixels.
            int height = Math.Abs((int)(colend - colbegin)) + 1;
            int width = Math.Abs((int)(rowend - rowbegin)) + 1;

            HHomMat2D hommat = new HHomMat2D();

            HObject transregion;

            // The scale factors stretch the current region about the centre of its bounding
            // rectangle to the commanded size. The target sizes are divided by the measured
            // extents in pixels (corner difference plus one).
            HOperatorSet.AffineTransRegion(processData.InputRegion, out transregion, (HTuple)hommat.HomMat2dScale(command.Height / width, command.Width / height, centerrow.D, centercol.D),
                                                            (HTuple)"nearest_neighbor");

            HObject srect;

            // The new reduced image always starts from the unreduced image, so earlier reductions
            // of the image do not carry over.
            HOperatorSet.ReduceDomain(processData.UnreducedProcessedImage, transregion, out srect);

            processData.InputRegion = transregion;
            processData.ReducedProcessedImage = srect;

            srectx?.Dispose();
            transregion?.Dispose();
            srect?.Dispose();
        }

        public int GetNumberOfPyramidlevelsFromShapeModel(ShapeModel command)
        {
            HTuple numberofpyramidlevels;

            HTuple numberoftemplateshapes;
            HTuple rotationunit;
            HTuple rowsize;
            HTuple colsize;
            HTuple originrow;
            HTuple origincol;
            HTuple anglestart;
            HTuple angleextent;
            HTuple anglestep;

            // Only the pyramid level count is read from the model parameters; it is returned as an
            // int.
            HalconExecuteImageProcessing.GetShapeModelParameters(command, out numberofpyramidlevels, out anglestart, out angleextent, out anglestep,
                                                            out _, out _, out _, out _, out _);

            return (int)numberofpyramidlevels;
        }

        public void ShapemodelExecute(ShapeModel command, IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            // After a successful search, the image is reduced to processData.InputRegion. With
            // Subtract the already reduced image is narrowed further; otherwise the reduction
            // starts again from the unreduced image.
            if (HalconExecuteImageProcessing.FindShapeModel(processData, command, drawservice as HalconViewAreaDrawService))
            {
                if (command.Subtract)
                {
                    HObject newImage;

                    HOperatorSet.ReduceDomain(processData.ReducedProcessedImage, processData.InputRegion, out newImage);

                    processData.ReducedProcessedImage = newImage;

                    newImage?.Dispose();
                }
                else
                {
                    HObject newimage;

                    HOperatorSet.ReduceDomain(processData.UnreducedProcessedImage, processData.InputRegion, out newimage);

                    processData.ReducedProcessedImage = newimage;

                    newimage?.Dispose();
                }
            }
            else
            {
                Utils.ReportProgress("Shape model not found with the current settings.");

                // A failed search clears the region so later commands work on nothing instead of a
                // stale area.
                processData.InputRegion = null;

            }
        }

        public void SmoothenImageExecute(SmoothenImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            HObject smoothednoreducedimage;
            HObject smoothedreducedimage;

            // Both images get the same filter and alpha; the filter enum's member name is the
            // string HALCON receives.
            HOperatorSet.SmoothImage(processData.ReducedProcessedImage, out smoothednoreducedimage, command.Filter.ToString(), (HTuple)command.Alpha);
            HOperatorSet.SmoothImage(processData.UnreducedProcessedImage, out smoothedreducedimage, command.Filter.ToString(), (HTuple)command.Alpha);

            processData.ReducedProcessedImage = smoothednoreducedimage;
            processData.UnreducedProcessedImage = smoothedreducedimage;

            smoothednoreducedimage?.Dispose();
            smoothedreducedimage?.Dispose();
        }
        /// <summary>
        /// With "rgb" the three channels are taken directly. Otherwise each call to
        /// GetColorSpaceChannel converts the whole image again and keeps one of the three results.
        /// </summary>
        private void ColorSpaceToChannels(string colorspace, HObject image, out HObject channel1, out HObject channel2, out HObject channel3)
        {
            if (colorspace == "rgb")
            {
                HOperatorSet.AccessChannel(image, out channel1, (HTuple)1);
                HOperatorSet.AccessChannel(image, out channel2, (HTuple)2);
                HOperatorSet.AccessChannel(image, out channel3, (HTuple)3);
            }
            else
            {
                GetColorSpaceChannel(image, out channel1, colorspace, 1);
                GetColorSpaceChannel(image, out channel2, colorspace, 2);
                GetColorSpaceChannel(image, out channel3, colorspace, 3);
            }
        }

        private double GetThresholdFromImageRegion(HObject imagearea, HObject region)
        {
            HTuple min, max, range;
            // Cutting 50 percent from each end of the histogram leaves min and max close to the
            // median, so the returned midpoint is near the region's median gray value.
            HOperatorSet.MinMaxGray(region, imagearea, (HTuple)50, out min, out max, out range);

            return 0.5 * (min.D + max.D);
        }

        /// <summary>
        /// Automatic mode lets HALCON pick the threshold using the method and light/dark choice
        /// named by the enum members. Manual mode sorts the two limits first: Threshold1 = 200 and
        /// Threshold2 = 80 select gray values 80 to 200.
        /// </summary>
        private static void PerformThreshold(Threshold threshold, HObject channel, out HObject region)
        {
            if (threshold.AutoThreshold)
            {
                HTuple usedthreshold;
                HOperatorSet.BinaryThreshold(channel, out region, threshold.ThresholdMode.ToString(),
                                                threshold.ThresholdRange.ToString(), out usedthreshold);
            }
            else
            {
                int min = threshold.Threshold1 < threshold.Threshold2 ? threshold.Threshold1 : threshold.Threshold2;
                int max = threshold.Threshold2 > threshold.Threshold1 ? threshold.Threshold2 : threshold.Threshold1;

                HOperatorSet.Threshold(channel, out region, (HTuple)min, (HTuple)max);
            }

        }

        public string GetBrightnessInformation(ThresholdImageProcessingCommand command, object area, object region)
        {
            HObject areaimage = area as HObject;
            HObject roi = region as HObject;

            int derivedresult = 0;
            int derivedresult2 = 0;
            int derivedresult3 = 0;

            if (ImageProcessingData.IsRegionEmptyCheck(areaimage)
                || ImageProcessingData.IsRegionEmptyCheck(roi))
            {
                return null;
            }

            // With one threshold the image is reduced to gray and handled as in
            // GetBaseBrightnessInformation, including the rounding of halves to even.
            if (command.Thresholds.Count == 1)
            {
                //only single channel
                HObject grayimage;
                HOperatorSet.Rgb1ToGray(areaimage, out grayimage);

                //get minmax threshold to show in info box
                HTuple min, max, range;
                HOperatorSet.MinMaxGray(roi, grayimage, (HTuple)5, out min, out max, out range);
                if (grayimage != null)
                {
                    grayimage.Dispose();
                }
                if (min == null || max == null || range == null)
                {
                    return null;
                }

                derivedresult = Convert.ToInt32(0.5 * (min.D + max.D));

                return string.Format("Brightness {0}", derivedresult);

            }

            HObject channel1, channel2, channel3;
            ColorSpaceToChannels(command.ColorSpace, areaimage, out channel1, out channel2, out channel3);

            // Each channel is summarised by the near-median value from
            // GetThresholdFromImageRegion, and the channel image is disposed right after use.
            double thresholddouble = GetThresholdFromImageRegion(channel1, roi);
            channel1?.Dispose();

            double threshold2double = GetThresholdFromImageRegion(channel2, roi);
            channel2?.Dispose();

            double threshold3double = GetThresholdFromImageRegion(channel3, roi);
            channel3?.Dispose();

            // The display names come from the matching colour space. An unknown colour space
            // returns null even though the three values were computed.
            ColorSpace space = AvailableColorSpaces.ColorSpaces.Find(c => c.Name == command.ColorSpace);

            if (space != null)
            {
                string feedback = string.Empty;

                int channelcount = space.ChannelsOnly.Count;

                // Builds "name: value" pairs, so channels named X, Y and Z with values 12.4, 200.5
                // and 97 give "X: 12, Y: 200, Z: 97". The last value gets no trailing separator.
                for (int i = 0; i < channelcount; i++)
                {
                    Channel value = space.ChannelsOnly[i];

                    feedback += value.ChannelName;

                    if (i == 0)
                    {
                        derivedresult = Convert.ToInt32(thresholddouble);
                        feedback = string.Format("{0}: {1}, ", feedback, derivedresult);
                    }
                    else if (i == 1)
                    {
                        derivedresult2 = Convert.ToInt32(threshold2double);
                        feedback = string.Format("{0}: {1}, ", feedback, derivedresult2);
                    }
                    else if (i == 2)
                    {
                        derivedresult3 = Convert.ToInt32(threshold3double);
                        feedback = string.Format("{0}: {1}", feedback, derivedresult3);
                    }
                }

                return feedback;
            }

            return null;


        }

        /// <summary>
        /// Thresholds either three colour channels or a gray version of the image and turns the
        /// result into the new input region. With Substract the reduced image is thresholded and
        /// the result replaces the region; otherwise the unreduced image is used and the result is
        /// added to the existing region.
        /// </summary>
        public void ThresholdCommandExecute(ThresholdImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            HObject newRegion = null;

            HObject baseimage;

            if (command.Substract)
            {
                baseimage = processData.ReducedProcessedImage;
            }
            else
            {
                baseimage = processData.UnreducedProcessedImage;
            }

            if (command.UseColorChannel)
            {
                HTuple channelcount;

                HOperatorSet.CountChannels(baseimage, out channelcount);

                // Colour mode needs at least three channels; with fewer, the region is left
                // unchanged and a progress message is reported.
                if (channelcount < 3)
                {
                    Utils.ReportProgress(string.Format("Image does not have the required 3 channels. Only {0} channels are available.", channelcount));
                    return;
                }

                HObject colorspacechannel1;
                HObject colorspacechannel2;
                HObject colorspacechannel3;

                ColorSpaceToChannels(command.ColorSpace, baseimage, out colorspacechannel1, out colorspacechannel2,
                                                out colorspacechannel3);

                if (processData.IsRegionEmpty(colorspacechannel1) || processData.IsRegionEmpty(colorspacechannel2) ||
                    processData.IsRegionEmpty(colorspacechannel3))
                {
                    Utils.ReportProgress("One of the channels is empty. Further processing not supported");
                    return;
                }

                HObject channelregion;

                // Thresholds[0], [1] and [2] belong to channels 1, 2 and 3 in that order, so the
                // command must carry three thresholds in colour mode.
                PerformThreshold(command.Thresholds[0], colorspacechannel1, out channelregion);

                HObject channelregion2;

                PerformThreshold(command.Thresholds[1], colorspacechannel2, out channelregion2);

                HObject channelregion3;

                PerformThreshold(command.Thresholds[2], colorspacechannel3, out channelregion3);


                if (processData.IsRegionEmpty(channelregion) || processData.IsRegionEmpty(channelregion2) || processData.IsRegionEmpty(channelregion3))
                {
                    newRegion = null;
                }
                else
                {
                    HObject tempintersection1;

                    // A pixel belongs to the result only if it passes all three channel
                    // thresholds; an empty intermediate intersection stops the chain with a null
                    // result.
                    HOperatorSet.Intersection(channelregion, channelregion2, out tempintersection1);
                    if (processData.IsRegionEmpty(tempintersection1))
                    {
                        Trace.WriteLine("Intersection between channel 1 region and channel 2 region is not available. Found region will be empty.");
                        newRegion = null;
                    }
                    else
                    {
                        HObject tempintersection2;

                        HOperatorSet.Intersection(channelregion3, tempintersection1, out tempintersection2);
                        tempintersection1?.Dispose();

                        if (processData.IsRegionEmpty(tempintersection2))
                        {
                            Trace.WriteLine("Intersection between channel 2 region and channel 3 region is not available. Found region will be empty");
                            newRegion = null;

                        }
                        else
                        {
                            // With a remembered region the colour result is first clipped to it.
                            // It replaces the input region when the input region equals the
                            // remembered one; otherwise it is added to the input region, or copied
                            // when that region is empty. An empty remembered region leaves
                            // newRegion null.
                            if (command.UseCurrentlyRememberedRegion)
                            {
                                HObject rememberedregion = processData.GetCurrentlyRememberedRegion()?.Region as HObject;
                                if (!processData.IsRegionEmpty(rememberedregion))
                                {
                                    HObject intersection;
                                    HOperatorSet.Intersection(rememberedregion, tempintersection2, out intersection);
                                    tempintersection2?.Dispose();

                                    //add to previous region if enabled, else replace.
                                    if (processData.DoesCurrentInputRegionEqualRemeberedRegion())
                                    {
                                        newRegion = intersection;
                                    }
                                    else
                                    {
                                        if (!(processData.IsRegionEmpty(processData.InputRegion)))
                                        {
                                            HOperatorSet.Union2(processData.InputRegion, intersection, out newRegion);
                                            intersection?.Dispose();
                                        }
                                        else
                                        {
                                            newRegion = new HObject(intersection);
                                            intersection.Dispose();
                                        }
                                    }
                                }
                            }
                            else if (command.Substract)
                            {
                                newRegion = tempintersection2;
                            }
                            else
                            {
                                HOperatorSet.Union2(processData.InputRegion, tempintersection2, out newRegion);
                            }
                        }
                    }
                }

                channelregion?.Dispose();
                channelregion2?.Dispose();
                channelregion3?.Dispose();

                colorspacechannel1?.Dispose();
                colorspacechannel2?.Dispose();
                colorspacechannel3?.Dispose();
            }
            else
            {
                HObject image;

                HOperatorSet.Rgb1ToGray(baseimage, out image);

                HObject channelregion;

                // In gray mode only the first threshold is used.
                PerformThreshold(command.Thresholds.FirstOrDefault(), image, out channelregion);

                if (processData.IsRegionEmpty(channelregion))
                {
                    newRegion = null;
                }
                else
                {
                    // Same handling of the remembered region as in colour mode, except that an
                    // empty intersection with it also leaves newRegion null.
                    if (command.UseCurrentlyRememberedRegion)
                    {
                        if (processData.RememberedRegions != null)
                        {
                            HObject rememberedregion = processData.GetCurrentlyRememberedRegion()?.Region as HObject;

                            if (!processData.IsRegionEmpty(rememberedregion))
                            {
                                HObject rd3;

                                HOperatorSet.Intersection(rememberedregion, channelregion, out rd3);

                                if (!processData.IsRegionEmpty(rd3))
                                {
                                    //add to previous region if enabled, else replace.
                                    if (processData.DoesCurrentInputRegionEqualRemeberedRegion())
                                    {
                                        newRegion = rd3;
                                    }
                                    else
                                    {
                                        HOperatorSet.Union2(processData.InputRegion, rd3, out newRegion);
                                    }
                                }
                            }

                        }
                    }
                    else if (command.Substract)
                    {
                        newRegion = channelregion;
                    }
                    else
                    {
                        HOperatorSet.Union2(processData.InputRegion, channelregion, out newRegion);
                    }
                }
                image?.Dispose();
            }

            // An empty result clears the input region only under Substract; in adding mode the
            // previous region is kept unchanged.
            if (processData.IsRegionEmpty(newRegion))
            {
                if (command.Substract)
                {
                    Utils.ReportProgress("Found region for threshold is empty and substract is enabled, input region will also be empty ");

                    processData.InputRegion = null;
                }
            }
            else
            {
                processData.InputRegion = newRegion;
            }

            newRegion?.Dispose();
        }

        /// <summary>
        /// Replaces the input region by a shape transform of it. With FullSelection the whole
        /// region is transformed at once; otherwise each connected component is transformed and the
        /// results are merged. Two separate blobs thus give one shape covering both, or two shapes.
        /// </summary>
        public void TransformRegionExecute(TransformRegionImageProcessingCommand command, IIndependentImageProcessingData idprocessData)
        {
            ImageProcessingData processData = idprocessData as ImageProcessingData;
            if (processData == null)
            {
                return;
            }

            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            if (command.FullSelection)
            {
                HTuple count;

                HOperatorSet.CountObj(processData.InputRegion, out count);

                HObject merged;

                // Several region objects are merged first so ShapeTrans yields one shape for the
                // whole selection instead of one per object.
                if (count > 1)
                {
                    HOperatorSet.Union1(processData.InputRegion, out merged);

                    processData.InputRegion = merged;

                    merged?.Dispose();
                }

                HOperatorSet.ShapeTrans(processData.InputRegion, out merged, command.Shape.ToString());

                processData.InputRegion = merged;

                merged?.Dispose();
            }
            else
            {
                HObject result = null;

                HObject connections;

                HOperatorSet.Connection(processData.InputRegion, out connections);

                if (connections == null)
                {
                    return;
                }

                HTuple connectionCount;

                HOperatorSet.CountObj(connections, out connectionCount);

                // HALCON object indices start at 1, so the loop runs from 1 to connectionCount
                // inclusive.
                for (HTuple i = 1; i <= connectionCount; i = (HTuple)((int)i + 1))
                {
                    HObject region;

                    HOperatorSet.SelectObj(connections, out region, i);

                    if (region != null)
                    {
                        if (!processData.IsRegionEmpty(region))
                        {
                            HOperatorSet.ShapeTrans(region, out region, command.Shape.ToString());

                            // The first component starts the result and every later one is united
                            // with it.
                            if (i == 1)
                            {
                                HOperatorSet.Union1(region, out result);
                            }
                            else
                            {
                                HOperatorSet.Union2(result, region, out result);
                            }

                            region?.Dispose();
                        }
                    }
                }
                processData.InputRegion = result;

                connections?.Dispose();
                result?.Dispose();
            }
        }

        /// <summary>
        /// Splits a multi-channel image into its first three channels, converts them from RGB to
        /// colorSpace unless that is "rgb", and returns a new object for the requested channel. The
        /// channel stays null for a single-channel image, for channelNr outside 1 to 3, or when the
        /// chosen channel is empty.
        /// </summary>
        private static void GetColorSpaceChannel(HObject image, out HObject channel, string colorSpace, int channelNr)
        {
            channel = null;

            HTuple numchannels;
            HOperatorSet.CountChannels(image, out numchannels);

            if (numchannels > 1)
            {
                HObject rchannel;
                HOperatorSet.AccessChannel(image, out rchannel, (HTuple)1);

                HObject gchannel;
                HOperatorSet.AccessChannel(image, out gchannel, (HTuple)2);

                HObject bchannel;
                HOperatorSet.AccessChannel(image, out bchannel, (HTuple)3);

                if (colorSpace != "rgb")
                {
                    // The conversion writes its results back into the same three variables, so the
                    // switch below picks from the converted channels.
                    HOperatorSet.TransFromRgb(rchannel, gchannel, bchannel, out rchannel, out gchannel, out bchannel, (HTuple)colorSpace);
                }

                switch (channelNr)
                {
                    case 1:
                        if (!ImageProcessingData.IsRegionEmptyCheck(rchannel))
                        {
                            // A new HObject is created from the chosen channel before the three
                            // channel variables are disposed below.
                            channel = new HObject(rchannel);
                        }
                        break;
                    case 2:
                        if (!ImageProcessingData.IsRegionEmptyCheck(gchannel))
                        {
                            channel = new HObject(gchannel);
                        }
                        break;
                    case 3:
                        if (!ImageProcessingData.IsRegionEmptyCheck(bchannel))
                        {
                            channel = new HObject(bchannel);
                        }
                        break;
                    default:
                        break;
                }
                rchannel?.Dispose();
                gchannel?.Dispose();
                bchannel?.Dispose();
            }
        }
    }
}
