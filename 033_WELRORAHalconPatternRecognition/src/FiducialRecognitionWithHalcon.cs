/*
 * Locates a fiducial mark in a camera image with Halcon and reports one of nine reference points
 * on it as a pixel offset from the image centre, together with its rotation. GetFiducialFromCenter
 * clears a shared HalconViewAreaDrawService, runs an image processing program loaded from a byte
 * array through it, reads the point and angle back from that service and corrects them for camera
 * flipping. Analysis builds the nine points from the detected region and draws them when a Halcon
 * window is given. The monitor control registers its view with the same service, and once a view
 * is registered, later analyses run through that view's Invoke.
 */
using System;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using WELRORA.BridgeInterfaces;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.Halcon.PatternRecognition.ViewModel;
using WELRORA.Halcon.PatternRecognition.Views;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.ViewModels;
using WELRORA.Halcon.VersionIndependent.Views;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using System.Diagnostics;
using HalconDotNet;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.NuGet.CameraService.Common.ServiceUI;


namespace WELRORA.Halcon.PatternRecognition
{
    public partial class FiducialRecognitionWithHalcon : SimpleINotifyPropertyChangedImplementation, IFiducialRecognitionApi, ICanAnalyseImageProcessing, IIndependentCanAnalyze, IDisposable
    {
        #region IFiducialRecognitionApi implementation.
        public string TypeName => GetType().Name;
        public string FiducialTypeName => "Advanced fiducial recognition (Halcon)";
        private byte[] _fiducialByteArray;
        public byte[] FiducialByteArray
        {
            get { return _fiducialByteArray; }
            private set
            {
                _fiducialByteArray = value;
                OnPropertyChanged(nameof(FiducialByteArray));
            }
        }

        private bool _validFiducialSet;
        /// <summary>
        /// Raises a change notification only when the value actually changes, unlike
        /// FiducialByteArray, which notifies on every assignment.
        /// </summary>
        public bool ValidFiducialSet
        {
            get { return _validFiducialSet; }
            set
            {
                if (_validFiducialSet != value)
                {
                    _validFiducialSet = value;
                    OnPropertyChanged(nameof(ValidFiducialSet));
                }
            }
        }
        /// <summary>
        /// Setting false also zeroes OffsetX, OffsetY and Angle, so an Analysis run that returns
        /// early leaves no stale offset behind. Setting true leaves them as they are.
        /// </summary>
        public bool Analyzed
        {
            get { return _analyzed; }
            set
            {
                _analyzed = value;
                if (!_analyzed)
                {
                    OffsetX = 0;
                    OffsetY = 0;
                    Angle = 0;
                }
            }
        }

        public int HeightActiveFiducial { get; } = 20;
        public int WidthActiveFiducial { get; } = 20;

        private string _halconPath;
        public string HalconPath
        {
            get
            { return _halconPath; }
            set
            {
                if (_halconPath != value)
                {
                    _halconPath = value;
                    OnPropertyChanged(nameof(HalconPath));
                }
            }
        }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double Angle { get; set; }

        public bool ShowFiducialInCameraWindow => false;

        public System.Windows.Media.ImageSource FiducialImageSource { get; set; }

        public double FiducialLocationXInPixels { get; set; }

        public double FiducialLocationYInPixels { get; set; }

        public double FiducialScore { get; set; }
        public double FiducialScore2 { get; set; }

