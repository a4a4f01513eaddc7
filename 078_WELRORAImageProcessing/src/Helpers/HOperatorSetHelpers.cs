/*
 * Wraps HALCON operators from HOperatorSet into static methods that take and return HObject,
 * HTuple or plain .NET values, so callers avoid juggling out parameters. Operators with several
 * outputs are packed into a DisposableDictionary under fixed string keys, while scalar results are
 * copied into doubles and the source tuples disposed right away. Serialization helpers turn
 * objects, tuples and shape models into byte arrays and back through a MemoryStream. Bar code and
 * data code searches create a temporary handle, run the search and convert strings and regions
 * into BarCodeDataCodeModel items. The memory cache pair shares one static flag, and a startup
 * check compares environment variables and the loaded runtime against ThisHalconVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Models;
using WELRORA.UtilsManaged;
using HalconDotNet;

namespace WELRORA.ImageProcessing.Helpers
{
    public static class HOperatorSetHelpers
    {
        /// <summary>
        /// Version text matched by substring against HALCONROOT and against the version the runtime
        /// reports, and quoted in the error messages; because it is a public mutable field,
        /// changing it changes which installation passes the check.
        /// </summary>
        public static string ThisHalconVersion = "20.11";

        /// <summary>
        /// Set by SetMemoryCache and cleared by ClearMemoryCache, so the cache settings are applied
        /// once and applied again only after a clear.
        /// </summary>
        private static bool _memorycachset;

        /// <summary>
        /// Returns one channel of an image as a new HObject, or null when the input is null, has no
        /// channels, channelNr exceeds the channel count, or HALCON throws (the exception goes to
        /// Utils.HandleException). Example: a one-channel gray image with channelNr 2 gives 2 &gt;
        /// 1 and returns null without calling the operator.
        /// </summary>
        public static HObject AccessChannel(HObject hObject, int channelNr)
        {
            if (hObject == null)
                return null;
            try
            {
                // The count tuple is disposed by the using block once the channel has been
                // extracted or the method has returned early.
                using (var count = CountChannels(hObject))
                {
                    if (count == null || (int)count == 0)
                        return null;
                    if (channelNr > count)
                        return null;
                    // Channel numbers passed to HALCON are 1-based, so channel 1 is the first
                    // channel.
                    HOperatorSet.AccessChannel(hObject, out var outchannel, channelNr);
                    return outchannel;
                }
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            return null;
        }

        /// <summary>
        /// Affine transformation of XLD-contours. 
        /// Only the basic argument is given. Other arguments are determined automatically.
        /// </summary>
        public static HObject AffineTransContourXld(HObject contours, HTuple homatid)
        {
            HObject cResult;
            // homatid is a homogeneous 2D matrix tuple, such as one built with HomMat2dIdentity
            // followed by Homat2DTranslate or Homat2DRotate.
            HOperatorSet.AffineTransContourXld(contours, out cResult, homatid);
            return cResult;
        }

        /// <summary>
        /// Transform points with an affin 2d-transformation.
        /// </summary>
        public static DisposableDictionary<string, HTuple> AffineTransPixel(HTuple homatid, HTuple row, HTuple col)
        {
            // row and col may hold many points; the transformed tuples under "rows" and "cols"
            // keep the input order, so index i in each belongs to input point i.
            HOperatorSet.AffineTransPixel(homatid, row, col, out var trow, out var tcol);
            var dic = new Dictionary<string, HTuple>()
            {
                { "rows", trow }, 
                { "cols", tcol }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Transforms a region with the homogeneous matrix; interpolate is forwarded unchanged as
        /// the operator's interpolation setting.
        /// </summary>
        public static HObject AffineTransRegion(HObject region, HTuple homatid, HTuple interpolate)
        {
            HObject cResult;
            HOperatorSet.AffineTransRegion(region, out cResult, homatid, interpolate);
            return cResult;
        }

        public static HObject AffineTransContourXld(HObject contour, HTuple homatid, HTuple interpolate)
        {
            HObject cResult;
            HOperatorSet.AffineTransContourXld(contour, out cResult, homatid);
            return cResult;
        }

        /// <summary>
        /// All parameters go to the operator unchanged; the caller owns the returned image and must
        /// dispose it.
        /// </summary>
        public static HObject AnisotropicDiffusion(HObject hobj, string mode, double contrast, double theta, int iterations)
        {
            HOperatorSet.AnisotropicDiffusion(hobj, out var result, mode, contrast, theta, iterations);
            return result;
        }

        /// <summary>
        /// Runs a deep OCR handle, such as one from CreateDeepOcr, on the image; mode selects what
        /// the operator returns, and the result tuple is handed back as is.
        /// </summary>
        public static HTuple ApplyDeepOcr(HObject hobj, HTuple htup, string mode)
        {
            HOperatorSet.ApplyDeepOcr(hobj, htup, mode, out var classification);
            return classification;
        }

        /// <summary>
        /// Returns area and centroid under "area", "row" and "column"; for an object holding
        /// several regions each tuple has one entry per region, in object order.
        /// </summary>
        public static DisposableDictionary<string, HTuple> AreaCenter(HObject hobj)
        {
            HOperatorSet.AreaCenter(hobj, out var area, out var row, out var column);
            var dic = new Dictionary<string, HTuple>()
            {
                {"area", area },
                {"row", row },
                {"column", column }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// XLD variant of AreaCenter that adds "order", the point order HALCON reports for each
        /// contour.
        /// </summary>
        public static DisposableDictionary<string, HTuple> AreaCenterXld(HObject hobj)
        {
            HOperatorSet.AreaCenterXld(hobj, out var area, out var row, out var column, out var pointorder);
            var dic = new Dictionary<string, HTuple>()
            {
                { "area", area},
                { "row", row },
                { "column", column },
                { "order", pointorder }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Returns the boundary of a region; type selects the kind of boundary and is passed
        /// through.
        /// </summary>
        public static HObject Boundary(HObject hobj, string type)
        {
            HOperatorSet.Boundary(hobj, out var result, type);
            return result;
        }

        /// <summary>
        /// Rebuilds an HObject from bytes produced by HObjectToByteArray; null input gives null
        /// instead of an exception, while malformed bytes surface as whatever HObject.Deserialize
        /// throws.
        /// </summary>
        public static HObject ByteArrayToHObject(byte[] bytearray)
        {
            HObject returnObj;

            if (bytearray != null)
            {
                using (var memStream = new MemoryStream(bytearray))
                {
                    returnObj = HObject.Deserialize(memStream);
                }
            }
            else
            {
                return null;
            }

            return returnObj;
        }

        /// <summary>
        /// Counterpart of HShapeModelToByteArray; null bytes give null.
        /// </summary>
        public static HShapeModel ByteArrayToHShapeModel(byte[] bytearray)
        {
            HShapeModel returnObj;

            if (bytearray != null)
            {
                using (var memStream = new MemoryStream(bytearray))
                {
                    returnObj = HShapeModel.Deserialize(memStream);
                }
            }
            else
            {
                return null;
            }

            return returnObj;
        }

        /// <summary>
        /// Counterpart of TupleToByteArray; null bytes give null.
        /// </summary>
        public static HTuple ByteArrayToTuple(byte[] bytearray)
        {
            HTuple returnObj;

            if (bytearray != null)
            {
                using (var memStream = new MemoryStream(bytearray))
                {
                    returnObj = HTuple.Deserialize(memStream);
                }
            }
            else
            {
                return null;
            }

            return returnObj;
        }

        /// <summary>
        /// Creates a bar code model with empty parameter name and value tuples, so default settings
        /// apply; FindBarCode disposes the handle after one search.
        /// </summary>
        private static HTuple CreateBarCodeModel()
        {
            HOperatorSet.CreateBarCodeModel(new HTuple(), new HTuple(), out var barCodeHandle);
            return barCodeHandle;
        }

        /// <summary>
        /// Builds a 2D data code model for the given type, then sets persistence and the
        /// enhanced_recognition default parameter set before any search; FindDataCode disposes it
        /// after use.
        /// </summary>
        private static HTuple CreateDataCodeModel(string codeType)
        {
            HOperatorSet.CreateDataCode2dModel(codeType, new HTuple(), new HTuple(), out var dataCodeModel);
            HOperatorSet.SetDataCode2dParam(dataCodeModel, "persistence", 1);
            HOperatorSet.SetDataCode2dParam(dataCodeModel, "default_parameters", "enhanced_recognition");
            return dataCodeModel;
        }

        /// <summary>
        /// Pairs decoded strings with their symbol regions. Returns null, not an empty list, when
        /// nothing was decoded or when the string count differs from the region count; otherwise
        /// one item per region, in order. Example: three strings and three regions give three
        /// items, the second holding string index 1 and region 2.
        /// </summary>
        private static List<BarCodeDataCodeModel> BarCodeOrDataCodeTupleToListOfBarCodeModel(HTuple barCodeOrDatCodeTuple, HObject regions)
        {
            if (barCodeOrDatCodeTuple == null || barCodeOrDatCodeTuple.Length == 0)
                return null;

            int barCodesFound = barCodeOrDatCodeTuple.Length;
            int regionCount = regions.CountObj();

            if (barCodesFound != regionCount)
                return null;

            List<BarCodeDataCodeModel> results = new List<BarCodeDataCodeModel>();

            // Loop through the results and create new BarCodeModels
            for (int n = 1; n <= regionCount; n++)
            {
                // SelectObj counts objects from 1 while the tuple counts from 0, hence n - 1 for
                // the string and n for the region.
                var element = barCodeOrDatCodeTuple[n - 1];
                // Each Region is wrapped in a new HObject so every item holds its own object.
                results.Add(new BarCodeDataCodeModel
                {
                    ScannedResultString = (string) element,
                    Region = new HObject(regions.SelectObj(n))
                });
            }

            return results;
        }

        /// <summary>
        /// Returns the class name of the object, such as "region" or "image", as a tuple.
        /// </summary>
        public static HTuple GetObjClass(HObject obj)
        {
            HOperatorSet.GetObjClass(obj, out var objClass);
            return objClass;
        }

        /// <summary>
        /// Runs one bar code search with a fresh default model; codeTypes limits which symbologies
        /// are read. The handle is disposed when the using block ends, after the strings and
        /// regions have been turned into models.
        /// </summary>
        public static List<BarCodeDataCodeModel> FindBarCode(HObject image, HTuple codeTypes)
        {
            using (var barCodeHandle = CreateBarCodeModel())
            {
                HOperatorSet.FindBarCode(image, out var barcodeSymbolRegions, barCodeHandle, codeTypes, out var barCodesFound);
                return BarCodeOrDataCodeTupleToListOfBarCodeModel(barCodesFound, barcodeSymbolRegions);
            }
        }

        /// <summary>
        /// Searches for one 2D data code type; "stop_after_result_num" set to 1 ends the search
        /// after the first decoded symbol, so the list has at most one item.
        /// </summary>
        public static List<BarCodeDataCodeModel> FindDataCode(HObject image, HTuple codeType)
        {
            using (var dataCodeModel = CreateDataCodeModel(codeType))
            {
                HOperatorSet.FindDataCode2d(image, out var barCodeRegion, dataCodeModel, "stop_after_result_num",
                    1, out HTuple resultHandles, out HTuple decodedDataStrings);
                return BarCodeOrDataCodeTupleToListOfBarCodeModel(decodedDataStrings, barCodeRegion);
            }
        }

        /// <summary>
        /// Returns true only when HALCONROOT contains ThisHalconVersion, HALCONARCH contains the
        /// process architecture, and the loaded library reports a version containing
        /// ThisHalconVersion. Every other path reports or handles an error and returns false, so no
        /// exception leaves the method.
        /// </summary>
        public static bool VerifyIfHalconAvailableAndHalconLicenseValid()
        {
            bool returnValue = false;

            try
            {
                string halconArch = Environment.GetEnvironmentVariable("HALCONARCH");
                string halconRoot = Environment.GetEnvironmentVariable("HALCONROOT");
                // Architecture follows the process, not the machine: a 32-bit process on a 64-bit
                // system requires "x86" in HALCONARCH.
                var processArch = Environment.Is64BitProcess ? "x64" : "x86";

                // Missing variables are reported before any HALCON call is made.
                if (string.IsNullOrEmpty(halconRoot) || string.IsNullOrEmpty(halconArch))
                {
                    Utils.ReportError(new ApplicationException(
                        $"HALCONROOT and HALCONARCH environment viariables not found. Make sure Halcon runtime for Halcon version '{ThisHalconVersion}' and architecture '{processArch}' is installed on this computer!"));
                }
                else if (halconRoot.Contains(ThisHalconVersion) && halconArch.Contains(processArch))
                {
                    // Call into Halcon so that loading and license problems surface as exceptions
                    HOperatorSet.GetSystem("version", out var version);

                    // Substring test: with ThisHalconVersion "20.11", any reported version text
                    // containing "20.11" passes.
                    if (version != null && version.ToString().Contains(ThisHalconVersion))
                    {
                        returnValue = true;
                    }
                    else
                    {
                        Utils.ReportError(new ApplicationException(
                            $"Halcon version installed does not match the version selected. Currently installed is Halcon '{version}', selected is Halcon '{ThisHalconVersion}'. Login as welrora service user and check the software settings!"));
                    }
                }
                else
                {
                    Utils.ReportError(new ApplicationException(
                        $"Halcon root or Halcon architecture for the the version selected does not match. Currently Halcon root '{halconRoot}' and '{halconArch}' are currently set, required is Halcon {ThisHalconVersion} and {processArch}. Login as welrora service user and check the software settings!"));
                }
            }
            catch (AccessViolationException e)
            {
                // Halcon produces a AccessViolationException when the Halcon dll is unable to be loaded.
                Utils.HandleException(e);
                // The caught exception is kept as the inner exception of the reported one.
                Utils.ReportError(new ApplicationException(
                    $"Halcon version installed does not match the version selected. This typically happens to application engineers that have multiple versions installed. Please select Halcon {ThisHalconVersion} with Halcon version selection tools",
                    e));
            }
            catch (HOperatorException e)
            {
                // Halcon uses Exceptions to indicate if anything is wrong with the license. This is the best way to check the license, but not efficient.
                Utils.HandleException(e);
            }
            catch (EntryPointNotFoundException e)
            {
                // Halcon produces a EntryPointNotFoundException when there are multiple versions of Halcon installed and the wrong one is selected. 
                Utils.HandleException(e);
                Utils.ReportError(new ApplicationException("Possibly wrong Halcon version selected", e));
            }
            catch (Exception e)
            {
                // Any other failure is only handed to Utils.HandleException, not reported, and the
                // method still returns false.
                Utils.HandleException(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Sets the image cache capacity to 0, asks the global memory cache to clean up and sets
        /// the temporary cache to idle, then clears the flag so the next SetMemoryCache call
        /// applies its settings again.
        /// </summary>
        public static void ClearMemoryCache()
        {
            HOperatorSet.SetSystem("image_cache_capacity", 0);
            HOperatorSet.SetSystem("global_mem_cache", "cleanup");
            HOperatorSet.SetSystem("temporary_mem_cache", "idle");
            _memorycachset = false;
        }

        /// <summary>
        /// Splits an image into three channels for colorspace. Returns null when the image check
        /// reports empty. For "rgb" the list holds only the channels that exist, so a
        /// single-channel image gives a list of one; any other colour space needs all three
        /// channels, otherwise TransFromRgb returns null.
        /// </summary>
        public static DisposableEnumerable<HObject> ColorSpaceToChannels(string colorspace, HObject image)
        {
            if (HalconHelperMethods.IsRegionEmptyCheck(image))
                return null;

            // The comparison is exact and case-sensitive, so "RGB" takes the conversion path
            // instead.
            if (colorspace == "rgb")
            {
                var lst = new List<HObject>();

                var ch1 = AccessChannel(image, 1);
                if (ch1 != null) lst.Add(ch1);

                var ch2 = AccessChannel(image, 2);
                if (ch2 != null) lst.Add(ch2);

                var ch3 = AccessChannel(image, 3);
                if (ch3 != null) lst.Add(ch3);
                return new DisposableEnumerable<HObject>(lst);
            }
            // TransFromRgb to disposable enumarable and make sure all are not empty.
            return TransFromRgb(AccessChannel(image, 1), AccessChannel(image, 2), AccessChannel(image, 3), colorspace);
        }

        /// <summary>
        /// Splits a region into connected components, one object per component.
        /// </summary>
        public static HObject Connection(HObject hobj)
        {
            HOperatorSet.Connection(hobj, out var cc);
            return cc;
        }

        public static HTuple CountChannels(HObject hobj)
        {
            HOperatorSet.CountChannels(hobj, out var channels);
            return channels;
        }

        /// <summary>
        /// Number of objects in an iconic tuple; FindNearestToRowAndCol uses it as its loop bound.
        /// </summary>
        public static HTuple CountObj(HObject hobj)
        {
            HOperatorSet.CountObj(hobj, out var objCount);
            return objCount;
        }

        public static HTuple CreateDeepOcr(string genParamName, string genParamValue)
        {
            HOperatorSet.CreateDeepOcr(genParamName, genParamValue, out var createdOcrHandle);
            return createdOcrHandle;
        }

        /// <summary>
        /// Creates an interactive ellipse drawing object; the returned id is what
        /// GetDrawingObjectIconic reads the drawn region from.
        /// </summary>
        public static HTuple CreateDrawingObjectEllipse(
            double row,
            double col,
            double phi,
            double radius1,
            double radius2)
        {
            HOperatorSet.CreateDrawingObjectEllipse(row, col, phi, radius1, radius2, out var drawId);
            return drawId;
        }

        /// <summary>
        /// Same as the ellipse variant but for a rotated rectangle given by center, angle and the
        /// two half-lengths.
        /// </summary>
        public static HTuple CreateDrawingObjectRectangle2(
            double row,
            double col,
            double phi,
            double length1,
            double length2)
        {
            HOperatorSet.CreateDrawingObjectRectangle2(row, col, phi, length1, length2, out var drawId);
            return drawId;
        }

        /// <summary>
        /// Creates a shape model searched over rotation and scale ranges; minContrast is passed in
        /// its string form, so a numeric 10 arrives as "10".
        /// </summary>
        public static HTuple CreateScaledShapeModel(HObject template, HTuple numlevels, double anglestart,
            double angleextend,
            HTuple anglestep, double scalemin, double scalemax, HTuple scalestep, string optimization, string metric,
            int contrast, HTuple minContrast)
        {
            HOperatorSet.CreateScaledShapeModel(template, numlevels, anglestart, angleextend, anglestep, scalemin,
                scalemax, scalestep, optimization, metric, contrast, minContrast.ToString(), out var modelid);
            return modelid;
        }

        /// <summary>
        /// Cuts the image down to the bounding rectangle of its domain.
        /// </summary>
        public static HObject CropDomain(HObject hobj)
        {
            HOperatorSet.CropDomain(hobj, out var cropped);
            return cropped;
        }

        /// <summary>
        /// Returns, per region, the two most distant points and their distance under "row1",
        /// "col1", "row2", "col2" and "diameter".
        /// </summary>
        public static DisposableDictionary<string, HTuple> DiameterRegion(HObject regions)
        {
            HOperatorSet.DiameterRegion(regions, out var row1, out var col1, out var row2, out var col2,
                out var diameter);
            var dic = new Dictionary<string, HTuple>()
            {
                {"row1", row1 },
                {"col1", col1 },
                {"row2", row2 },
                {"col2", col2 },
                {"diameter", diameter }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Region difference: the parts of hobj not covered by inputRegion.
        /// </summary>
        public static HObject Difference(HObject hobj, HObject inputRegion)
        {
            HOperatorSet.Difference(hobj, inputRegion, out var difference);
            return difference;
        }

        /// <summary>
        /// Rectangular dilation; DilationRectangle1 takes width first, then height.
        /// </summary>
        public static HObject DilationRectangle(HObject hobj, double width, double height)
        {
            HOperatorSet.DilationRectangle1(hobj, out var dilation, width, height);
            return dilation;
        }

        public static HObject DilationCircle(HObject hobj, double diameter)
        {
            HOperatorSet.DilationCircle(hobj, out var ho_Dilation, diameter);
            return ho_Dilation;
        }

        /// <summary>
        /// Returns the smallest and largest distance from the point (row, col) to the region. The
        /// tuples are converted to double first and disposed afterwards, so the out values stay
        /// valid; FindNearestToRowAndCol uses only the minimum.
        /// </summary>
        public static void DistancePr(HObject hobj, double row, double col, out double distancemin,
            out double distancemax)
        {
            HOperatorSet.DistancePr(hobj, row, col, out var y, out var x);
            distancemin = y;
            distancemax = x;

            y?.Dispose();
            x?.Dispose();
        }

        /// <summary>
        /// Calculate the minimum distance of two regions.
        /// </summary>
        public static void DistanceRrMin(
            HObject region1,
            HObject region2,
            out double mindist,
            out double sourcerow,
            out double sourcecol,
            out double targetrow,
            out double targetcol
        )
        {
            // Each HTuple result is copied into its double out parameter before the tuples are
            // disposed.
            HOperatorSet.DistanceRrMin(region1, region2, out var hv_mindist, out var hv_sourcerow, out var hv_sourcecol,
                out var hv_targetrow, out var hv_targetcol);
            mindist = hv_mindist;
            sourcerow = hv_sourcerow;
            sourcecol = hv_sourcecol;
            targetrow = hv_targetrow;
            targetcol = hv_targetcol;

            hv_mindist?.Dispose();
            hv_sourcerow?.Dispose();
            hv_sourcecol?.Dispose();
            hv_targetrow?.Dispose();
            hv_targetcol?.Dispose();
        }

        /// <summary>
        /// Grabs the current contents of a HALCON window as an image the caller must dispose.
        /// </summary>
        public static HObject DumpWindowImage(HWindow hw)
        {
            HOperatorSet.DumpWindowImage(out var image, hw);
            return image;
        }

        /// <summary>
        /// Returns per-region ellipse parameters as arrays: Item1 the major radius, Item2 the minor
        /// radius and Item3 the orientation, one entry per region. The tuples are converted to
        /// double[] before disposal; null comes back only when an output tuple is null.
        /// </summary>
        public static Tuple<double[], double[], double[]> EllipticAxis(HObject regions)
        {
            HOperatorSet.EllipticAxis(regions, out var ra, out var rb, out var phi);
            if (ra != null && rb != null && phi != null)
            {
                double[] ar = ra, brr = rb, phir = phi;
                var returnvalue = new Tuple<double[], double[], double[]>(ar, brr, phir);
                ra.Dispose();
                rb.Dispose();
                phi.Dispose();
                return returnvalue;
            }
            return null;
        }

        /// <summary>
        /// Erodes the region with a circle of the given diameter.
        /// </summary>
        public static HObject ErosionCircle(HObject hobj, double diameter)
        {
            HOperatorSet.ErosionCircle(hobj, out var eroded, diameter);
            return eroded;
        }

        public static HObject ErosionRectangle(HObject hobj, double width, double height)
        {
            HOperatorSet.ErosionRectangle1(hobj, out var result, width, height);
            return result;
        }

        /// <summary>
        /// Fills every hole in the region.
        /// </summary>
        public static HObject FillUp(HObject region)
        {
            HOperatorSet.FillUp(region, out var regionWithoutHoles);
            return regionWithoutHoles;
        }

        /// <summary>
        /// Fills only holes whose feature value lies between min and max.
        /// </summary>
        public static HObject FillUpShape(HObject region, HTuple feature, HTuple min, HTuple max)
        {
            HOperatorSet.FillUpShape(region, out var polishRegion, feature, min, max);
            return polishRegion;
        }

        /// <summary>
        /// Will find the nearest to the x and y.
        /// Returns the region of the most nearest shape.
        /// </summary>
        /// <param name="regions"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static HObject FindNearestToRowAndCol(HObject regions, double row, double col)
        {
            if (regions == null)
                return null;

            using (var count = CountObj(regions))
            {
                if (count <= 0)
                    return null;

                // Holds the best minimum distance so far; starting at double.MaxValue lets the
                // first non-empty region become the candidate.
                var smallestdiff = double.MaxValue;
                HObject smallestRegion = null;

                for (var i = 1; i <= count; i++)
                {
                    using (var singleregion = SelectObj(regions, i))
                    {
                        if (singleregion == null || HalconHelperMethods.IsRegionEmptyCheck(singleregion))
                            continue;

                        DistancePr(singleregion, row, col, out var distancemin, out _);
                        // Only a strictly smaller distance replaces the candidate, so on ties the
                        // earlier region is kept; distances 5, 3, 3 select region 2.
                        if (!(distancemin < smallestdiff))
                            continue;

                        smallestdiff = distancemin;
                        // The previous candidate is disposed before cloning the new one, because
                        // singleregion itself is disposed when its using block ends.
                        smallestRegion?.Dispose();
                        smallestRegion = singleregion.Clone();
                    }
                }

                if (smallestRegion != null && !HalconHelperMethods.IsRegionEmptyCheck(smallestRegion))
                {
                    // A new HObject is returned and the clone disposed, so the caller receives its
                    // own object.
                    var returntype = new HObject(smallestRegion);
                    smallestRegion.Dispose();
                    return returntype;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches a shape model; results under "rows", "cols", "angles" and "scores" are aligned
        /// by index, entry i in each describing match i, and all are empty when nothing is found.
        /// </summary>
        public static DisposableDictionary<string, HTuple> FindShapeModel(HTuple modelid, HObject image,
            double angleStart, double angleExtend, string minScore, int nrOfMatches, double maxOverlap, string subPixel,
            string numLevels, double greediness)
        {
            HOperatorSet.FindShapeModel(image, modelid, angleStart, angleExtend, minScore, nrOfMatches, maxOverlap, subPixel,
                numLevels, greediness, out var rows, out var cols, out var angles, out var scores);
            var dic = new Dictionary<string, HTuple>()
            {
                {"rows", rows },
                {"cols", cols },
                {"angles", angles },
                {"scores", scores }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Scaled search through the HShapeModel instance method instead of HOperatorSet; adds
        /// "scales" to the same index-aligned keys.
        /// </summary>
        public static DisposableDictionary<string, HTuple> FindScaledShapeModel(HShapeModel model, HImage image,
            double angleStart, double angleExtend, double scaleMin, double scaleMax, HTuple minScore,
            int nrOfMatches,
            double maxOverlap, HTuple subPixel, HTuple numLevels, double greediness)
        {
            model.FindScaledShapeModel(image, angleStart, angleExtend, scaleMin, scaleMax, minScore,
                nrOfMatches, maxOverlap, subPixel, numLevels, greediness,
                out var rows, out var cols, out var angles, out var scales, out var scores);
            var dic = new Dictionary<string, HTuple>()
            {
                {"rows", rows },
                {"cols", cols },
                {"angles", angles },
                {"scales", scales },
                {"scores", scores }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        public static HObject GenCircle(double row, double col, double radius)
        {
            HOperatorSet.GenCircle(out var circle, row, col, radius);
            return circle;
        }

        /// <summary>
        /// Turns a region into its contour; mode chooses how the contour is traced.
        /// </summary>
        public static HObject GenContourRegionXld(HObject hobj, string mode)
        {
            HOperatorSet.GenContourRegionXld(hobj, out var cc, mode);
            return cc;
        }

        public static HObject GenEllipse(
            double row,
            double col,
            double phi,
            double radius1,
            double radius2)
        {
            HOperatorSet.GenEllipse(out var ellipse, row, col, phi, radius1, radius2);
            return ellipse;
        }

        public static HObject GenRegionLine(double row1, double col1, double row2, double col2)
        {
            HOperatorSet.GenRegionLine(out var line, row1, col1, row2, col2);
            return line;
        }

        /// <summary>
        /// Converts a contour into a region; mode decides whether the region is filled or covers
        /// only the margin.
        /// </summary>
        public static HObject GenRegionContourXld(
            HObject contour,
            string mode)
        {
            HOperatorSet.GenRegionContourXld(contour, out var region, mode);
            return region;
        }

        /// <summary>
        /// Axis-parallel rectangle from corner (row1, col1) to corner (row2, col2).
        /// </summary>
        public static HObject GenRectangle1(double row1, double col1, double row2, double col2)
        {
            HOperatorSet.GenRectangle1(out var rectangle1, row1, col1, row2, col2);
            return rectangle1;
        }

        /// <summary>
        /// Rotated rectangle around (row, col) with angle phi and half-lengths length1 and length2.
        /// </summary>
        public static HObject GenRectangle2(double row, double col, double phi, double length1, double length2)
        {
            HOperatorSet.GenRectangle2(out var rectangle, row, col, phi, length1, length2);
            return rectangle;
        }

        public static HObject GenRectangle2ContourXld(double row, double col, double phi, double length1,
            double length2)
        {
            HOperatorSet.GenRectangle2ContourXld(out var result, row, col, phi, length1, length2);
            return result;
        }

        /// <summary>
        /// Returns the brightness between 0 and 255 for the area.
        /// </summary>
        /// <param name="region"></param>
        /// <param name="grayimage"></param>
        /// <returns></returns>
        public static double GetBrightness(HObject region, HObject grayimage)
        {
            // A percentage of 5 ignores the darkest and brightest 5 percent of pixels, so a few
            // outliers do not shift the result.
            HOperatorSet.MinMaxGray(region, grayimage, 5, out var min, out var max, out var range);

            if (min != null && max != null)
            {
                // Brightness is the midpoint of the two values: min 40 and max 200 give 120.
                double brightness = 0.5 * (min.D + max.D);

                min?.Dispose();
                max?.Dispose();
                range?.Dispose();

                return brightness;
            }
            // Returns 0 when either tuple is null.
            return 0;
        }

        /// <summary>
        /// Picks one angle: the match angle when exactly one was found, otherwise the ellipse
        /// orientation of the region when that yields exactly one value, else 0. Example: angles
        /// [0.3, 1.2] fall back to the region's orientation.
        /// </summary>
        public static double GetAngleFromShapeModelResults(double[] angles, HObject region)
        {
            if (angles != null && angles.Length == 1)
                return angles[0];

            var elliptics = EllipticAxis(region);

            if (elliptics != null)
            {
                if (elliptics.Item3.Length == 1)
                    return elliptics.Item3[0];
            }

            return 0;
        }

        /// <summary>
        /// Reads the value stored under key in a HALCON dictionary handle.
        /// </summary>
        public static HTuple GetDictTuple(HTuple htup, string key)
        {
            HOperatorSet.GetDictTuple(htup, key, out var htuple);
            return htuple;
        }

        /// <summary>
        /// Reads the current region of a drawing object created by one of the CreateDrawingObject
        /// methods.
        /// </summary>
        public static HObject GetDrawingObjectIconic(HTuple draw_id)
        {
            HOperatorSet.GetDrawingObjectIconic(out var ho_DrawnRegion, draw_id);
            return ho_DrawnRegion;
        }

        /// <summary>
        /// Queries the available deep learning devices, passing empty parameter name and value
        /// tuples.
        /// </summary>
        public static HTuple GetOcrDevices()
        {
            HTuple unusedVar = new HTuple(), darwinList = new HTuple(), devices ;
            HOperatorSet.QueryAvailableDlDevices(unusedVar, darwinList, out devices);
            return devices;
        }

        /// <summary>
        /// Width and height are converted to double before the tuples are disposed.
        /// </summary>
        public static void GetImageSize(HObject hobj, out double width, out double height)
        {
            HOperatorSet.GetImageSize(hobj, out var hwidth, out var hheight);
            width = hwidth;
            height = hheight;

            hwidth.Dispose();
            hheight.Dispose();
        }

        /// <summary>
        /// Returns the model contours at the pyramid level given by level.
        /// </summary>
        public static HObject GetShapeModelContours(HTuple modelid, HTuple level)
        {
            HOperatorSet.GetShapeModelContours(out var contours, modelid, level);
            return contours;
        }

        /// <summary>
        /// Reads the creation parameters of a model handle into nine keys; the HShapeModel overload
        /// below returns the same keys.
        /// </summary>
        public static DisposableDictionary<string, HTuple> GetShapeModelParams(HTuple modelid)
        {
            HOperatorSet.GetShapeModelParams(modelid, out var numLevels, out var angleStart,
                out var angleExtend, out var angleStep, out var scaleMin, out var scaleMax, out var scaleStep, out var metric,
                out var mincontrast);
            var dic = new Dictionary<string, HTuple>()
            {
                {"numLevels", numLevels },
                {"angleStart", angleStart },
                {"angleExtend", angleExtend },
                {"angleStep", angleStep },
                {"scaleMin", scaleMin },
                {"scaleMax", scaleMax },
                {"scaleStep", scaleStep },
                {"metric", metric },
                {"mincontrast", mincontrast }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        public static DisposableDictionary<string, HTuple> GetShapeModelParams(HShapeModel model)
        {
            // Being "new HTuple(model)" a wrapper class of HShapeModel  (used for type safety to ensure the Halcon operator receives the correct data (and to allow overloading))
            HOperatorSet.GetShapeModelParams(new HTuple(model), out var numLevels, out var angleStart,
                out var angleExtend, out var angleStep, out var scaleMin, out var scaleMax, out var scaleStep, out var metric,
                out var mincontrast);
            var dic = new Dictionary<string, HTuple>()
            {
                {"numLevels", numLevels },
                {"angleStart", angleStart },
                {"angleExtend", angleExtend },
                {"angleStep", angleStep },
                {"scaleMin", scaleMin },
                {"scaleMax", scaleMax },
                {"scaleStep", scaleStep },
                {"metric", metric },
                {"mincontrast", mincontrast }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Serializes into a fresh stream and returns its bytes; ByteArrayToHObject reverses this.
        /// </summary>
        public static byte[] HObjectToByteArray(HObject hobj)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                hobj.Serialize(memStream);
                return memStream?.ToArray();
            }
        }

        /// <summary>
        /// Identity matrix used as the start of a chain of HomMat2d calls.
        /// </summary>
        public static HTuple HomMat2dIdentity()
        {
            HOperatorSet.HomMat2dIdentity(out var homMat2dIdentity);
            return homMat2dIdentity;
        }

        /// <summary>
        /// Appends a translation by px and py to the given matrix and returns the result as a new
        /// tuple.
        /// </summary>
        public static HTuple Homat2DTranslate(HTuple identity, double px, double py)
        {
            HOperatorSet.HomMat2dTranslate(identity, px, py, out var translateMatrix);
            return translateMatrix;
        }

        /// <summary>
        /// Appends a rotation by phi, in radians, around the fixed point (px, py).
        /// </summary>
        public static HTuple Homat2DRotate(HTuple identity, double phi, double px, double py)
        {
            HOperatorSet.HomMat2dRotate(identity, phi, px, py, out var rotateMatrix);
            return rotateMatrix;
        }

        /// <summary>
        /// Concatenation of a scaling in x and y direction and an homogeneous 2D transformation matri
        /// </summary>
        /// <param name="homatid">Input 2D transformation matrix.</param>
        /// <param name="sx">Scaling factor in direction of the x axis (columns).</param>
        /// <param name="sy">Scaling factor in direction of the y axis (rows).</param>
        /// <param name="px">x coordinate of a fixpoint (columns).</param>
        /// <param name="py">y coordinate of a fixpoint (rows).</param>
        public static HTuple HomMat2dScale(HTuple homatid, HTuple sx, HTuple sy, HTuple px, HTuple py)
        {
            HOperatorSet.HomMat2dScale(homatid, sx, sy, px, py, out var scaleMatrix2d);
            return scaleMatrix2d;
        }

        /// <summary>
        /// Creates a new 2D transformation matrix for scaling with different factors in x and y direction.
        /// </summary>
        /// <param name="sx">Scaling factor in x direction (columns).</param>
        /// <param name="sy">Scaling factor in y direction (rows).</param>
        /// <param name="px">x coordinate of the fixpoint (columns).</param>
        /// <param name="py">y coordinate of the fixpoint (rows).</param>
        public static HTuple HomMat2dScale(HTuple sx, HTuple sy, HTuple px, HTuple py)
        {
            // Starts from a newly constructed HHomMat2D instead of a caller's matrix, then applies
            // the scaling about (px, py).
            HOperatorSet.HomMat2dScale(new HHomMat2D(), sx, sy, px, py, out var scaleMatrix2d);
            return scaleMatrix2d;
        }

        /// <summary>
        /// Serializes a shape model; ByteArrayToHShapeModel reverses this.
        /// </summary>
        public static byte[] HShapeModelToByteArray(HShapeModel model)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                model.Serialize(memStream);
                return memStream?.ToArray();
            }
        }

        public static HObject Intersection(HObject hobj, HObject region)
        {
            HOperatorSet.Intersection(hobj, region, out var intersection);
            return intersection;
        }

        /// <summary>
        /// Inverts the gray values of the image.
        /// </summary>
        public static HObject InvertImage(HObject hobj)
        {
            HOperatorSet.InvertImage(hobj, out var inverted);
            return inverted;
        }

        /// <summary>
        /// Automatic mode lets BinaryThreshold choose the level from ThresholdMode and
        /// ThresholdRange as strings, discarding the chosen level. Manual mode orders the limits
        /// first: Threshold1 200 and Threshold2 50 give min 50 and max 200, so either order works,
        /// and equal values give a single-value range.
        /// </summary>
        public static HObject PerformThreshold(Threshold threshold, HObject channel)
        {
            if (threshold.AutoThreshold)
            {
                HOperatorSet.BinaryThreshold(channel, out var region, threshold.ThresholdMode.ToString(),
                    threshold.ThresholdRange.ToString(), out _);
                return region;
            }
            else
            {
                var min = threshold.Threshold1 < threshold.Threshold2 ? threshold.Threshold1 : threshold.Threshold2;
                var max = threshold.Threshold2 > threshold.Threshold1 ? threshold.Threshold2 : threshold.Threshold1;
                HOperatorSet.Threshold(channel, out var region, min, max);
                return region;
            }
        }

        public static HObject ReadImage(string imagepathname)
        {
            HOperatorSet.ReadImage(out var image, imagepathname);
            return image;
        }

        /// <summary>
        /// Restricts the image domain to region; the pixel data itself is kept.
        /// </summary>
        public static HObject ReduceDomain(HObject hobj, HObject region)
        {
            HOperatorSet.ReduceDomain(hobj, region, out var reducedImg);
            return reducedImg;
        }

        /// <summary>
        /// Converts a colour image to a single gray channel.
        /// </summary>
        public static HObject Rgb1ToGray(HObject hobj)
        {
            HOperatorSet.Rgb1ToGray(hobj, out var gray);
            return gray;
        }

        /// <summary>
        /// Returns the item at 1-based position channelnr, such as 3 for the third, or null when
        /// the sequence is shorter.
        /// </summary>
        public static HObject SelectChannelFromThreeChannels(IEnumerable<HObject> enumarable, int channelnr)
        {
            int counter = 1;
            foreach (var channel in enumarable)
            {
                if (counter == channelnr)
                    return channel;
                counter++;
            }

            return null;
        }

        /// <summary>
        /// index is 1-based, matching HALCON object numbering.
        /// </summary>
        public static HObject SelectObj(HObject hobjects, int index)
        {
            HOperatorSet.SelectObj(hobjects, out var selected, index);
            return selected;
        }

        /// <summary>
        /// Returns null without calling HALCON when min equals max, for example both 0; otherwise
        /// keeps the regions whose feature value lies between min and max.
        /// </summary>
        public static HObject SelectShape(HObject hobj, string features, string operation, double min, double max)
        {
            if (min == max)
                return null;

            HOperatorSet.SelectShape(hobj, out var selected, features, operation, min, max);
            return selected;
        }

        /// <summary>
        /// Applies the settings only while the flag is false, so repeated calls do nothing until
        /// ClearMemoryCache resets it; both memory caches are set to exclusive.
        /// </summary>
        public static void SetMemoryCache()
        {
            if (!_memorycachset)
            {
                HOperatorSet.SetSystem("image_cache_capacity", 16777216);
                HOperatorSet.SetSystem("global_mem_cache", "exclusive");
                HOperatorSet.SetSystem("temporary_mem_cache", "exclusive");
                _memorycachset = true;
            }
        }

        /// <summary>
        /// Replaces each region by the shape named in type, such as its convex hull.
        /// </summary>
        public static HObject ShapeTrans(HObject region, HTuple type)
        {
            HOperatorSet.ShapeTrans(region, out var transRegion, type);
            return transRegion;
        }

        /// <summary>
        /// Smallest enclosing circle per region under "row", "column" and "radius".
        /// </summary>
        public static DisposableDictionary<string, HTuple> SmallestCircle(HObject hobj)
        {
            HOperatorSet.SmallestCircle(hobj, out var row, out var column, out var radius);
            var dic = new Dictionary<string, HTuple>()
            {
                {"row", row},
                {"column", column },
                {"radius", radius }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Axis-parallel bounding box per region under "row1", "col1", "row2" and "col2".
        /// </summary>
        public static DisposableDictionary<string, HTuple> SmallestRectangle1(HObject hobj)
        {
            HOperatorSet.SmallestRectangle1(hobj, out var row1, out var col1, out var row2, out var col2);
            var dic = new Dictionary<string, HTuple>()
            {
                {"row1", row1 },
                {"col1", col1 },
                {"row2", row2 },
                {"col2", col2 }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Smallest rotated rectangle per region under "row", "column", "phi", "length1" and
        /// "length2".
        /// </summary>
        public static DisposableDictionary<string, HTuple> SmallestRectangle2(HObject hobj)
        {
            HOperatorSet.SmallestRectangle2(hobj, out var row, out var column, out var phi, out var length1,
                out var length2);
            var dic = new Dictionary<string, HTuple>()
            {
                {"row", row },
                {"column", column },
                {"phi", phi },
                {"length1", length1 },
                {"length2", length2 }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }

        /// <summary>
        /// Same keys as SmallestRectangle2, computed for XLD contours.
        /// </summary>
        public static DisposableDictionary<string, HTuple> SmallestRectangle2Xld(HObject hobj)
        {
            HOperatorSet.SmallestRectangle2Xld(hobj, out var row, out var column, out var phi, out var length1, out var length2);
            var dic = new Dictionary<string, HTuple>()
            {
                {"row", row },
                {"column", column },
                {"phi", phi },
                {"length1", length1 },
                {"length2", length2 }
            };
            return new DisposableDictionary<string, HTuple>(dic);
        }
        
        /// <summary>
        /// Smooths the image with the named filter; alpha sets its strength.
        /// </summary>
        public static HObject SmoothImage(HObject hobj, string filter, double alpha)
        {
            HOperatorSet.SmoothImage(hobj, out var smoothedImage, filter, alpha);
            return smoothedImage;
        }

        public static HTuple StringToHtuple(string stringText)
        {
            return new HTuple(stringText);
        }

        /// <summary>
        /// Convert the variables to findsubpixel
        /// </summary>
        /// <param name="findmaxdeformation"></param>
        /// <param name="findsubpixel"></param>
        /// <returns></returns>
        public static HTuple SubPixelFromShapeModelDeformationSetting(int findmaxdeformation, ENSubPixel findsubpixel)
        {
            // With findmaxdeformation 2 the tuple holds two strings, the enum member name then
            // "max_deformation 2"; with 0 it holds only the enum member name.
            if (findmaxdeformation >= 1)
            {
                string maxDeformationValue = $"max_deformation {findmaxdeformation}";
                return new HTuple(new[] { findsubpixel.ToString(), maxDeformationValue });
            }
            return new HTuple(findsubpixel.ToString());
        }

        /// <summary>
        /// Gives channels from color space.
        /// Returns three channels that need to be disposed as the last operation.
        /// </summary>
        public static DisposableEnumerable<HObject> TransFromRgb(
            HObject red,
            HObject green,
            HObject blue,
            string colorSpace)
        {
            // Returns null before conversion when any input channel is empty, and again when any
            // converted channel is empty; otherwise the three channels in the operator's output
            // order.
            if (HalconHelperMethods.IsRegionEmptyCheck(red) || HalconHelperMethods.IsRegionEmptyCheck(green) ||
                HalconHelperMethods.IsRegionEmptyCheck(blue))
                return null;

            HOperatorSet.TransFromRgb(red, green, blue, out var ch1, out var ch2, out var ch3, colorSpace);
            if (!HalconHelperMethods.IsRegionEmptyCheck(ch1) && !HalconHelperMethods.IsRegionEmptyCheck(ch2) && !HalconHelperMethods.IsRegionEmptyCheck(ch3))
            {
                List<HObject> channels = new List<HObject> {ch1, ch2, ch3};
                return new DisposableEnumerable<HObject>(channels);
            }

            return null;
        }

        /// <summary>
        /// Returns the inverse tangent of t2 / t1, using the sign of both numbers to determine the quadrant of the return angle.
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static HTuple TupleAtan2(HTuple t1, HTuple t2)
        {
            HOperatorSet.TupleAtan2(t1, t2, out var atan);
            return atan;
        }

        /// <summary>
        /// Returns hypotenuse for two values.
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static HTuple TupleHypot(HTuple t1, HTuple t2)
        {
            HOperatorSet.TupleHypot(t1, t2, out var hypot);
            return hypot;
        }

        /// <summary>
        /// Serializes a tuple; null gives null, and ByteArrayToTuple reverses this.
        /// </summary>
        public static byte[] TupleToByteArray(HTuple tuple)
        {
            byte[] returnObj;

            if (tuple != null)
            {
                using (var memStream = new MemoryStream())
                {
                    tuple.Serialize(memStream);
                    returnObj = memStream.ToArray();
                }
            }
            else
            {
                return null;
            }

            return returnObj;
        }

        /// <summary>
        /// Merges all regions in the object into one region.
        /// </summary>
        public static HObject Union1(HObject regions)
        {
            HOperatorSet.Union1(regions, out var regionUnion);
            return regionUnion;
        }

        /// <summary>
        /// Merges two regions into one.
        /// </summary>
        public static HObject Union2(HObject region1, HObject region2)
        {
            HOperatorSet.Union2(region1, region2, out var union);
            return union;
        }

        /// <summary>
        /// Calculates parameters that determine a rigid transformation that transforms a pose given by row1, column1 and arc tangent (Angle1) into a pose given by Row2, Colum2 and Angle2
        /// </summary>
        public static HTuple VectorAngleToRigid(
            HTuple row1,
            HTuple col1,
            HTuple angle1,
            HTuple row2,
            HTuple col2,
            HTuple angle2
        )
        {
            // The returned matrix combines rotation and translation and can be passed to the
            // AffineTrans methods above.
            HOperatorSet.VectorAngleToRigid(row1, col1, angle1, row2, col2, angle2, out var homMat2D);
            return homMat2D;
        }
    }
}
