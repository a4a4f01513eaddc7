// Stand-in for Halcon's HalconDotNet.HOperatorSet, part 2: image, region and contour (XLD) operators.
// They need the Halcon image-processing engine, which this stand-in does not hold: each throws HOperatorException.
namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>
        /// E takes the operator's name from the calling method, so the message reads, for example,
        /// "ReadImage needs the Halcon engine", where Halcon would run the operator; no out
        /// argument is ever given a value.
        /// </summary>
        public static void ReadImage(out HObject image, HTuple fileName) => throw E();
        public static void WriteImage(HObject image, HTuple format, HTuple fillColor, HTuple fileName) => throw E();
        public static void GetImageSize(HObject image, out HTuple width, out HTuple height) => throw E();
        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height) => throw E();
        public static void CountChannels(HObject multiChannelImage, out HTuple channels) => throw E();
        public static void AccessChannel(HObject multiChannelImage, out HObject image, HTuple channel) => throw E();
        public static void Rgb1ToGray(HObject rgbImage, out HObject grayImage) => throw E();
        public static void TransFromRgb(HObject imageRed, HObject imageGreen, HObject imageBlue, out HObject imageResult1, out HObject imageResult2, out HObject imageResult3, HTuple colorSpace) => throw E();
        public static void InvertImage(HObject image, out HObject imageInvert) => throw E();
        public static void SmoothImage(HObject image, out HObject imageSmooth, HTuple filter, HTuple alpha) => throw E();
        public static void AnisotropicDiffusion(HObject image, out HObject imageAniso, HTuple mode, HTuple contrast, HTuple theta, HTuple iterations) => throw E();
        public static void ZoomImageSize(HObject image, out HObject imageZoom, HTuple width, HTuple height, HTuple interpolation) => throw E();
        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced) => throw E();
        public static void CropDomain(HObject image, out HObject imagePart) => throw E();
        public static void MinMaxGray(HObject regions, HObject image, HTuple percent, out HTuple min, out HTuple max, out HTuple range) => throw E();
        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray) => throw E();
        public static void BinaryThreshold(HObject image, out HObject region, HTuple method, HTuple lightDark, out HTuple usedThreshold) => throw E();

        /// <summary>
        /// The region generators other than GenRectangle1 throw as well, so rectangles are the only
        /// regions a caller can make without the engine, where Halcon builds circles, ellipses,
        /// rotated rectangles and lines.
        /// </summary>
        public static void GenCircle(out HObject circle, HTuple row, HTuple column, HTuple radius) => throw E();
        public static void GenEllipse(out HObject ellipse, HTuple row, HTuple column, HTuple phi, HTuple radius1, HTuple radius2) => throw E();
        public static void GenRectangle2(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2) => throw E();
        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol) => throw E();
        public static void Connection(HObject region, out HObject connectedRegions) => throw E();
        public static void Union1(HObject region, out HObject regionUnion) => throw E();
        public static void Union2(HObject region1, HObject region2, out HObject regionUnion) => throw E();
        public static void Intersection(HObject region1, HObject region2, out HObject regionIntersection) => throw E();
        public static void Difference(HObject region, HObject sub, out HObject regionDifference) => throw E();
        public static void Boundary(HObject region, out HObject regionBorder, HTuple boundaryType) => throw E();
        public static void FillUp(HObject region, out HObject regionFillUp) => throw E();
        public static void FillUpShape(HObject region, out HObject regionFillUp, HTuple feature, HTuple min, HTuple max) => throw E();
        public static void ShapeTrans(HObject region, out HObject regionTrans, HTuple type) => throw E();
        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max) => throw E();
        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius) => throw E();
        public static void DilationRectangle1(HObject region, out HObject regionDilation, HTuple width, HTuple height) => throw E();
        public static void ErosionCircle(HObject region, out HObject regionErosion, HTuple radius) => throw E();
        public static void ErosionRectangle1(HObject region, out HObject regionErosion, HTuple width, HTuple height) => throw E();
        public static void AffineTransRegion(HObject region, out HObject regionAffineTrans, HTuple homMat2D, HTuple interpolate) => throw E();
        public static void ZoomRegion(HObject region, out HObject regionZoom, HTuple scaleWidth, HTuple scaleHeight) => throw E();
        public static void SmallestCircle(HObject regions, out HTuple row, out HTuple column, out HTuple radius) => throw E();
        public static void SmallestRectangle2(HObject regions, out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2) => throw E();
        public static void EllipticAxis(HObject regions, out HTuple ra, out HTuple rb, out HTuple phi) => throw E();
        public static void DiameterRegion(HObject regions, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2, out HTuple diameter) => throw E();
        public static void DistancePr(HObject region, HTuple row, HTuple column, out HTuple distanceMin, out HTuple distanceMax) => throw E();
        public static void DistanceRrMin(HObject regions1, HObject regions2, out HTuple minDistance, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2) => throw E();

        /// <summary>
        /// The contour operators throw like the rest, where Halcon converts, transforms and
        /// measures XLD contours.
        /// </summary>
        public static void GenContourRegionXld(HObject regions, out HObject contours, HTuple mode) => throw E();
        public static void GenRegionContourXld(HObject contour, out HObject region, HTuple mode) => throw E();
        public static void GenRectangle2ContourXld(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2) => throw E();
        public static void AffineTransContourXld(HObject contours, out HObject contoursAffineTrans, HTuple homMat2D) => throw E();
        public static void AreaCenterXld(HObject xld, out HTuple area, out HTuple row, out HTuple column, out HTuple pointOrder) => throw E();
        public static void SmallestRectangle2Xld(HObject xld, out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2) => throw E();
    }
}
