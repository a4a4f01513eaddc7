/*
 * Loads an image from file and, when it is larger than 640x480, squeezes it into that fixed view.
 * It then draws the image into a HALCON window along with the processing data's input region,
 * remembered regions, shape-match scores and a crosshair. PrepareImage reads the file and sets the
 * row and column size factors, and every later zoom of images and regions depends on those
 * factors. Mouse handling records a start position, draws a selection rectangle up to the view
 * model's current position, and hands the final rectangle and the reduced image to the view model.
 * When no live window exists, drawing goes to an off-screen buffer window at full image size with
 * the factors set to 1, and Document uses the same route to save the rendering as a bitmap.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.Services;
using WELRORA.UtilsManaged;
using ENShowStates = WELRORA.Halcon.VersionIndependent.ENShowStates;
using ENColors = WELRORA.Halcon.VersionIndependent.ENColors;

namespace WELRORA.Halcon.PatternRecognition.Services
{
    /// <summary>
    /// The HObject fields are owned here and freed in ReleaseImages and Dispose, while
    /// GetLoadedImage and GrabbedImage hand out that same instance.
    /// </summary>
    public class HalconViewAreaDrawService : HalconViewAreaDrawServiceBase, IViewAreaDrawService, IDisposable
    {
        #region Private Members
        private PatternRecognition.ViewModel.ViewModelUserControlHalconViewArea _viewModel = null;
        private PatternRecognition.Views.ViewUserControlHalconViewArea _view = null;
        private IImageProcessingData _procData = null;
        private ICanAnalyseImageProcessing _analysis = null;
        /// <summary>
        /// Full-resolution image as read from disk.
        /// </summary>
        private HObject _grabbedImage = null;
        /// <summary>
        /// Displayed-size image, either 640x480 after zooming or the original size when the factors
        /// are 1; ShowCroshair takes its size from this image.
        /// </summary>
        private HObject _displayImage = null;
        /// <summary>
        /// Image that Redraw actually paints, and the source for the reduced copies made during
        /// selection.
        /// </summary>
        private HObject _processedImage = null;
        /// <summary>
        /// Area under the previous selection rectangle, repainted on the next drag frame to remove
        /// the old outline.
        /// </summary>
        private HObject _displayArea = null;
        /// <summary>
        /// Image size divided by view size, per axis. View coordinates are multiplied by these
        /// factors to get image pixels, and image coordinates are divided by them for display.
        /// </summary>
        private double _colsizefactor = 1;
        private double _rowsizefactor = 1;
        /// <summary>
        /// Fixed view size. Larger images are zoomed to exactly this size whatever their aspect
        /// ratio.
        /// </summary>
        private const double contwidth = 640;
        private const double contheight = 480;
        /// <summary>
        /// Full image width and height from GetImageSize, null until an image is loaded.
        /// </summary>
        private HTuple _pixelwidth = null;
        private HTuple _pixelheight = null;
        private bool _selectionshapeIsRectangle = true;
        private bool _disposed = false;
        #endregion

        #region Public & Internal Methods
        public HalconViewAreaDrawService() { }
        /// <summary>
        /// Pushes the current size factors to the view model before copying its image path and
        /// analysis, so a view model attached after PrepareImage still gets the factors already
        /// computed.
        /// </summary>
        public void SetViewModel(IViewAreaDrawViewModel viewModel)
        {
            _viewModel = viewModel as PatternRecognition.ViewModel.ViewModelUserControlHalconViewArea;
            if (_viewModel != null) { _viewModel.SetSizeFactor(_rowsizefactor, _colsizefactor); }
            _imageFilePath = _viewModel.ImageFilePath;
            _analysis = viewModel.GetAnalysis() as ICanAnalyseImageProcessing;
        }
        /// <summary>
        /// A null argument is ignored and the previous analysis is kept. A non-null one is also set
        /// on the view model, so both hold the same instance.
        /// </summary>
        public void SetAnalysis(IIndependentCanAnalyze analysis)
        {
            if (analysis == null) { return; }
            _analysis = (analysis as ICanAnalyseImageProcessing);
            _halconPath = _analysis.HalconPath;
            if (_viewModel != null)
            {
                _viewModel.Analysis = _analysis;
            }
        }
        public void SetView(System.Windows.UIElement view)
        {
            // Registers this service with the view too, so the two hold references to each other.
            _view = view as PatternRecognition.Views.ViewUserControlHalconViewArea; if (_view != null) _view.SetHalconViewAreaDrawService(this);
        }
        public System.Windows.UIElement GetView() { return _view; }
        public IViewAreaDrawViewModel GetViewModel()
        {
            return _viewModel;
        }
        internal void SetMouseRowAndColumn(double row, double col)
        {
            if (_viewModel != null)
            {
                _viewModel.MouseRow = row;
                _viewModel.MouseCol = col;
            }
        }
        /// <summary>
        /// Subtracts half the image width and height from the view model's mouse column and row.
        /// For example, a 640x480 image with the mouse at row 300, column 100 gives 60 and -220.
        /// Both outputs stay NaN when no view model is attached.
        /// </summary>
        public void MouseRowAndColumnFromCenter(out double rowfromcenter, out double colfromcenter)
        {
            rowfromcenter = Double.NaN;
            colfromcenter = Double.NaN;
            if (_viewModel != null)
            {
                HTuple colimage = _pixelwidth / 2;
                HTuple rowimage = _pixelheight / 2;
                colfromcenter = _viewModel.MouseCol - colimage;
                rowfromcenter = _viewModel.MouseRow - rowimage;
            }
        }
        /// <summary>
        /// Frees the previous images first, so a repeated call replaces them. A view-model path,
        /// when set, overrides the stored path. A missing file leaves no image, and the window is
        /// sized for a 4:3 aspect ratio.
        /// </summary>
        public void PrepareImage()
        {
            ReleaseImages();
            if (_viewModel != null)
            {
                if (_viewModel.ImageFilePath != null)
                {
                    _imageFilePath = _viewModel.ImageFilePath;
                }
            }
            if (_imageFilePath != null && System.IO.File.Exists(_imageFilePath))
            {
                HOperatorSet.ReadImage(out _grabbedImage, _imageFilePath);
                HOperatorSet.GetImageSize(_grabbedImage, out _pixelwidth, out _pixelheight);
                if (_pixelwidth.Length > 0 && _pixelheight.Length > 0)
                {
                    // Scales only when one side exceeds the view; a 1280x960 image gives factors 2
                    // and 2, while a 320x240 image gets factors 1 and 1.
                    if (_pixelwidth > contwidth || _pixelheight > contheight)
                    {
                        _colsizefactor = _pixelwidth / contwidth;
                        // Each axis is scaled separately. A 1000x480 image gets 1.5625 and 1 and
                        // is stretched into 640x480, and 1280x240 gets a column factor of 2 and a
                        // row factor of 0.5.
                        _rowsizefactor = _pixelheight / contheight;
                        if (_viewModel != null)
                        {
                            _viewModel.SetSizeFactor(_rowsizefactor, _colsizefactor);
                        }
                    }
                    else
                    {
                        _colsizefactor = 1;
                        _rowsizefactor = 1;
                        if (_viewModel != null)
                        {
                            _viewModel.SetSizeFactor(_rowsizefactor, _colsizefactor);
                        }
                    }
                    // Height over width of the real image, for example 960/1280 = 0.75, which the
                    // view uses to size its window.
                    _aspectRatio = _pixelheight.D / _pixelwidth.D;
                }
                if (_grabbedImage != null)
                {
                    GenerateZoomedImage(_grabbedImage, out _displayImage);
                }
                if (_view != null) { _view.CalculateAndSetHalconWindowSize(_aspectRatio); }
            }
            else
            {
                _aspectRatio = 0.75;
                if (_view != null) { _view.CalculateAndSetHalconWindowSize(_aspectRatio); }
            }
        }
        /// <summary>
        /// Each field is set to null after disposal, so a later ReleaseImages or Dispose skips it
        /// instead of disposing it twice.
        /// </summary>
        public void ReleaseImages()
        {
            _grabbedImage?.Dispose();
            _processedImage?.Dispose();
            _displayImage?.Dispose();
            _displayArea?.Dispose();
            _grabbedImage = null;
            _processedImage = null;
            _displayImage = null;
            _displayArea = null;
        }
        public HObject GetLoadedImage()
        {
            return _grabbedImage;
        }
        public void SetSelectionShapeToRectangle()
        {
            _selectionshapeIsRectangle = true;
        }
        public void SetSelectionShapeToElips()
        {
            _selectionshapeIsRectangle = false;
        }
        /// <summary>
        /// Euclidean distance from the image center, in the same units as row and col. For a
        /// 640x480 image, the point at row 0, column 0 is sqrt(240² + 320²) = 400 away.
        /// </summary>
        internal double CalculateDistanceFromImageCenter(double row, double col)
        {
            HTuple rowimage = _pixelheight / 2;
            HTuple colimage = _pixelwidth / 2;
            HTuple rowfromcenter = row - rowimage;
            HTuple colfromcenter = col - colimage;
            return Math.Sqrt(rowfromcenter * rowfromcenter + colfromcenter * colfromcenter);
        }
        /// <summary>
        /// Returns null for an empty input. With both factors at 1 it wraps the input in a new
        /// HObject; otherwise it resamples by nearest neighbor to exactly 640x480. Callers dispose
        /// the result before regenerating it.
        /// </summary>
        private void GenerateZoomedImage(HObject grabbedImage, out HObject zoomedImage)
        {
            zoomedImage = null;
            if (IsRegionEmpty(grabbedImage)) { return; }
            if (_rowsizefactor == 1 && _colsizefactor == 1)
            {
                if (grabbedImage != null)
                {
                    zoomedImage = new HObject(grabbedImage);
                }
            }
            else
            {
                HOperatorSet.ZoomImageSize(grabbedImage, out zoomedImage, contwidth, contheight, "nearest_neighbor");
            }
        }
        /// <summary>
        /// An argument that is not an IImageProcessingData leaves the field null, which Redraw
        /// treats as having no processing data.
        /// </summary>
        public void SetProcessingData(IIndependentImageProcessingData procData)
        {
            _procData = procData as IImageProcessingData;
        }
        /// <summary>
        /// Calls the view model's Unloaded, then drops the reference, so the next Redraw falls back
        /// to the loaded image.
        /// </summary>
        public void ClearProcessingData()
        {
            if (_viewModel != null) { _viewModel.Unloaded(); }
            _procData = null;
        }
        /// <summary>
        /// Draws one frame in this order: the processed image, the input region, then either the
        /// remembered-region history or a fresh analysis, and finally the shape-match scores.
        /// Exceptions go to Utils.HandleException instead of propagating, so a failed frame can
        /// stay partly drawn after the window was cleared.
        /// </summary>
        private void Redraw(HWindow halconWindow, ENShowStates showState)
        {
            try
            {
                HOperatorSet.ClearWindow(halconWindow);
                HOperatorSet.SetDraw(halconWindow, "margin");
                HOperatorSet.SetColor(halconWindow, _selectedcolor.ToString());

                if (_viewModel != null)
                {
                    // Off reuses the state stored in the view model; any other value
                    // overwrites that stored state.
                    if (showState == ENShowStates.Off)
                    {
                        showState = _viewModel.ShowState;
                    }
                    else
                    {
                        _viewModel.ShowState = showState;
                    }
                }
                // Both images are rebuilt on every frame, each disposed first. With processing
                // data, the displayed image comes from the reduced image and the painted image
                // from the unreduced one.
                if (_viewModel == null || _viewModel.ShowImage)
                {
                    if (_procData == null)
                    {
                        _displayImage?.Dispose();
                        GenerateZoomedImage(_grabbedImage, out _displayImage);

                        _processedImage?.Dispose();
                        GenerateZoomedImage(_grabbedImage, out _processedImage);
                    }
                    else
                    {
                        _displayImage?.Dispose();
                        GenerateZoomedImage(_procData.ReducedProcessedImage, out _displayImage);
                        _processedImage?.Dispose();
                        GenerateZoomedImage(_procData.UnreducedProcessedImage, out _processedImage);
                    }
                    if (!IsRegionEmpty(_processedImage))
                    {
                        HOperatorSet.DispObj(_processedImage, halconWindow);
                    }
                }
                // Overlays are drawn only for show states above Default, or always when no view
                // model is attached.
                if (_viewModel == null || (showState > ENShowStates.Default))
                {
                    if (_procData != null)
                    {
                        HOperatorSet.SetColor(halconWindow, _procData.LineColor.ToString());
                        ShowRegion(halconWindow, _procData.InputRegion);

                        // With history present, the remembered regions are drawn. Otherwise the
                        // input region is drawn and the analysis runs, but only when a measurement
                        // list exists and is empty; a null list skips it because null < 1 is
                        // false.
                        if (showState == ENShowStates.History && _procData != null)
                        {
                            var regions = _procData.RememberedRegions;
                            if (regions?.Count > 0)
                            {
                                HTuple handleCenterRow = new HTuple(0);
                                if (!IsRegionEmpty(_procData.InputRegion))
                                {
                                    HOperatorSet.AreaCenter(_procData.InputRegion, out handleCenterRow, out HTuple _, out HTuple _);
                                }

                                int lastIndex = regions.Count - 1;
                                // Walking the list backwards draws the last region first in the
                                // line color, so the gray regions drawn after it lie on top
                                // wherever they overlap.
                                for (int i = lastIndex; i >= 0; i--)
                                {
                                    if (i == lastIndex)
                                    {
                                        HOperatorSet.SetColor(halconWindow, _procData.LineColor.ToString());
                                    }
                                    else
                                    {
                                        HOperatorSet.SetColor(halconWindow, ENColors.gray.ToString());
                                    }
                                    ShowRegion(halconWindow, regions[i].Region as HObject);
                                }
                            }
                            else
                            {
                                if (_procData.InputRegion != null)
                                {
                                    HOperatorSet.SetColor(halconWindow, _procData.LineColor.ToString());
                                    ShowRegion(halconWindow, _procData.InputRegion);
                                }

                                if (_analysis != null)
                                {
                                    if (_procData.MeasurementData?.Count < 1)
                                    {
                                        // The analysis gets the full image size and this window,
                                        // and writes its outputs into _xMid, _yMid and _angle.
                                        _analysis.Analysis(this, _procData, _pixelwidth, _pixelheight, halconWindow, out _xMid, out _yMid, out _angle);
                                    }
                                }
                            }
                        }
                    }
                    // Called whenever overlays are enabled, even without processing data, in which
                    // case it returns at once.
                    ShowShapeModelScores(halconWindow);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// Writes each match score with three decimals at its row and column divided by the size
        /// factors. With factors of 2, a match at row 400, column 600 is labeled at 200, 300.
        /// </summary>
        private void ShowShapeModelScores(HWindow halconWindow)
        {
            if (_procData == null || halconWindow == null) { return; }
            _procData.GetShapeModelResults(out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores, out HTuple scales);
            if (rows == null) { return; }
            int numFound = rows.Length;
            if (numFound == 0) { return; }
            HOperatorSet.SetColor(halconWindow, _procData.RegionColor.ToString());
            HOperatorSet.SetFont(halconWindow, "-Arial-20-");
            for (int i = 0; i < numFound; i++)
            {
                HTuple correctedRow = rows[i] * (1 / _rowsizefactor);
                HTuple correctedColumn = cols[i] * (1 / _colsizefactor);
                HTupleElements HDoubleScore = scores[i];
                HOperatorSet.SetTposition(halconWindow, correctedRow, correctedColumn);
                HOperatorSet.WriteString(halconWindow, string.Format("{0:0.000}", HDoubleScore.D));
            }
        }
        internal void TriggerMouseDown()
        {
            if (_viewModel == null) { return; }
            _viewModel.TriggerDown = true;
        }
        internal void TriggerMouseUp()
        {
            if (_viewModel == null) { return; }
            _viewModel.TriggerUp = true;
        }
        /// <summary>
        /// Rubber-band drawing: it repaints the previous frame's area, draws the rectangle from the
        /// recorded start to the current mouse position, keeps that area for the next frame, and
        /// redraws the crosshair.
        /// </summary>
        internal void ShowRectangleFromStartToCurrentMousePosition()
        {
            if (!_showselection) { return; }
            if (_view == null || _viewModel == null) { return; }
            HWindow hCtrl = _view.GetHalconWindow();
            if (hCtrl == null) { return; }
            // A NaN start means no position was recorded, so selection is switched off instead of
            // drawing.
            if (double.IsNaN(_mouseRow) || double.IsNaN(_mouseCol))
            {
                _showselection = false;
                return;
            }
            // Orders the corners so r1,c1 is the top-left: a start of (100,200) with the mouse at
            // (50,300) gives r1=50, c1=200, r2=100, c2=300.
            double r1 = (_mouseRow <= _viewModel.MouseRow) ? _mouseRow : _viewModel.MouseRow;
            double c1 = (_mouseCol <= _viewModel.MouseCol) ? _mouseCol : _viewModel.MouseCol;
            double r2 = (_mouseRow > _viewModel.MouseRow) ? _mouseRow : _viewModel.MouseRow;
            double c2 = (_mouseCol > _viewModel.MouseCol) ? _mouseCol : _viewModel.MouseCol;
            if (!double.IsNaN(r1) && !double.IsNaN(r2) && !double.IsNaN(c1) && !double.IsNaN(c2))
            {
                HOperatorSet.GenRectangle1(out HObject r, r1, c1, r2, c2);
                // A reduced image repaints its own pixels, since the draw color does not apply to
                // images, while a plain region is filled black; either way the old outline
                // disappears before the new one is drawn.
                if (!IsRegionEmpty(_displayArea))
                {
                    HOperatorSet.SetDraw(hCtrl, "fill");
                    HOperatorSet.SetColor(hCtrl, "black");
                    HOperatorSet.DispObj(_displayArea, hCtrl);
                    HOperatorSet.SetDraw(hCtrl, "margin");
                    HOperatorSet.SetColor(hCtrl, _selectedcolor.ToString());
                }
                if (!IsRegionEmpty(r))
                {
                    _displayArea?.Dispose();
                    if (_viewModel.ShowImage && _processedImage != null && !IsRegionEmpty(_processedImage))
                    {
                        HOperatorSet.ReduceDomain(_processedImage, r, out _displayArea);
                    }
                    else
                    {
                        _displayArea = new HObject(r);
                    }
                    HOperatorSet.DispObj(r, hCtrl);
                    r?.Dispose();
                }
                ShowCroshair();
            }
        }
        /// <summary>
        /// Documentation counts as required when no view model is attached.
        /// </summary>
        internal bool IsDocumentationRequired()
        {
            return (_viewModel == null || _viewModel.Document);
        }

        /// <summary>
        /// With a live window it draws there and adds the crosshair. Otherwise it renders into a
        /// hidden buffer window at full image size with factors of 1, using 640x480 when no image
        /// was loaded. The buffer is closed afterwards, so its pixels are discarded, but an
        /// analysis started by the History state still runs.
        /// </summary>
        public void Redraw(ENShowStates showState, ImageProcessingProgram program = null)
        {
            HWindow bufferwindow = null;
            if (_viewModel != null && _view != null && _view.GetHalconWindow() != null)
            {
                Redraw(_view.GetHalconWindow(), showState);
                ShowCroshair();
            }
            else
            {
                if (_pixelwidth == null) { _pixelwidth = contwidth; }
                if (_pixelheight == null) { _pixelheight = contheight; }
                if (_pixelwidth > 0 && _pixelheight > 0)
                {
                    WrapAroundSizeFactor(() =>
                    {
                        bufferwindow = new HWindow();
                        bufferwindow.OpenWindow(0, 0, (int)_pixelwidth, (int)_pixelheight, 0, "buffer", "Buffer Window");
                        try
                        {
                            Redraw(bufferwindow, showState);
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex, false);
                        }
                        finally
                        {
                            bufferwindow.CloseWindow();
                            bufferwindow.Dispose();
                        }
                    }
                    );
                }
            }
        }
        /// <summary>
        /// Runs the action with both factors at 1, so images and regions are drawn at image
        /// resolution. The previous factors are restored in finally even if the action throws, and
        /// exceptions are handled here rather than rethrown.
        /// </summary>
        public void WrapAroundSizeFactor(Action action)
        {
            double backuprowfactor = _rowsizefactor;
            double backupcolfactor = _colsizefactor;
            _rowsizefactor = 1;
            _colsizefactor = 1;
            try { action.Invoke(); }
            catch (Exception ex) { Utils.HandleException(ex, false); }
            finally
            {
                _rowsizefactor = backuprowfactor;
                _colsizefactor = backupcolfactor;
            }
        }

        /// <summary>
        /// Renders one frame off-screen at full image size and dumps the window to a bitmap. The
        /// bitmap is saved at the default result path with the image file's pixel size as metadata.
        /// The call does nothing without processing data.
        /// </summary>
        internal void Document(ENShowStates showstate)
        {
            if (_procData == null) { return; }
            WrapAroundSizeFactor(() =>
            {
                HWindow bufferwindow = new HWindow();
                bufferwindow.OpenWindow(0, 0, (int)_pixelwidth, (int)_pixelheight, 0, "buffer", "Buffer Window");
                try
                {
                    Redraw(bufferwindow, showstate);
                    double pixelSize = UtilsBitmaps.GetBitmapPixelSize(_imageFilePath);
                    HOperatorSet.DumpWindowImage(out HObject image, bufferwindow);
                    Bitmap bmp = HalconExecuteImageProcessing.HObject2Bitmap(image);
                    Dictionary<string, string> imageMetaData = new Dictionary<string, string>();
                    imageMetaData.Add("WELRORA-PixelSize", pixelSize.ToString(CultureInfo.InvariantCulture));
                    var resultpath = ImageProcessingProgram.GetDefaultResultFilePath(GetHalconPath());
                    UtilsBitmaps.SaveBitmapWithMetadata(bmp, resultpath, imageMetaData);
                }
                catch (Exception ex) { Utils.HandleException(ex, false); }
                finally
                {
                    bufferwindow.CloseWindow();
                    bufferwindow.Dispose();
                }
            }
            );
        }
        /// <summary>
        /// Returns early on NaN corners, a zero-height or zero-width selection, a missing view
        /// model or view, an empty processed image, or no window. Otherwise the view model receives
        /// new HObjects built from the rectangle and from the processed image reduced to it, and
        /// the local objects are then disposed.
        /// </summary>
        internal void SetMouseRegionAndArea(double r1, double c1, double r2, double c2)
        {
            if (Double.IsNaN(r1) || Double.IsNaN(c1) || Double.IsNaN(r2) || Double.IsNaN(c2)) { return; }
            if (r2 - r1 == 0 || c2 - c1 == 0) { return; }
            if (_viewModel == null || _view == null) { return; }
            HWindow hCtrl = _view.GetHalconWindow();
            if (!IsRegionEmpty(_processedImage) && hCtrl != null)
            {
                //Rectangle region taken as input
                HOperatorSet.GenRectangle1(out HObject handleRegionRectangle, r1, c1, r2, c2);
                //reduce the image's domain to selected region
                HOperatorSet.ReduceDomain(_processedImage, handleRegionRectangle, out HObject ExpUsedRegion);
                if (handleRegionRectangle != null && ExpUsedRegion != null)
                {
                    _viewModel.MouseArea = new HObject(ExpUsedRegion);
                    _viewModel.MouseRegion = new HObject(handleRegionRectangle);
                    handleRegionRectangle.Dispose();
                    ExpUsedRegion.Dispose();
                }
            }
        }
        /// <summary>
        /// Regions stay in image coordinates and are shrunk by 1/factor only for display, so with
        /// factors of 2 a region spanning columns 0 to 1279 is drawn over 0 to 639.
        /// </summary>
        internal void ShowRegion(HWindow halconcontrol, HObject region)
        {
            if (IsRegionEmpty(region)) { return; }
            if (_rowsizefactor == 1 && _colsizefactor == 1)
            {
                HOperatorSet.DispObj(region, halconcontrol);
            }
            else
            {
                HOperatorSet.ZoomRegion(region, out HObject zoomedRegion, 1 / _colsizefactor, 1 / _rowsizefactor);
                if (!IsRegionEmpty(zoomedRegion))
                {
                    HOperatorSet.DispObj(zoomedRegion, halconcontrol);
                    zoomedRegion.Dispose();
                }
            }
        }
        /// <summary>
        /// Draws on the live window only; the chosen color stays set afterwards.
        /// </summary>
        public void ShowRegion(HObject region, ENColors color)
        {
            if (_view == null) { return; }
            HWindow hCtrl = _view.GetHalconWindow();
            if (hCtrl == null) { return; }
            HOperatorSet.SetColor(hCtrl, color.ToString());
            ShowRegion(hCtrl, region);
        }
        /// <summary>
        /// With center true, the contour is moved by half the image height and width, so a contour
        /// built around the origin appears around the image center.
        /// </summary>
        public void ShowContour(HXLDCont contour, bool center)
        {
            if (contour == null) { return; }
            if (_view == null) { return; }
            HWindow hCtrl = _view.GetHalconWindow();
            if (hCtrl == null) { return; }
            if (center)
            {
                HHomMat2D homMat2d = new HHomMat2D();
                ShowContour(hCtrl, contour.AffineTransContourXld(homMat2d.HomMat2dTranslate(_pixelheight / 2, _pixelwidth / 2)));
            }
            else
            {
                ShowContour(hCtrl, contour);
            }
        }
        /// <summary>
        /// Turning the contour into a filled region lets it be scaled and drawn like any other
        /// region, in the line color or red, and the color is reset to white afterwards.
        /// </summary>
        private void ShowContour(HWindow halconcontrol, HXLDCont contour)
        {
            if (halconcontrol == null || contour == null) { return; }
            HOperatorSet.GenRegionContourXld(contour, out HObject regioncontour, "filled");
            if (_procData != null)
            {
                HOperatorSet.SetColor(halconcontrol, _procData.LineColor.ToString());
            }
            else
            {
                HOperatorSet.SetColor(halconcontrol, "red");
            }
            ShowRegion(halconcontrol, regioncontour);
            HOperatorSet.SetColor(halconcontrol, "white");
            regioncontour?.Dispose();
        }
        public bool IsRegionEmpty(HObject region)
        {
            return ImageProcessingData.IsRegionEmptyCheck(region);
        }
        /// <summary>
        /// The crosshair uses the displayed image's size, which is 640x480 when zoomed, so it
        /// crosses the view's center; fill mode and green are reset to margin and white afterwards.
        /// </summary>
        private void ShowCroshair()
        {
            if (_view == null) { return; }
            HWindow hCtrl = _view.GetHalconWindow();
            if (hCtrl == null) { return; }
            if (_displayImage == null) { return; }
            try
            {
                HOperatorSet.SetDraw(hCtrl, "fill");
                HOperatorSet.GetImageSize(_displayImage, out HTuple width, out HTuple height);
                HOperatorSet.SetColor(hCtrl, "green");
                //Vertical line of croshair
                HOperatorSet.GenRegionLine(out HObject hor, 0, width / 2, height, width / 2);
                HOperatorSet.DispObj(hor, hCtrl);
                if (hor != null) hor.Dispose();
                //Horizontal line of croshair
                HOperatorSet.GenRegionLine(out HObject ver, height / 2, 0, height / 2, width);
                HOperatorSet.DispObj(ver, hCtrl);
                if (ver != null) ver.Dispose();
                HOperatorSet.SetColor(hCtrl, "white");
                HOperatorSet.SetDraw(hCtrl, "margin");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }
        /// <summary>
        /// Loads the image on first access; the returned object remains owned by this service.
        /// </summary>
        internal HObject GrabbedImage()
        {
            if (_grabbedImage == null)
            {
                PrepareImage();
            }
            return _grabbedImage;
        }
        /// <summary>
        /// Takes the current mouse position as the selection start and turns on rubber-band
        /// drawing; forgetting the old area means the first frame repaints nothing.
        /// </summary>
        public void SetMouseStartRecordingPosition()
        {
            _mouseRow = _viewModel.MouseRow;
            _mouseCol = _viewModel.MouseCol;
            _showselection = true;
            _displayArea = null;
        }
        /// <summary>
        /// Turns selection off and marks the start as unset with NaN.
        /// </summary>
        public void ClearMouseStartRecordingPosition()
        {
            _showselection = false;
            _mouseRow = Double.NaN;
            _mouseCol = Double.NaN;
            _displayArea = null;
        }
        /// <summary>
        /// Converts the stored start from view to image coordinates. With a factor of 2, row 100
        /// becomes 200, and an unset start gives NaN.
        /// </summary>
        public void GetMouseStartRecordingPosition(out double row, out double col)
        {
            row = _rowsizefactor * _mouseRow;
            col = _colsizefactor * _mouseCol;
        }
        public object GetImage() { return null; }
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Guarded by _disposed so repeated calls do nothing. It also disposes the processing data
        /// passed to SetProcessingData, so that object is unusable once this service is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _grabbedImage?.Dispose();
                    _grabbedImage = null;
                    _displayImage?.Dispose();
                    _displayImage = null;
                    _displayArea?.Dispose();
                    _displayArea = null;
                    _processedImage?.Dispose();
                    _processedImage = null;
                    _procData?.Dispose();
                    _procData = null;
                }
                _disposed = true;
            }
        }
        #endregion

        #region obsolete methods

        public void ShowRegion(object region, ENColors color) { }
        public byte[] GetByteArrayFromLoadedImage(bool processedimage) { return null; }
        public string StoreByteArrayToTemporaryHalconFileAndReturnPath(Byte[] imagerarray) { return null; }
        #endregion

        /// <summary>
        /// These explicit interface members forward to the base class.
        /// </summary>
        string IViewAreaDrawService.GetImageFilePath() { return base.GetImageFilePath(); }
        string IViewAreaDrawService.GetHalconPath() { return base.GetHalconPath(); }
        void IViewAreaDrawService.SetColor(ENColors color) { base.SetColor(color); }
        void IViewAreaDrawService.GetResults(out double xMid, out double yMid, out double angle) { base.GetResults(out xMid, out yMid, out angle); }
    }
}
