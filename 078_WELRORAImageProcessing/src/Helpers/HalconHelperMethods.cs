using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using HalconDotNet;
using WELRORA.ImageProcessing.Generics;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.UtilsManaged;

namespace WELRORA.ImageProcessing.Helpers
{
    /// <summary>
    /// Helpers the command services, analyses and editors share: empty-region check, colour spaces
    /// and distance types offered, grid sorting of measurements, teaching of shape models, the
    /// region-of-interest from a drawn selection and storing the result of a run.
    /// </summary>
    public static class HalconHelperMethods
    {
        /// <summary>The colour space selected by default.</summary>
        public static ColorSpace RGBspace => AvailableColorSpaces.RGBspace;

        /// <summary>The colour spaces offered for channel selection.</summary>
        public static List<ColorSpace> ColorSpaces => AvailableColorSpaces.ColorSpaces;

        /// <summary>The ways of measuring distances between regions; TypeNr equals the index.</summary>
        public static List<DistanceType> DistanceTypes => ImageProcessingEditorSingleton.Instance.DistanceTypes;

        /// <summary>
        /// True for null, for an object tuple without elements, and for a region (or image
        /// domain) of area 0.
        /// </summary>
        public static bool IsRegionEmptyCheck(HObject region)
        {
            if (region == null)
                return true;

            HOperatorSet.CountObj(region, out HTuple count);
            if (count.I < 1)
                return true;

            HOperatorSet.GetObjClass(region, out HTuple objClass);
            if (objClass.ToSArr().Any(c => c.Contains("xld")))
                return false;

            HOperatorSet.AreaCenter(region, out HTuple area, out _, out _);
            return area.TupleSum().D <= 0;
        }

        /// <summary>Angle in radians brought into the range -pi/2 .. pi/2 (a rectangle's orientation).</summary>
        public static double NormalizeAngle(double angle)
        {
            while (angle > Math.PI / 2) angle -= Math.PI;
            while (angle <= -Math.PI / 2) angle += Math.PI;
            return angle;
        }

        /// <summary>Grid index (row or column number) of a position for a cell size; the cell size 0 gives the position itself.</summary>
        public static double CalculateRowOrColumn(double position, double cellSize)
        {
            return cellSize > 0 ? Math.Round(position / cellSize, 0) : position;
        }

        /// <summary>Row of (row, col) rotated back by angle (radians) about (centerRow, centerCol).</summary>
        public static double CorrectRowForRotation(double row, double col, double centerRow, double centerCol, double angle)
        {
            return centerRow + (row - centerRow) * Math.Cos(angle) + (col - centerCol) * Math.Sin(angle);
        }

        /// <summary>Column of (row, col) rotated back by angle (radians) about (centerRow, centerCol).</summary>
        public static double CorrectColForRotation(double row, double col, double centerRow, double centerCol, double angle)
        {
            return centerCol - (row - centerRow) * Math.Sin(angle) + (col - centerCol) * Math.Cos(angle);
        }

        /// <summary>
        /// Sets the corners and rotation of a region-of-interest command to the smallest rotated
        /// rectangle around the drawn selection; an empty selection leaves the command unchanged.
        /// </summary>
        public static void SetRegionOfInterestCommandFromSelectedRegion(HObject selection, RegionOfInteresImageProcessingCommand command)
        {
            if (command == null || IsRegionEmptyCheck(selection))
                return;

            using (DisposableDictionary<string, HTuple> rectangle = HOperatorSetHelpers.SmallestRectangle2(selection))
            {
                double row = rectangle["row"].D, col = rectangle["column"].D;
                double length1 = rectangle["length1"].D, length2 = rectangle["length2"].D;
                // The service builds the rectangle with the column half span as first radius.
                command.Row1 = row - length2;
                command.Row2 = row + length2;
                command.Col1 = col - length1;
                command.Col2 = col + length1;
                command.Rotation = SiUnitsBase.DegreesFromRadians(rectangle["phi"].D);
            }
        }

        /// <summary>
        /// Teaches the command's shape model from an image reduced to the selection, with the
        /// teach parameters of the command (angles in degrees). On failure the teached model is
        /// null.
        /// </summary>
        public static void TeachShapeModel(HObject reducedImage, ShapeModel command, ViewModelDrawingItems drawingItems)
        {
            if (command == null || reducedImage == null)
                return;
            try
            {
                using (var model = new HShapeModel())
                using (var template = new HImage(reducedImage))
                {
                    model.CreateScaledShapeModel(template, NumLevels(command), Radians(command.TeachAngleStart), Radians(command.TeachAngleExtend), "auto",
                        command.TeachMinScale, command.TeachMaxScale, "auto", "auto", command.TeachMetric.ToString(), Contrast(command), MinContrast(command));
                    command.TeachedShapeModel = HOperatorSetHelpers.HShapeModelToByteArray(model);
                }
            }
            catch (HOperatorException e)
            {
                Utils.HandleExpectedException(e);
                command.TeachedShapeModel = null;
            }
        }