        public double FiducialAngle { get; set; }
        /// <summary>
        /// Probes whether the Halcon native library can be used by asking it for its version. It
        /// returns true only when that call completes; every failure is reported through Utils and
        /// yields false.
        /// </summary>
        public bool CheckIfAvailable()
        {
            bool result = false;
            try
            {
                HTuple halconVersion;
                // Checking active version
                HOperatorSet.GetSystem("version", out halconVersion);
                result = true;
            }
            catch (HalconDotNet.HOperatorException herror)
            {
                Utils.HandleExpectedException(herror, false, false);
            }
            catch (EntryPointNotFoundException pointerror)
            {
                Utils.ReportError(new ComputerVisionException("Possibly wrong Halcon version selected", ApplicationErrors.CantLoadLibrary, pointerror));
            }
            catch (AccessViolationException aerror)
            {
                Utils.ReportError(new ComputerVisionException("Halcon version installed does not match the version selected. This typically happens to application engineers that have multiple versions installed. Please select Halcon 12.0 with Halcon version selection tools", ApplicationErrors.CantLoadLibrary, aerror));
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
            return result;
        }

        public string GetDefaultResultFilePath()
        {
            // The path is derived from HalconPath, which GetFiducialFromCenter sets to the image's
            // directory, so the result file follows the last analysed image.
            return ImageProcessingProgram.GetDefaultResultFilePath(HalconPath);
        }

        /// <summary>
        /// Builds the program editor for one container. It stores the requested reference point and
        /// Halcon path on this object, loads the image and the container's program into an
        /// invariant-culture view model with StoreAsFile off, and attaches the camera.
        /// </summary>
        public UIElement GetImageProcessEditorControl(IContainsImagingProcessData control, ENFiducialresults result, string halconPath, string imagePath, ICameraServiceUi selectedCamera)
        {
            fiducialResult = result;
            HalconPath = halconPath;
            ViewModelImageProcessingEditor viewModel = new ViewModelImageProcessingEditor(this, System.Globalization.CultureInfo.InvariantCulture);
            viewModel.StoreAsFile = false;
            viewModel.LoadImage(imagePath);
            viewModel.SetImagingProgram(control);
            viewModel.SelectedCamera = selectedCamera;

            ViewUserControlImageProcessEditor imageProcessEditor = new ViewUserControlImageProcessEditor(viewModel);
            // When the editor leaves the visual tree, its view model is told it is unloaded, which
            // is how edits are handed back to the container.
            imageProcessEditor.Unloaded += (s, e) =>
            {
                // Save user control data.
                SaveImageProcessProgramInControl(imageProcessEditor, control);
            };
            return imageProcessEditor; ;
        }

        /// <summary>
        /// Builds the live monitor view. The view model points back at this object as its analysis
        /// and shows every state.
        /// </summary>
        public UIElement GetImageProcessMonitorControl(ENFiducialresults result)
        {
            fiducialResult = result;

            // The ViewModel:
            ViewModelUserControlHalconViewArea viewModel = new ViewModelUserControlHalconViewArea();
            viewModel.Analysis = this;
            viewModel.ShowState = ENShowStates.All;
            viewModel.Document = true;

            // The UserControl:
            ViewUserControlHalconViewArea uc = new ViewUserControlHalconViewArea
            {
                DataContext = viewModel
            };
            // Registering the view model and view with the service makes GetFiducialFromCenter
            // route later analyses through this view instead of running them directly.
            _service.SetViewModel(viewModel);
            _service.SetView(uc);
            return uc;
        }

        /// <summary>
        /// Runs the stored program on one image through the shared service. Results from the
        /// previous run are cleared first, so a failed run can't leave old coordinates for
        /// GetResults to pick up. It returns false when the processing step yields no data.
        /// </summary>
        private bool PerformAnalysis(byte[] fiducialRecognitionParameters, string imagePath)
        {
            // The memory cache is enabled only for the length of this run and cleared once the
            // results have been redrawn.
            HalconVersionIndependent.GetHalconExecuteImageProcessing()?.SetMemoryCache();
            _service.ClearResults();
            var program = new ImageProcessingProgram();
            program.LoadImageProcessingProgramFromByteArray(fiducialRecognitionParameters);

            IImageProcessingData procData = HalconExecuteImageProcessing.Analysis(program, _service, imagePath, ENShowStates.All);
            if (procData == null)
            {
                return false;
            }
            _service.SetProcessingData(procData);
            _service.Redraw(ENShowStates.All, null);
            HalconVersionIndependent.GetHalconExecuteImageProcessing()?.ClearMemoryCache();
            return true;
        }

        /// <summary>
        /// Returns true only when a fiducial was processed and the service holds valid coordinates.
        /// The outputs are the selected reference point's offset from the image centre in pixels,
        /// after flip correction, and the rotation in degrees.
        /// </summary>
        public bool GetFiducialFromCenter(string imagePath, ICameraServiceUi camera, byte[] fiducialRecognitionParameters, ENFiducialresults result, out double fiducialLocationFromCenterXInPixels, out double fiducialLocationFromCenterYInPixels, out double fiducialAngle)
        {
            bool fiducialfound = false;
            // The directory of the image becomes HalconPath, which also moves the default result
            // file path used below.
            HalconPath = Path.GetDirectoryName(imagePath);
            fiducialResult = result;
            // Outputs are zeroed first, so every false return hands back 0, 0 and 0.
            fiducialLocationFromCenterXInPixels = 0.0;
            fiducialLocationFromCenterYInPixels = 0.0;
            fiducialAngle = 0.0;

            // A disposed object has a null service, so after Dispose this always returns false.
            if (_service == null || fiducialRecognitionParameters == null || imagePath == null)
            {
                return false;
            }

            _service.SetAnalysis(this);
            double xPixel = double.NaN, yPixel= double.NaN, hookAngle = double.NaN;

            if (_service.GetView() != null)
            {
                // With a monitor view present, the analysis runs through the view's Invoke, and
                // exceptions are handled inside it, leaving fiducialfound false.
                _service.GetView().Invoke(() =>
                {
                    try
                    { fiducialfound = PerformAnalysis(fiducialRecognitionParameters, imagePath); }
                    catch (Exception exception)
                    {
                        Utils.HandleException(exception, false);
                    }
                });

            }
            else
            {
                // Without a view, the analysis runs on the calling thread and the detection
                // monitor is refreshed from the default result file instead.
                fiducialfound = PerformAnalysis(fiducialRecognitionParameters, imagePath);
                HalconVersionIndependent.UpdateDetectionMonitor(this.GetDefaultResultFilePath());

            }

            // The coordinates are read from the service even when PerformAnalysis failed; the NaN
            // check below decides the outcome.
            _service.GetResults(out xPixel, out yPixel, out hookAngle);
            if (!double.IsNaN(xPixel) && !double.IsNaN(yPixel))
            {
                // The fiducial rotation and center are determined from and center render, 
                // so the pixel location must be corrected for flipping which would have been 
                // performed on the image.
                camera.CorrectPixelLocationsFiducialsForFlipping(ref xPixel, ref yPixel);

                fiducialLocationFromCenterXInPixels = xPixel;
                fiducialLocationFromCenterYInPixels = yPixel;
                fiducialAngle = hookAngle;
            }
            else
            { 
                // A successful processing run without a usable point still counts as not found.
                fiducialfound = false; 
            }

            return fiducialfound;
        }

        /// <summary>
        /// Does nothing when there is no container or when the element is not the program editor
        /// view.
        /// </summary>
        public void SaveImageProcessProgramInControl(UIElement editElement, WELRORA.BridgeInterfaces.IContainsImagingProcessData containsImageProcessData)
        {
            if (containsImageProcessData == null)
                return;
            var viewUserControlImageProcessingEditor = editElement as ViewUserControlImageProcessEditor;
            if (viewUserControlImageProcessingEditor != null)
            {
                var viewModelImageProcessEditor = (ViewModelImageProcessingEditor)viewUserControlImageProcessingEditor.DataContext;
                viewModelImageProcessEditor.UnLoaded();
            }
        }

        /// <summary>
        /// Derives nine reference points from the processed region, selects the one named by
        /// fiducialResult and returns it relative to the image centre, with the angle in degrees.
        /// Any early return leaves all three outputs as NaN and Analyzed false. pixelwidth serves
        /// both as the image width and as the length of every construction line.
        /// </summary>
        public void Analysis( HalconViewAreaDrawService service, IImageProcessingData procData, double pixelwidth, double pixelheight, HWindow halconWindow, out double xPixel, out double yPixel, out double hookAngle)
        {
            Analyzed = false;
            xPixel = double.NaN;
            yPixel = double.NaN;
            hookAngle = double.NaN;
            if (procData == null)
            {
                return;
            }

            // Construction lines run pixelwidth pixels from their start point, so they reach the
            // border of any region narrower than the image.
            var dpixel = pixelwidth;

            if ((procData.InputRegion == null) || procData.IsRegionEmpty(procData.InputRegion))
            {
                Utils.ReportProgress("Fiducial not detected, region is empty.");
                return;
            }
            HTuple area, row, column, phi, Radius;
            HObject RegionUnion, cross;
            // All input regions are merged so the smallest circle and rectangle below enclose the
            // whole mark.
            HOperatorSet.Union1(procData.InputRegion, out RegionUnion);
            HTuple Row, Column, AngleShapeModel, Score;
            procData.GetShapeModelResults(out Row, out Column, out AngleShapeModel, out Score, out _);

            HObject selectedRegion;
            HTuple RowSmallest, ColumnSmallest, LengthAWide, LengthBWide, L3;
            // With shape model results, the region is a square rotated by the model angle. Its
            // half-sides equal the radius of the smallest circle around the merged region, and it
            // is centred on that circle. Otherwise the smallest rotated rectangle of the region is
            // used.
            if ((Row != null || AngleShapeModel != null || Column!=null))
            {
                if (Row.Length == 0 || AngleShapeModel.Length == 0 || Column.Length == 0)
                {
                    Utils.ReportProgress("Fiducial not detected, shapemodel not found.");
                    return;
                }
                halconWindow?.SetColor("green");
                halconWindow?.WriteString($"Fiducial score: {Score}.");
                phi = AngleShapeModel;
                HOperatorSet.SmallestCircle(RegionUnion, out row, out column,out Radius);
                HOperatorSet.GenRectangle2(out selectedRegion, row, column, AngleShapeModel, Radius, Radius);
            }
            else
            {
                HOperatorSet.SmallestRectangle2(RegionUnion, out RowSmallest, out ColumnSmallest, out phi, out LengthAWide, out LengthBWide);
                // Rejects a degenerate rectangle: a centre outside the image's first row or
                // column, an angle outside ±π/2 or a negative side length.
                if (RowSmallest < 1 || ColumnSmallest < 1 || phi < -Math.PI / 2 || phi > Math.PI / 2 || LengthAWide < 0 || LengthBWide < 0)
                {
                    Utils.ReportProgress("Fiducial not detected, region may be empty.");
                    return;
                }

                HOperatorSet.GenRectangle2(out selectedRegion, RowSmallest, ColumnSmallest, phi, LengthAWide, LengthBWide);

            }
            if (RegionUnion != null)
                RegionUnion.Dispose();
            // The inner border of the chosen region is where the edge-midpoint rays are
            // intersected below.
            HOperatorSet.Boundary(selectedRegion, out HObject regionBorder, "inner");

            // The enclosing circle of the chosen region supplies the boundary for the four corner
            // points; a radius below 2 is treated as a failed detection.
            HOperatorSet.SmallestCircle(selectedRegion, out RowSmallest, out ColumnSmallest, out L3);
            //Calculate principals axis directions
            if (RowSmallest < 1 || ColumnSmallest < 1 || L3 < 2)
            {
                Utils.ReportProgress("Fiducial not detected, problem with detected region.");
                return;
            }
            // Shrinking the radius by one keeps the circle's inner border on pixels that still
            // overlap the region.
            HOperatorSet.GenCircle(out HObject circle1, RowSmallest, ColumnSmallest, L3 - 1);
            HOperatorSet.Boundary(circle1, out HObject regionBorderCircle, "inner");
            HOperatorSet.Intersection(selectedRegion, regionBorderCircle, out cross);
            HOperatorSet.Connection(cross, out HObject connectedRegions);

            // For example, phi = π/2 gives a hookAngle of 90.
            hookAngle = SiUnitsBase.DegreesFromRadians(phi);
           
            HOperatorSet.AreaCenter(selectedRegion, out area, out row, out column);
            // The nine points form a 3 by 3 grid with index = 3 * a + p. Here a is the position
            // along phi (0 backward, 1 centre, 2 forward) and p is the position across it (0 for
            // the side of point 3, 1 centre, 2 for the side of point 5). Index 4 is the area
            // centre of the region. Vector is a struct, so the element assignments below write
            // into the array directly.
            Vector[] RelatedCoord = new Vector[9];
            RelatedCoord[4] = new Vector(column, row);
            //Calculate the lines for the fiducials, so they can be displayed.
            double dx = Math.Cos(phi + SiUnitsBase.RadiansFromDegrees(90));
            double dy = Math.Sin(phi + SiUnitsBase.RadiansFromDegrees(90));
            double beginningLeft1 = row - dpixel * dx;
            double beginningTop1aBoven = column - dpixel * dy;
            double endLeft1 = row + dpixel * dx;
            double endTop1 = column + dpixel * dy;
            HOperatorSet.GenRegionLine(out HObject re1, row, column, endLeft1, endTop1);
            HOperatorSet.GenRegionLine(out HObject rr1, beginningLeft1, beginningTop1aBoven, row, column);
            HOperatorSet.Union2(rr1, re1, out HObject Regiontotaal);
            HOperatorSet.Intersection(regionBorder, re1, out HObject Intersectie4);

            HOperatorSet.AreaCenter(Intersectie4, out HTuple area4, out HTuple row4, out HTuple column4);
            // AreaCenter gives the centroid of the overlapping border pixels, which becomes the
            // point; X holds the column and Y the row.
            RelatedCoord[5].X = column4;
            RelatedCoord[5].Y = row4;
            if (Intersectie4 != null)
                Intersectie4.Dispose();
            HOperatorSet.Intersection(regionBorder, rr1, out HObject Intersectie5);
            HOperatorSet.AreaCenter(Intersectie5, out HTuple area5, out HTuple row5, out HTuple column5);

            RelatedCoord[3].X = column5;
            RelatedCoord[3].Y = row5;
            if (Intersectie5 != null)
                Intersectie5.Dispose();
            // The second ray pair runs along phi through the centre; its hits on the region border
            // give points 1 (backward) and 7 (forward).
            double dx1 = Math.Cos(phi);
            double dy1 = Math.Sin(phi);
            double beginningLeft = row - dpixel * dx1;
            double beginningTop1 = column - dpixel * dy1;
            double endLeft = row + dpixel * dx1;
            double endTop = column + dpixel * dy1;
            HOperatorSet.GenRegionLine(out HObject RoodRight, row, column, endLeft, endTop);
            HOperatorSet.GenRegionLine(out HObject RoodLeft, beginningLeft, beginningTop1, row, column);
            HOperatorSet.Union2(RoodLeft, RoodRight, out HObject roodtotaal);

            HOperatorSet.Intersection(regionBorder, RoodLeft, out HObject Intersection1);
            HOperatorSet.AreaCenter(Intersection1, out HTuple area1, out HTuple row1, out HTuple column1);
            RelatedCoord[1].X = column1;
            RelatedCoord[1].Y = row1;
            if (Intersection1 != null)
                Intersection1.Dispose();

            HOperatorSet.Intersection(regionBorder, RoodRight, out HObject Intersection3);
            HOperatorSet.AreaCenter(Intersection3, out HTuple area3, out HTuple row3, out HTuple column3);
            RelatedCoord[7].X = column3;
            RelatedCoord[7].Y = row3;
            if (Intersection3 != null)
                Intersection3.Dispose();

            if (regionBorder != null)
                regionBorder.Dispose();

            // From point 3, rays along phi reach the circle border, giving the corner points 0
            // (backward) and 6 (forward).
            double beginningLeft2 = RelatedCoord[3].Y - dpixel * dx1;
            double beginningTop2 = RelatedCoord[3].X - dpixel * dy1;
            double endLeft2 = RelatedCoord[3].Y + dpixel * dx1;
            double endTop2 = RelatedCoord[3].X + dpixel * dy1;
            HOperatorSet.GenRegionLine(out HObject Recht_top, RelatedCoord[3].Y, RelatedCoord[3].X, endLeft2, endTop2);
            HOperatorSet.GenRegionLine(out HObject recht_bottom, beginningLeft2, beginningTop2, RelatedCoord[3].Y, RelatedCoord[3].X);
            HOperatorSet.Intersection(regionBorderCircle, recht_bottom, out HObject Intersection6);

            HOperatorSet.AreaCenter(Intersection6, out HTuple area6, out HTuple row6, out HTuple column6);
            RelatedCoord[0].X = column6;
            RelatedCoord[0].Y = row6;
            if (Intersection6 != null)
                Intersection6.Dispose();
            HOperatorSet.Intersection(regionBorderCircle, Recht_top, out HObject Intersection7);
            HOperatorSet.AreaCenter(Intersection7, out HTuple area7, out HTuple row7, out HTuple column7);
            RelatedCoord[6].X = column7;
            RelatedCoord[6].Y = row7;
            if (Intersection7 != null)
                Intersection7.Dispose();
            if (recht_bottom != null)
                recht_bottom.Dispose();
            if (Recht_top != null)
                Recht_top.Dispose();

            // The same construction from point 5 gives the corner points 2 and 8.
            beginningLeft2 = RelatedCoord[5].Y - dpixel * dx1;
            beginningTop2 = RelatedCoord[5].X - dpixel * dy1;
            endLeft2 = RelatedCoord[5].Y + dpixel * dx1;
            endTop2 = RelatedCoord[5].X + dpixel * dy1;
            HOperatorSet.GenRegionLine(out HObject RechtTop, RelatedCoord[5].Y, RelatedCoord[5].X, endLeft2, endTop2);
            HOperatorSet.GenRegionLine(out HObject RechtBottom, beginningLeft2, beginningTop2, RelatedCoord[5].Y, RelatedCoord[5].X);
            HOperatorSet.Intersection(regionBorderCircle, RechtBottom, out HObject intersection22);
            HOperatorSet.AreaCenter(intersection22, out HTuple area22, out HTuple row22, out HTuple column22);
            RelatedCoord[2].X = column22;
            RelatedCoord[2].Y = row22;
            if (intersection22 != null)
                intersection22.Dispose();
            HOperatorSet.Intersection(regionBorderCircle, RechtTop, out HObject intersection23);
            HOperatorSet.AreaCenter(intersection23, out HTuple area23, out HTuple row23, out HTuple column23);
            RelatedCoord[8].X = column23;
            RelatedCoord[8].Y = row23;
            if (intersection23 != null)
                intersection23.Dispose();
            if (RechtBottom != null)
                RechtBottom.Dispose();
            if (RechtTop != null)
                RechtTop.Dispose();

            //Select the requested fiducial point.
            var intersection = RelatedCoord[(int)fiducialResult];
            var ptx = intersection.X;
            var pty = intersection.Y;

            // Subtracting half the image size turns the point into an offset from the centre. For
            // a 640 by 480 image and a point at column 400, row 300, the result is 400 - 320 = 80
            // and 300 - 240 = 60.
            xPixel = ptx - (pixelwidth / 2);
            yPixel = pty - (pixelheight / 2);
            OffsetX = xPixel;
            OffsetY = yPixel;
            Angle = hookAngle;
            Analyzed = true;

            Trace.WriteLine($"Offset X: {xPixel}, Offset Y: {yPixel}");
            if (halconWindow != null)
            {
                var colorLine = procData.LineColor.ToString();
                var colorCircle = procData.CircleColor.ToString();

                halconWindow.SetDraw("fill");

                halconWindow.SetColor(colorCircle);
                // Each of the nine points is drawn as a filled dot of radius 4. ResultX2Y2 is
                // drawn in the circle colour and every other point in the line colour.
                foreach (ENFiducialresults res in Enum.GetValues(typeof(ENFiducialresults)))
                {
                    var s = RelatedCoord[(int)res];
                    if (res == ENFiducialresults.ResultX2Y2)
                    {
                        halconWindow.SetColor(colorCircle);
                        HOperatorSet.GenCircle(out cross, s.Y, s.X, 4);
                        service.ShowRegion(halconWindow, cross);
                        cross.Dispose();
                    }
                    else
                    {
                        halconWindow.SetColor(colorLine);
                        HOperatorSet.GenCircle(out cross, s.Y, s.X, 4);
                        service.ShowRegion(halconWindow, cross);
                        cross.Dispose();
                    }
                }

                // The backward ray along phi is drawn in blue. The forward ray and both
                // perpendicular rays follow in the line colour, then the region outline in margin
                // mode.
                halconWindow.SetColor("blue");
                service.ShowRegion(halconWindow, RoodLeft);
                RoodLeft.Dispose();
                halconWindow.SetColor(colorLine);
                service.ShowRegion(halconWindow, RoodRight);
                RoodRight.Dispose();
                service.ShowRegion(halconWindow, Regiontotaal);
                Regiontotaal.Dispose();
                halconWindow.SetDraw("margin");
                service.ShowRegion(halconWindow, selectedRegion);
                selectedRegion.Dispose();

            }
        }

        /// <summary>
        /// This recogniser has no separate parameter control, so callers get null.
        /// </summary>
        public System.Windows.UIElement GetUserControlFiducialRecognitionParameters()
        {
            return null;
        }

        /// <summary>
        /// Stores the fiducial image with a change notification and keeps the recognition
        /// parameters as given.
        /// </summary>
        public void SetFiducial(byte[] fiducialImage, byte[] fiducialRecognitionParameters)
        {
            FiducialByteArray = fiducialImage;
            _fiducialRecognitionParameters = fiducialRecognitionParameters;
        }

        public void SetShapeModelDictionary(IDictionary<string, byte[]> dictionary)
        {
            // unused
        }
        #endregion

        public System.Windows.Media.ImageSource FiducialImageSourceInPixels { get; set; }
        /// <summary>
        /// The reference point that Analysis returns; each public entry point that takes a result
        /// overwrites it.
        /// </summary>
        ENFiducialresults fiducialResult = ENFiducialresults.ResultX2Y2;
        #region IDisposable implementation according to Microsoft sample code.
        private bool _disposed;

        /// <summary>
        /// Shared by the editor, the monitor view and every analysis run; Dispose releases it and
        /// sets it to null.
        /// </summary>
        private HalconViewAreaDrawService _service = new HalconViewAreaDrawService();
        private bool _analyzed;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the draw service once. Later calls, including disposing false, only leave the
        /// flag set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_service != null)
                    {
                        _service.Dispose();
                        _service = null;
                    }
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
