/*
 * Loads an image from file into HALCON objects, draws it and processing results into a HALCON
 * window, and documents results. PrepareImage reads the file, fills the image size tuples and
 * sizes the view; Redraw then chooses the image copies to show from the processing data and paints
 * regions, shape model scores and a crosshair for the current show state. Mouse handlers record a
 * start point and draw a rectangle or ellipse selection. When documentation is on, the scene is
 * drawn again at full image size and saved with metadata. A background task then zips the source
 * image, result image and program. SetViewModel, SetView, SetAnalysis and SetProcessingData supply
 * the shared state before drawing.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.Halcon.VersionIndependent.Services;
using WELRORA.Halcon13.PatternRecognition.ViewModel;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon13.PatternRecognition.Services
{
    public class HalconViewAreaDrawService : HalconViewAreaDrawServiceBase, IViewAreaDrawService, IDisposable
    {
        #region Instance Properties & Fields

        private const int minNumMarkers = 10;
        private ViewModelUserControlHalconViewArea _viewModel = null;
        private WELRORA.Halcon13.PatternRecognition.Views.ViewUserControlHalconViewArea _view = null;
        private IImageProcessingData _procData = null;
        private ICanAnalyseImageProcessing _analysis = null;
        /// <summary>
        /// Image read from disk by PrepareImage; source for the display and processed copies and
        /// the early-exit check in Redraw.
        /// </summary>
        private HObject _grabbedImage = null;
        /// <summary>
        /// Image shown on screen: a copy of the loaded image or of the reduced processed image;
        /// while null, ShowCroshair draws nothing.
        /// </summary>
        private HObject _displayImage = null;
        /// <summary>
        /// Full processed image drawn in the Single and History states and cut down to mouse
        /// selections; it falls back to a copy of the loaded image when there is no processing
        /// data.
        /// </summary>
        private HObject _processedImage = null;
        /// <summary>
        /// Last drawn selection, either the shape itself or the image reduced to it; it is filled
        /// black to erase the old selection before a new one is drawn.
        /// </summary>
        private HObject _displayArea = null;
        /// <summary>
        /// Image width and height from GetImageSize; they stay null until an image is read, and the
        /// window-less Redraw then uses 640 by 480.
        /// </summary>
        private HTuple _pixelwidth = null;
        private HTuple _pixelheight = null;
        private const string constTemporaryFilePath = "C:\\Users\\Public\\Documents\\WELRORA\\CondorSigma\\Halcon\\halcontmp.png";
        private bool _disposed = false;
        /// <summary>
        /// Picks the selection shape built in ShowSelectionFromStartToCurrentMousePosition: true
        /// gives a rectangle, false an ellipse inside the same bounding box.
        /// </summary>
        private bool _selectionshapeIsRectangle = true;

        #endregion Instance Properties & Fields

        #region Constructors

        public HalconViewAreaDrawService()
            : base()
        {
        }

        #endregion Constructors

        #region Instance Methods

        /// <summary>
        /// Accepts only the concrete view model type; any other implementation is ignored and the
        /// earlier view model stays. The service registers itself with the view model, takes the
        /// image path and analysis from it, and binds the view if SetView already ran.
        /// </summary>
        public void SetViewModel(IViewAreaDrawViewModel viewModel)
        {
            if (viewModel is ViewModelUserControlHalconViewArea)
            {
                _viewModel = viewModel as ViewModelUserControlHalconViewArea;
                _viewModel = viewModel as ViewModelUserControlHalconViewArea;

                // The view model needs this service so that errors from the asynchronous analysis
                // can be shown in it.
                _viewModel.SetHalconViewAreaDrawService(this); // make sure that error display for async analysis can be set in viewmodel for animation

                _imageFilePath = _viewModel.ImageFilePath;
                _analysis = _viewModel.Analysis as ICanAnalyseImageProcessing;

                if (_view != null)
                {
                    _view.DataContext = _viewModel;
                }
            }
        }

        /// <summary>
        /// Keeps the view model path in step, because PrepareImage prefers the view model path over
        /// the stored one.
        /// </summary>
        public override void SetImageFilePath(string imageFilePath)
        { 
            base.SetImageFilePath(imageFilePath); 
            if (_viewModel != null)
            {
                _viewModel.ImageFilePath = imageFilePath; 
            }
        }
        /// <summary>
        /// A null analysis is ignored. The argument must implement ICanAnalyseImageProcessing,
        /// because its HalconPath is read right after the cast.
        /// </summary>
        public void SetAnalysis(IIndependentCanAnalyze analysis)
        {
            if (analysis == null)
            {
                return;
            }
            _analysis = analysis as ICanAnalyseImageProcessing;
            _halconPath = _analysis.HalconPath;
            if (_viewModel != null)
            {
                _viewModel.Analysis = _analysis;
            }
        }

        /// <summary>
        /// A view of another type is stored as null; the DataContext is not set here, so
        /// SetViewModel called after this binds it.
        /// </summary>
        public void SetView(System.Windows.UIElement view)
        {
            _view = view as Views.ViewUserControlHalconViewArea;
        }

        internal Views.ViewUserControlHalconViewArea GetView()
        {
            return _view;
        }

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
        /// Offsets of the mouse from the image centre; both are NaN without a view model. The size
        /// tuples must be set by PrepareImage. Example: a 640x480 image with the mouse at row 240,
        /// column 400 gives row 0 and column 80.
        /// </summary>
        public void MouseRowAndColumnFromCenter(out double rowfromcenter, out double colfromcenter)
        {
            rowfromcenter = double.NaN;
            colfromcenter = double.NaN;
            if (_viewModel != null)
            {
                HTuple halfwidth = _pixelwidth / 2;
                HTuple halfheight = _pixelheight / 2;
                colfromcenter = (double)(_viewModel.MouseCol - halfwidth);
                rowfromcenter = (double)(_viewModel.MouseRow - halfheight);
            }
        }

        /// <summary>
        /// Frees the old images first, so loading again keeps no stale copies. A path from the view
        /// model wins over the stored one. If the file is missing, images stay null, the size
        /// tuples keep their old values and the view gets a 0.75 aspect ratio.
        /// </summary>
        public void PrepareImage()
        {
            ReleaseImages();
            if (_viewModel?.ImageFilePath != null)
            {
                _imageFilePath = _viewModel.ImageFilePath;
            }
            if (_imageFilePath != null && File.Exists(_imageFilePath))
            {
                HOperatorSet.ReadImage(out _grabbedImage, _imageFilePath);
                HOperatorSet.GetImageSize(_grabbedImage, out _pixelwidth, out _pixelheight);
                // Aspect ratio is height over width, e.g. 1024 / 1280 = 0.8, and the view uses it
                // to size the HALCON window.
                _aspectRatio = (double)(_pixelheight) / (double)(_pixelwidth);
                if (_grabbedImage != null)
                {
                    // The display image is a separate HObject, so it can be disposed on its own in
                    // Redraw and ReleaseImages.
                    _displayImage = new HObject(_grabbedImage);
                }
                if (_view != null)
                {
                    _view.CalculateAndSetHalconWindowSize(_aspectRatio);
                }
            }
            else
            {
                _aspectRatio = 0.75; 
                if (_view != null)
                {
                    _view.CalculateAndSetHalconWindowSize(_aspectRatio);
                }
            }
        }
        /// <summary>
        /// Disposes and then nulls every image field, so that later null and emptiness checks and
        /// repeated calls see a clean state.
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
        /// <summary>
        /// method needed for message exchange between different halcon versions
        /// </summary>
        public object GetImage()
        {
            return GetLoadedImage();
        }

        internal HObject GetLoadedImage()
        {
            return _grabbedImage;
        }

        /// <summary>
        /// Serializes either the processed image (true) or the loaded image (false) into a byte
        /// array; it returns null when the chosen image is not set.
        /// StoreByteArrayToTemporaryHalconFileAndReturnPath reads such an array back.
        /// </summary>
        public byte[] GetByteArrayFromLoadedImage(bool processedimage)
        {
            if (processedimage)
            {
                if(_processedImage != null)
                {
                    using (var memstream = new MemoryStream())
                    {
                        _processedImage.Serialize(memstream);
                         return memstream?.ToArray();
                    }
                }
            }
            else
            {
                if (_grabbedImage != null)
                {
                    using (var memstream = new MemoryStream())
                    {
                        _grabbedImage.Serialize(memstream);
                        return memstream?.ToArray();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns serialized HALCON bytes back into an image and writes it as PNG to the fixed
        /// temporary path. Null input returns null and leaves any existing file in place. Otherwise
        /// the old file is deleted first, and the path is returned only if deserialization produced
        /// an object.
        /// </summary>
        public string StoreByteArrayToTemporaryHalconFileAndReturnPath(byte[] imagerarray)
        {
            string temporaryhalconfilepath = null;
            if (imagerarray != null)
            {
                if (File.Exists(constTemporaryFilePath))
                {
                    File.Delete(constTemporaryFilePath);
                }

                HObject processedhalconimage = null;
                using (var memorystream = new MemoryStream(imagerarray))
                {
                    processedhalconimage = HObject.Deserialize(memorystream);
                }
                if (processedhalconimage != null)
                {
                    temporaryhalconfilepath = constTemporaryFilePath;
                    HOperatorSet.WriteImage(processedhalconimage, "png", 0, temporaryhalconfilepath);
                } 
            }
            return temporaryhalconfilepath;
        }
        
        /// <summary>
        /// Euclidean distance of a pixel from the image centre. Example: with a 640x480 image, row
        /// 240 and column 400 give offsets 0 and 80, so the distance is 80.
        /// </summary>
        internal double CalculateDistanceFromImageCenter(double row, double col)
        {
            HTuple halfheight = _pixelheight / 2;
            HTuple halfwidth = _pixelwidth / 2;
            HTuple relativerow = row - halfheight;
            HTuple relativecol = col - halfwidth;
            return Math.Sqrt(relativerow * relativerow + relativecol * relativecol);
        }

        /// <summary>
        /// Stored as null if the data does not implement IImageProcessingData, and Redraw then
        /// behaves as if no processing data were set.
        /// </summary>
        public void SetProcessingData(IIndependentImageProcessingData procData)
        {
            _procData = procData as IImageProcessingData;
        }
        public void ClearProcessingData()
        {
            _procData = null;
        }

        /// <summary>
        /// Draws the full scene into the given window. ENShowStates.Off means the state is taken
        /// from the view model; any other state is stored in the view model. Exceptions are passed
        /// to Utils.HandleException and not rethrown, so callers continue after a failed draw.
        /// </summary>
        private void Redraw(HWindow halconWindow, ENShowStates showState)
        {
            try
            {
                
                // Without a loaded image there is nothing to map the window to, so nothing is
                // drawn.
                if (IsRegionEmpty(_grabbedImage))
                {
                    return;
                }
                // Maps image coordinates 0..height-1 and 0..width-1 onto the whole window, so
                // regions in pixel coordinates line up at any window size.
                halconWindow.SetPart(new HTuple(0), new HTuple(0), _pixelheight - 1, _pixelwidth - 1);
                HOperatorSet.ClearWindow(halconWindow);
                HOperatorSet.SetDraw(halconWindow, "margin");
                HOperatorSet.SetColor(halconWindow, _selectedcolor.ToString());
                if (_viewModel != null)
                {
                    if (showState == ENShowStates.Off)
                    {
                        showState = _viewModel.ShowState;
                    }
                    else
                    {
                        _viewModel.ShowState = showState;
                    }
                }
                // The image copies are refreshed only when the image is shown. With processing
                // data, a copy is replaced only by a non-empty result, so an empty result keeps
                // the previous image.
                if (_viewModel == null || _viewModel.ShowImage) // image data may not influence the region data
                {
                    if (_procData == null)
                    {
                        _displayImage?.Dispose(); _displayImage = new HObject(_grabbedImage);
                        _processedImage?.Dispose(); _processedImage = new HObject(_grabbedImage);
                        // Without processing data, only the Default state paints the image; the
                        // states after Default skip their drawing block.
                        if ((showState == ENShowStates.Default) && !IsRegionEmpty(_processedImage))
                        {
                            HOperatorSet.DispObj(_processedImage, halconWindow);
                        }
                    }
                    else
                    {
                        if (!_procData.IsRegionEmpty(_procData.ReducedProcessedImage))
                        {
                            _displayImage?.Dispose();
                            _displayImage = new HObject(_procData.ReducedProcessedImage);
                        }
                        if (!_procData.IsRegionEmpty(_procData.UnreducedProcessedImage))
                        {
                            _processedImage?.Dispose();
                            _processedImage = new HObject(_procData.UnreducedProcessedImage);
                        }
                    }
                }
                // Relies on the enum order: only states after Default draw processed images,
                // regions and shape scores.
                if (showState > ENShowStates.Default)
                {
                    if (_procData != null)
                    {
                        if (showState == ENShowStates.Single)
                        {
                            if (!_procData.IsRegionEmpty(_processedImage))
                            {
                                HOperatorSet.DispObj(_processedImage, halconWindow);
                            }
                            HOperatorSet.SetColor(halconWindow, _procData.LineColor.ToString());
                            ShowRegion(halconWindow, _procData.InputRegion);
                        }

                        if (showState == ENShowStates.History)
                        {
                            if (!_procData.IsRegionEmpty(_processedImage))
                            {
                                HOperatorSet.DispObj(_processedImage, halconWindow);
                            }
                            // Remembered regions are drawn from the newest down to the oldest. The
                            // newest uses the line colour and the older ones white, so the older
                            // outlines are painted last.
                            List<RememberedRegion> rr = _procData.RememberedRegions;
                            if (rr?.Count>0)
                            {
                                int lastIndex = rr.Count - 1;
                                for (int index = lastIndex; index >= 0; index--)
                                {
                                    if (index == lastIndex)
                                    {
                                        HOperatorSet.SetColor(halconWindow, _procData.LineColor.ToString());
                                    }
                                    else
                                    {
                                        HOperatorSet.SetColor(halconWindow, ENColors.white.ToString());
                                    }
                                    ShowRegion(halconWindow, rr[index].Region as HObject);
                                }
                            }
                            else
                            {
                                // if no remembered regions, fall back to standard behaviour
                                if (_procData.InputRegion != null)
                                {
                                    HOperatorSet.SetColor(halconWindow, _procData.LineColor.ToString());
                                    ShowRegion(halconWindow, _procData.InputRegion);
                                }
                                if (_analysis != null)
                                {
                                    // The analysis runs only when MeasurementData exists and is
                                    // empty; a null list compares as false, so it is skipped. Its
                                    // midpoint and angle go into the result fields that GetResults
                                    // returns.
                                    if(_procData.MeasurementData?.Count < 1)
                                    {
                                        _analysis.Analysis(this, _procData, _pixelwidth, _pixelheight, halconWindow, out _xMid, out _yMid, out _angle);
                                    }
                                }
                            }
                        }
                    }
                    ShowShapeModelScores(halconWindow);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Writes each shape model score with three decimals, e.g. 0.87346 becomes 0.873, at the
        /// position taken from the same index of the x and y tuples. A null or empty x tuple draws
        /// nothing. The y and score tuples must be at least as long as the x tuple.
        /// </summary>
        private void ShowShapeModelScores(HWindow halconWindow)
        {
            if (_procData == null || halconWindow == null)
            {
                return;
            }
            HTuple shapeModelX, shapeModelY, shapeModelAngle, shapeModelScore, shapeModelColor;
            _procData.GetShapeModelResults(out shapeModelX, out shapeModelY, out shapeModelAngle, out shapeModelScore, out shapeModelColor);
            if (shapeModelX == null)
            {
                return; 
            }
            int length = shapeModelX.Length; 
            if (length == 0)
            {
                return;
            }
            HOperatorSet.SetColor(halconWindow, _procData.RegionColor.ToString());
            HOperatorSet.SetFont(halconWindow, "Arial-20");
            for (int index = 0; index < length; index++)
            {
                HTupleElements x = shapeModelX[index];
                HTupleElements y = shapeModelY[index];
                HTupleElements score = shapeModelScore[index];
                HOperatorSet.SetTposition(halconWindow, x, y);
                HOperatorSet.WriteString(halconWindow, string.Format("{0:0.000}", score.D)); 
            }
        }
        
        #region call service methods from viewmodel

        /// <summary>
        /// Sets a flag that the view model reacts to; nothing happens without a view model.
        /// </summary>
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
        
        public void SetSelectionShapeToRectangle()
        {
            _selectionshapeIsRectangle = true;
        }

        public void SetSelectionShapeToElips()
        {
            _selectionshapeIsRectangle = false;
        }

        /// <summary>
        /// Draws the live selection between the recorded start point and the current mouse
        /// position. It needs SetMouseStartRecordingPosition to have set the show flag. A NaN start
        /// point turns the flag off and stops the drawing.
        /// </summary>
        internal void ShowSelectionFromStartToCurrentMousePosition()
        {
            if (!_showselection) { return; }
            if (_view == null || _viewModel == null) { return; }
            HWindow halconcontrol = _viewModel.GetHalconWindow();
            if (halconcontrol == null) { return; }

            if (double.IsNaN(_mouseRow) || double.IsNaN(_mouseCol))
            {
                _showselection = false;
                return;
            }

            //rectangle coordinates
            double row_down_limit = _mouseRow <= _viewModel.MouseRow ? _mouseRow : _viewModel.MouseRow;
            // Min and max of the two points make the box independent of drag direction. Example:
            // start (100,200) and current (50,300) give rows 50..100 and columns 200..300.
            double col_left_limit = _mouseCol <= _viewModel.MouseCol ? _mouseCol : _viewModel.MouseCol;
            double row_upper_limit = _mouseRow > _viewModel.MouseRow ? _mouseRow : _viewModel.MouseRow;
            double col_right_limit = _mouseCol > _viewModel.MouseCol ? _mouseCol : _viewModel.MouseCol;

            if (!double.IsNaN(row_down_limit) && !double.IsNaN(row_upper_limit)
                && !double.IsNaN(col_left_limit) && !double.IsNaN(col_right_limit))
            {
                HObject mouseRectangle;
                if (_selectionshapeIsRectangle)
                {
                    HOperatorSet.GenRectangle1(out mouseRectangle, row_down_limit, col_left_limit, row_upper_limit, col_right_limit);
                }
                else
                {
                    //gen ellipse
                    double radiusRows = (row_upper_limit - row_down_limit) / 2;
                    double radiusCols = (col_right_limit - col_left_limit) / 2;
                    // The ellipse fills the same box. In the example, row radius 25 and column
                    // radius 50 give centre (75,250). Phi of π/2 turns the first radius along the
                    // rows.
                    HOperatorSet.GenEllipse(out mouseRectangle, row_down_limit + radiusRows, col_left_limit + radiusCols, Math.PI / 2, radiusRows, radiusCols);
                }
                // The previous selection is filled black to cover it before the new outline is
                // drawn.
                if (!IsRegionEmpty(_displayArea))
                {
                    // remove old selection
                    HOperatorSet.SetDraw(halconcontrol, "fill");
                    HOperatorSet.SetColor(halconcontrol, "black");
                    HOperatorSet.DispObj(_displayArea, halconcontrol);
                    HOperatorSet.SetDraw(halconcontrol, "margin");
                    HOperatorSet.SetColor(halconcontrol, _selectedcolor.ToString());
                }
                if (!IsRegionEmpty(mouseRectangle))
                {
                    // When the image is shown, the kept area is the processed image reduced to the
                    // shape; otherwise it is only the shape.
                    if (_viewModel.ShowImage && _processedImage != null && !IsRegionEmpty(_processedImage))
                    {
                        HOperatorSet.ReduceDomain(_processedImage, mouseRectangle, out _displayArea);
                    }
                    else
                    {
                        _displayArea = new HObject(mouseRectangle);
                    }
                    HOperatorSet.DispObj(mouseRectangle, halconcontrol);
                    mouseRectangle?.Dispose();
                }
                ShowCroshair();
            }
        }

        /// <summary>
        /// Documentation is on when there is no view model or the view model Document flag is set.
        /// </summary>
        private bool IsDocumentationRequired()
        {
            return _viewModel == null || _viewModel.Document;
        }

        /// <summary>
        /// With a live window, draws on screen and then documents at full resolution in a separate
        /// buffer. Without one, draws and documents in an off-screen buffer of image size. Unknown
        /// sizes default to 640x480, and the buffer is always closed in finally.
        /// </summary>
        public void Redraw(ENShowStates showState, ImageProcessingProgram program = null)
        {
            HWindow halconcontrol = _viewModel?.GetHalconWindow();
            if (halconcontrol != null)
            {
                Redraw(halconcontrol, showState);
                ShowCroshair();
                RedrawAndDocumentInFullResolution(program, showState);
            }
            else
            {
                if (_pixelwidth == null)
                {
                    _pixelwidth = 640;
                }
                if (_pixelheight == null)
                {
                    _pixelheight = 480;
                }
                if (_pixelwidth > 0 && _pixelheight > 0) // according to the image size not to the screen
                {
                    halconcontrol = new HWindow();
                    halconcontrol.OpenWindow(0, 0, (int)_pixelwidth, (int)_pixelheight, 0, "buffer", "Buffer Window");
                    try
                    {
                        Redraw(halconcontrol, showState);
                        Document(halconcontrol, program);
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex, false);
                    }
                    finally
                    {
                        halconcontrol.CloseWindow();
                        halconcontrol.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Repeats Document's guards so that no buffer window is opened when nothing would be
        /// saved. The buffer uses the image size, so the saved result does not depend on the
        /// on-screen window size.
        /// </summary>
        private void RedrawAndDocumentInFullResolution(ImageProcessingProgram program, ENShowStates showState)
        {
            if (!IsDocumentationRequired())
            {
                return;
            }
            if (_procData == null || program == null || program.ImageProcessingCommandList.Count==0)
            {
                return;
            }
            if (_pixelwidth > 0 && _pixelheight > 0) // according to the image size not to the screen
            {
                HWindow halconcontrol = new HWindow();
                halconcontrol.OpenWindow(0, 0, (int)_pixelwidth, (int)_pixelheight, 0, "buffer", "Buffer Window");
                try
                {
                    Redraw(halconcontrol, showState);
                    Document(halconcontrol, program);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
                finally
                {
                    halconcontrol.CloseWindow();
                    halconcontrol.Dispose();
                }
            }
        }
        /// <summary>
        /// Saves the drawn window as a bitmap with the source pixel size as metadata. It needs
        /// documentation on, processing data, a program with commands, an existing source file, an
        /// analysis and a non-empty result path from it.
        /// </summary>
        private void Document(HWindow halconWindow, ImageProcessingProgram program)
        {
            if (!IsDocumentationRequired())
            {
                return;
            }
            if (_procData == null || program == null || program.ImageProcessingCommandList.Count == 0)
            {
                return;
            }

            if (File.Exists(_imageFilePath))
            {
                // result display image for the maincontrol result output
                string resultImageFilePath = _analysis.GetDefaultResultFilePath(); 
                if (!string.IsNullOrEmpty(resultImageFilePath))
                {
                    // Pixel size is stored as invariant-culture text, so the decimal separator
                    // does not depend on the machine locale.
                    double pixelsize = UtilsBitmaps.GetBitmapPixelSize(_imageFilePath);
                    HOperatorSet.DumpWindowImage(out HalconDotNet.HObject resultImage, halconWindow);
                    Bitmap bitmapForStoragetoFile = HalconExecuteImageProcessing.HObject2Bitmap(resultImage);

                    Dictionary<string, string> metadata = new Dictionary<string, string>();
                    metadata.Add("WELRORA-PixelSize", pixelsize.ToString(CultureInfo.InvariantCulture));
                    UtilsBitmaps.SaveBitmapWithMetadata(bitmapForStoragetoFile, 
                        ImageProcessingProgram.GetDefaultResultFilePath(GetHalconPath()), metadata);
                    // Folder and archive names come from the current time, so each documentation
                    // run gets its own zip under the HALCON path.
                    string processname = HalconVersionIndependent.GetProcessnameFromDateTime(DateTime.Now);
                    string dirname = Path.Combine(_halconPath, processname);
                    // The task is not awaited, so exceptions in copying or zipping are not seen
                    // here. The folder is deleted only after the zip has been written.
                    var task = Task.Run(
                        () =>
                        {
                            string destinationimagepath = Path.Combine(dirname, Path.GetFileName(_imageFilePath));
                            Directory.CreateDirectory(dirname);
                            File.Copy(_imageFilePath, destinationimagepath);
                            if (File.Exists(resultImageFilePath)) 
                            {
                                File.Copy(resultImageFilePath, Path.Combine(dirname, Path.GetFileName(resultImageFilePath)));
                            }
                            program.SaveImageProcessingProgram(Path.Combine(dirname, string.Format("{0}.aoi.xml", processname)));
                            ZipFile.CreateFromDirectory(dirname, Path.Combine(_halconPath, string.Format("{0}.zip", processname)));
                            Directory.Delete(dirname, true);
                        });
                }
            }
        }

        /// <summary>
        /// Stores a rectangle from (r1,c1) to (r2,c2) and the processed image reduced to it in the
        /// view model. The old objects are disposed before they are replaced, and the local objects
        /// after they are copied. Nothing happens without a view, window or processed image.
        /// </summary>
        internal void SetMouseRegionAndArea(double r1, double c1, double r2, double c2)
        {
            if (_viewModel == null || _view == null)
            {
                return;
            }
            HWindow halconcontrol = _viewModel.GetHalconWindow();
            if (!IsRegionEmpty(_processedImage) && halconcontrol != null)
            {
                HObject mouseRectangle;
                HOperatorSet.GenRectangle1(out mouseRectangle, r1, c1, r2, c2);
                if (mouseRectangle != null)
                {
                    HObject localArea;
                    HOperatorSet.ReduceDomain(_processedImage, mouseRectangle, out localArea);
                    if (localArea != null)
                    {
                        (_viewModel.MouseArea as IDisposable)?.Dispose();
                        _viewModel.MouseArea = new HObject(localArea);
                        (_viewModel.MouseRegion as IDisposable)?.Dispose();
                        _viewModel.MouseRegion = new HObject(mouseRectangle);
                        localArea.Dispose();
                    }
                    mouseRectangle.Dispose();
                }
            }
        }
        #endregion call service methods from viewmodel

        #region halcon objects as function arguments

        /// <summary>
        /// Draws with whatever colour and draw mode the window currently has; empty regions are
        /// skipped.
        /// </summary>
        internal void ShowRegion(HWindow halconcontrol, HObject region)
        {
            if (!ImageProcessingData.IsRegionEmptyCheck(region))
            {
                HOperatorSet.DispObj(region, halconcontrol);
            }
        }

        public void ShowRegion(object region, ENColors color)
        {
            ShowRegion(region as HObject, color);
        }

        /// <summary>
        /// Requires a view model whenever a view is set, because the window is read from it after
        /// only the view is checked.
        /// </summary>
        public void ShowRegion(HObject region, ENColors color)
        {
            if (_view == null)
            {
                return;
            }
            HWindow halconcontrol = _viewModel.GetHalconWindow();
            if (halconcontrol == null)
            {
                return;
            }
            HOperatorSet.SetColor(halconcontrol, color.ToString()); // see difference between white and gray
            ShowRegion(halconcontrol, region);
        }

        /// <summary>
        /// With center set, the contour is moved by half the image height and width, so a contour
        /// built around (0,0) appears at the image centre. For 640x480 the shift is row 240, column
        /// 320.
        /// </summary>
        public void ShowContour(HXLDCont contour, bool center)
        {
            if (contour == null) { return; }
            if (_view == null) { return; }
            HWindow halconcontrol = _viewModel.GetHalconWindow();
            if (halconcontrol == null) { return; }
            if (center)
            {
                HHomMat2D geometric_transform = new HHomMat2D();
                ShowContour(halconcontrol, contour.AffineTransContourXld(geometric_transform.HomMat2dTranslate(_pixelheight / 2, _pixelwidth / 2)));
            }
            else
            {
                ShowContour(halconcontrol, contour);
            }
        }

        /// <summary>
        /// Fills the contour into a region and draws it in the line colour of the processing data,
        /// or red without it. The colour is then reset to white for later drawing.
        /// </summary>
        private void ShowContour(HWindow halconcontrol, HXLDCont contour)
        {
            if (halconcontrol == null || contour == null)
            {
                return;
            }
            HObject region;
            HOperatorSet.GenRegionContourXld(contour, out region, "filled");
            if(_procData!=null)
            {
                HOperatorSet.SetColor(halconcontrol, _procData.LineColor.ToString());
            }
            else
            {
                HOperatorSet.SetColor(halconcontrol, "red");
            }
            ShowRegion(halconcontrol, region);
            HOperatorSet.SetColor(halconcontrol, "white");
            region.Dispose();
        }

        #endregion halcon objects as function arguments

        #region local help methods

        private bool IsRegionEmpty(HObject region)
        {
            return ImageProcessingData.IsRegionEmptyCheck(region);
        }

        /// <summary>
        /// Draws green lines through the image centre across the full height and width. For 640x480
        /// these are column 320 and row 240. Afterwards the white colour and margin mode expected
        /// by the other drawing code are restored.
        /// </summary>
        private void ShowCroshair()
        {
            if (_view == null) { return; }
            HWindow halconcontrol = _viewModel.GetHalconWindow();
            if (halconcontrol == null) { return; }

            // annoying croshair
            if (_displayImage == null) { return; }
            try
            {
                HOperatorSet.SetDraw(halconcontrol, "fill");
                HOperatorSet.SetColor(halconcontrol, "green");
                HObject mouseCrossHair1;
                HOperatorSet.GenRegionLine(out mouseCrossHair1, 0, _pixelwidth / 2, _pixelheight, _pixelwidth / 2);
                HObject mouseCrossHair2;
                HOperatorSet.GenRegionLine(out mouseCrossHair2, _pixelheight / 2, 0, _pixelheight / 2, _pixelwidth);
                if (!IsRegionEmpty(mouseCrossHair1) && !IsRegionEmpty(mouseCrossHair2))
                {
                    HOperatorSet.DispObj(mouseCrossHair1, halconcontrol);
                    HOperatorSet.DispObj(mouseCrossHair2, halconcontrol);
                    mouseCrossHair1?.Dispose();
                    mouseCrossHair2?.Dispose();
                }
                HOperatorSet.SetColor(halconcontrol, "white");
                HOperatorSet.SetDraw(halconcontrol, "margin");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Loads the image on first use; it can still return null if the file does not exist.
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
        /// Takes the current mouse position as the selection start and turns the live selection on.
        /// The previous selection area is forgotten, so it is not erased.
        /// </summary>
        public void SetMouseStartRecordingPosition()
        { 
            _mouseRow = _viewModel.MouseRow;
            _mouseCol = _viewModel.MouseCol;
            _showselection = true;
            _displayArea = null;
        }

        /// <summary>
        /// The NaN start point also makes ShowSelectionFromStartToCurrentMousePosition stop if it
        /// is called anyway.
        /// </summary>
        public void ClearMouseStartRecordingPosition()
        {
            _showselection = false;
            _mouseRow = double.NaN;
            _mouseCol = double.NaN;
            _displayArea = null;
        }

        public void GetMouseStartRecordingPosition(out double row, out double col)
        {
            row = _mouseRow;
            col = _mouseCol;
        }
        #endregion local help methods 

        #endregion Instance Methods

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes a second call do nothing. When disposing, all images and the
        /// processing data are disposed, so the service owns the processing data it was given.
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

        #endregion IDisposable

        #region IViewAreaDrawService

        /// <summary>
        /// The explicit interface members pass straight to the inherited implementations.
        /// </summary>
        string IViewAreaDrawService.GetImageFilePath()
        {
            return base.GetImageFilePath();
        }

        string IViewAreaDrawService.GetHalconPath()
        {
            return base.GetHalconPath();
        }

        void IViewAreaDrawService.SetColor(ENColors color)
        {
            base.SetColor(color);
        }

        void IViewAreaDrawService.GetResults(out double xMid, out double yMid, out double angle)
        {
            base.GetResults(out xMid, out yMid, out angle);
        }

        #endregion IViewAreaDrawService
    }
}