        /// <summary>Teaches the command's shape model from the outline of a region (no image needed). On failure the teached model is null.</summary>
        public static void TeachShapeModelfromRegion(HObject region, ShapeModel command, ViewModelDrawingItems drawingItems)
        {
            if (command == null || IsRegionEmptyCheck(region))
                return;
            try
            {
                using (var contour = HOperatorSetHelpers.GenContourRegionXld(region, "border"))
                using (var contours = new HXLDCont(contour))
                using (var model = new HShapeModel())
                {
                    model.CreateScaledShapeModelXld(contours, NumLevels(command), Radians(command.TeachAngleStart), Radians(command.TeachAngleExtend), "auto",
                        command.TeachMinScale, command.TeachMaxScale, "auto", "auto", "ignore_local_polarity", MinContrast(command));
                    command.TeachedShapeModel = HOperatorSetHelpers.HShapeModelToByteArray(model);
                }
            }
            catch (HOperatorException e)
            {
                Utils.HandleExpectedException(e);
                command.TeachedShapeModel = null;
            }
        }

        private static double Radians(double degrees) => SiUnitsBase.RadiansFromDegrees(degrees);

        private static HTuple NumLevels(ShapeModel command) => command.TeachMaxNumberOfLevels > 0 ? new HTuple(command.TeachMaxNumberOfLevels) : new HTuple("auto");

        private static HTuple Contrast(ShapeModel command) => command.ContrastAuto
            ? new HTuple(command.ENAutoContrasts.ToString())
            : new HTuple(new[] { command.ContrastLow, command.ContrastHigh, command.ContrastMinSize });

        private static HTuple MinContrast(ShapeModel command) => command.TeachedMinContrast > 0 ? new HTuple(command.TeachedMinContrast) : new HTuple("auto");

        /// <summary>
        /// Writes the processed image of the run as the result picture
        /// (ImageProcessingEditorSingleton.HalconResultImagePath). With document, the picture and
        /// the program are also kept under a time-stamped name next to it.
        /// </summary>
        public static void StoreAnalysisData(ImageProcessingData processingData, ViewModelDrawingItems drawingItems, ImageProcessingProgram program,
            IImageProcessingProgramService programService, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary, bool document)
        {
            HObject image = drawingItems?.Image ?? processingData?.UnreducedProcessedImage;
            if (image == null)
                return;

            string resultPath = ImageProcessingEditorSingleton.Instance.HalconResultImagePath;
            HOperatorSet.WriteImage(image, "png", 0, resultPath);

            if (document)
            {
                string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
                string basePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(resultPath)), Path.GetFileNameWithoutExtension(resultPath) + "_" + stamp);
                HOperatorSet.WriteImage(image, "png", 0, basePath + ".png");
                programService?.SerializeToXmlFile(basePath + ".xml", program, commandServiceDictionary);
            }
        }
    }

    /// <summary>Conversions between pictures on disk or in memory and Halcon images.</summary>
    public static class ImageConversionHelpers
    {
        /// <summary>Pixel size stored in the picture's metadata by the camera; 1 when there is none.</summary>
        public static double GetPixelSize(string filename)
        {
            return UtilsBitmaps.GetBitmapPixelSize(filename);
        }

        /// <summary>A Halcon RGB image from a 32 bits per pixel bitmap (blue, green, red, unused byte).</summary>
        public static HObject Bitmap2HObjectBpp32(Bitmap bmp)
        {
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try
            {
                HOperatorSet.GenImageInterleaved(out HObject image, new HTuple(data.Scan0.ToInt64()), "bgrx", bmp.Width, bmp.Height, -1, "byte", bmp.Width, bmp.Height, 0, 0, -1, 0);
                return image;
            }
            finally
            {
                bmp.UnlockBits(data);
            }
        }
    }

    /// <summary>Which image a command works on.</summary>
    public static class ImageProcessingDataHelper
    {
        /// <summary>With subtract the image reduced to the current region, else the whole processed image.</summary>
        public static HObject GetImageFromProcessData(bool subtract, ImageProcessingData processdata)
        {
            return subtract ? processdata.ReducedProcessedImage : processdata.UnreducedProcessedImage;
        }
    }

    /// <summary>Checks a find angle range (degrees) against the teached range.</summary>
    public static class VerifyAnglesHelper
    {
        /// <summary>
        /// Empty when the find range lies within the teach range, or the teach range is a full
        /// turn or more; otherwise the reason, for display.
        /// </summary>
        public static string VerifyAngle(double findAngleStart, double findAngleExtend, double teachAngleStart, double teachAngleExtend)
        {
            if (teachAngleExtend >= 360)
                return string.Empty;
            if (findAngleStart < teachAngleStart)
                return string.Format("The find angle start {0} ° lies before the teach angle start {1} °.", findAngleStart, teachAngleStart);
            if (findAngleStart + findAngleExtend > teachAngleStart + teachAngleExtend)
                return string.Format("The find angle end {0} ° lies beyond the teach angle end {1} °.", findAngleStart + findAngleExtend, teachAngleStart + teachAngleExtend);
            return string.Empty;
        }
    }

    /// <summary>Where the command classes live, so a saved program's element names can be turned into types.</summary>
    public static class ResolveQualifiedNameHelper
    {
        /// <summary>The namespace of the command classes ("WELRORA.ImageProcessing.Models"); a type is this plus "." plus its element name.</summary>
        public static string GetFullyQualifiedAssemblyPathForBaseImageProcessingCommand()
        {
            return typeof(BaseImageProcessingCommand).Namespace;
        }
    }
}
