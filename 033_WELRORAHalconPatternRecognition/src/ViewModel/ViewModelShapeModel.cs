/*
 * View model behind a HALCON shape-model teaching screen in WPF. It wraps a ShapeModel and shows
 * its teach angle and scale values as culture-formatted strings. Image loading, region drawing and
 * redraws go to a HalconViewAreaDrawService, which it ties to the view area view and its view
 * model. A mouse press and release, reported as TriggerDown/TriggerUp property changes on the view
 * area view model, adds a rectangle or ellipse to the Selection region. Teaching then uses either
 * the loaded image reduced to that selection or the selection alone, and Message, MessageColor and
 * VisibleIfShapeModelAvailable report whether a model exists afterwards.
 */
using System.Windows;
using System.Windows.Media;
using HalconDotNet;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Halcon.PatternRecognition.Services;
using WELRORA.Halcon.PatternRecognition.Views;
using System;

namespace WELRORA.Halcon.PatternRecognition.ViewModel
{
    public class ViewModelShapeModel : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Draw service that every image action goes through; the constructor and the two view area
        /// setters hand it the current view and view model, so it draws into whichever pair is
        /// assigned last.
        /// </summary>
        private HalconViewAreaDrawService _halconViewAreaDrawService = new HalconViewAreaDrawService();

        /// <summary>
        /// Single flag backing both DrawRectangle and DrawCircle, so the two always read as
        /// opposites; true makes a mouse drag add a rectangle, false an ellipse.
        /// </summary>
        private bool _drawRectangle = true;

        private string _message;
        public bool DrawRectangle
        {
            get { return _drawRectangle; }
            set
            {
                if (_drawRectangle != value)
                {
                    _drawRectangle = value;
                    OnPropertyChanged("DrawRectangle");
                }
            }
        }

        public bool DrawCircle
        {
            get { return !_drawRectangle; }
            set
            {
                // DrawCircle reads as !_drawRectangle, so the new value differs from the current
                // one exactly when value equals _drawRectangle; e.g. flag true and value true
                // means DrawCircle goes from false to true and the flag becomes false.
                if (_drawRectangle == value) {
                    _drawRectangle = !value;
                    OnPropertyChanged("DrawCircle");
                }

            }
        }

        /// <summary>
        /// Holds the teach parameters and the taught model; every member that uses it checks it for
        /// null first.
        /// </summary>
        public ShapeModel ShapeModelCommand { get; set; }

        private SolidColorBrush _messageColor = Brushes.DarkGreen;
        public SolidColorBrush MessageColor
        {
            get { return _messageColor; }
            set
            {
                if (_messageColor != value)
                {
                    _messageColor = value;
                    OnPropertyChanged("MessageColor");
                }
            }
        }

        private ENColors _selectedColor = ENColors.red;
        public ENColors SelectedColor 
        {
            get { return _selectedColor; }
            set 
            { 
                if(_selectedColor != value)
                {
                    _selectedColor = value;
                    OnPropertyChanged("SelectedColor");
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Angle shown in the user's preferred unit and culture via FormatterAngleToUserPreference;
        /// the setter converts the text back to a double and drops the input when no
        /// ShapeModelCommand is set.
        /// </summary>
        public string FormattedTeachAngleStart
        {
            get
            {
                var converter = new WELRORA.UtilsManaged.FormatterAngleToUserPreference();
                return (string)converter.Convert((ShapeModelCommand?.TeachAngleStart), typeof(string), null, WELRORA.UtilsManaged.UnitAnglePreset.Culture);
            }
            set
            {
                WELRORA.UtilsManaged.FormatterAngleToUserPreference converter = new UtilsManaged.FormatterAngleToUserPreference();
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachAngleStart = (double)converter.ConvertBack(value, typeof(double), null, UnitAnglePreset.Culture);
                }
            }
        }

        public string FormattedTeachAngleExtend
        {
            get
            {
                var converter = new WELRORA.UtilsManaged.FormatterAngleToUserPreference();
                return (string)converter.Convert((ShapeModelCommand?.TeachAngleExtend), typeof(string), null, WELRORA.UtilsManaged.UnitAnglePreset.Culture);
            }
            set
            {
                WELRORA.UtilsManaged.FormatterAngleToUserPreference converter = new UtilsManaged.FormatterAngleToUserPreference();
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachAngleExtend = (double)converter.ConvertBack(value, typeof(double), null, WELRORA.UtilsManaged.UnitAnglePreset.Culture);
                }
            }
        }

        

        /// <summary>
        /// Scale shown with the "{0:N3}" format, three decimals in the UnitAnglePreset culture;
        /// e.g. 0.9 reads "0.900" where the decimal separator is a dot. Null is returned when no
        /// model is set, and the setter ignores input then.
        /// </summary>
        public string FormattedMinScale
        {
            get
            {
                if (ShapeModelCommand != null)
                {
                    return WELRORA.UtilsManaged.FormattingConverterHelper.Convert(ShapeModelCommand.TeachMinScale, typeof(string), "{0:N3}", WELRORA.UtilsManaged.UnitAnglePreset.Culture);
                }
                else
                {
                    return null;
                }

            }
            set
            {
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachMinScale = (double)FormattingConverterHelper.ConvertBack(value, typeof(double), "{0:N3}", UnitAnglePreset.Culture);
                }
            }
        }

        public string FormattedMaxScale
        {
            get
            {
                if (ShapeModelCommand != null)
                {
                    return WELRORA.UtilsManaged.FormattingConverterHelper.Convert(ShapeModelCommand.TeachMaxScale, typeof(string), "{0:N3}", WELRORA.UtilsManaged.UnitAnglePreset.Culture);
                }
                else
                {
                    return null;
                }

            }
            set
            {
                if (ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachMaxScale = (double)FormattingConverterHelper.ConvertBack(value, typeof(double), "{0:N3}", UnitAnglePreset.Culture);
                }
            }
        }

        public string AngleUnit
        {
            get { return WELRORA.UtilsManaged.UnitAnglePreset.Unit; }
        }

        public string AngleUnitInBrackets
        {
            get { return WELRORA.UtilsManaged.UnitAnglePreset.UnitInBrackets; }
        }

        /// <summary>
        /// Both choice lists are built fresh from the enum values on each read, to serve as item
        /// sources for selectors.
        /// </summary>
        public Array MetricChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENMetric));
            }
        }

        public Array ColorChoices
        {
            get
            {
                return Enum.GetValues(typeof(ENColors));
            }
        }

        /// <summary>
        /// Computed on each read and not stored, so it raises no change by itself; every action
        /// that may change TeachedShapeModel raises "VisibleIfShapeModelAvailable" explicitly.
        /// </summary>
        public Visibility VisibleIfShapeModelAvailable
        {
            get
            {
                if(ShapeModelCommand != null && ShapeModelCommand.TeachedShapeModel != null)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Region built up from the drawn shapes since the last clear; null means nothing is drawn,
        /// and TeachFromRegion does nothing then.
        /// </summary>
        public HObject Selection { get; set; }

        private ViewModelUserControlHalconViewArea _halconViewAreaViewModel = new ViewModelUserControlHalconViewArea();
        public ViewModelUserControlHalconViewArea HalconViewAreaViewModel 
        {
            get { return _halconViewAreaViewModel; } 
            // A null assignment is ignored; otherwise the draw service is rewired before listeners
            // are notified.
            set
            {
                if(value != null)
                {
                    _halconViewAreaViewModel = value;
                    _halconViewAreaDrawService.SetViewModel(value);
                    OnPropertyChanged("HalconViewAreaViewModel");
                }

            }
        }

        private ViewUserControlHalconViewArea _halconViewArea = new ViewUserControlHalconViewArea();
        public ViewUserControlHalconViewArea HalconViewArea
        {
            get { return _halconViewArea; }
            set
            {
                if (value != null)
                {
                    _halconViewArea = value;
                    _halconViewAreaDrawService.SetView(value);
                    OnPropertyChanged("HalconViewArea");
                }

            }
        }

        /// <summary>
        /// The PropertyChanged handler is attached to the view model instance created with the
        /// field, which is how mouse presses and releases reach MonitorMousePositionAndBrightness.
        /// </summary>
        public ViewModelShapeModel(ShapeModel shapemodel)
        {
            ShapeModelCommand = shapemodel;

            _halconViewAreaViewModel.PropertyChanged += (s, e) =>
            {
                MonitorMousePositionAndBrightness(e.PropertyName);
            };

            // The service must know the view and view model before ShowImage runs below.
            _halconViewAreaDrawService.SetView(HalconViewArea);
            _halconViewAreaDrawService.SetViewModel(HalconViewAreaViewModel);

            if(ShapeModelCommand != null)
            {
                // When no image path has been taught yet, a fixed default path is written back
                // into the model, so it is stored with the other teach data.
                if(string.IsNullOrEmpty(ShapeModelCommand.TeachedImagePath))
                {
                    ShapeModelCommand.TeachedImagePath = "C:\\Users\\Public\\Documents\\WELRORA\\CondorSigma\\Halcon\\halcon.png";
                }
                HalconViewAreaViewModel.ImageFilePath = ShapeModelCommand.TeachedImagePath;
                ShowImage();
            } 
        }

        public void ImportShapeModelFileBrowser()
        {
            // A cancelled dialog gives an empty path and nothing happens; otherwise the message
            // depends only on whether ShapeModelCommand already holds a TeachedShapeModel.
            if (!string.IsNullOrEmpty(Utils.GetFilePathDialog("Image Process files (*.aoi.xml)", "*.aoi.xml", true)))
            {
                if (ShapeModelCommand != null && ShapeModelCommand.TeachedShapeModel != null)
                {
                    MessageColor = Brushes.DarkGreen;
                    Message = "Shapemodel has been imported.";
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
                else
                {
                    MessageColor = Brushes.DarkRed;
                    Message = "Shapemodel could not be imported. No shape model found in the file.";
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
            }
        }

        public void ImageBrowser()
        {
            string imagePath = Utils.GetFilePathDialog("Images (.png)|*.png", "*.png", true);
            // A cancelled dialog leaves everything unchanged. The chosen path is stored in the
            // model, so the constructor loads the same image next time.
            if (!string.IsNullOrEmpty(imagePath) && HalconViewAreaViewModel != null)
            {
                if(ShapeModelCommand != null)
                {
                    ShapeModelCommand.TeachedImagePath = imagePath;
                }
                HalconViewAreaViewModel.ImageFilePath = imagePath; 
                ShowImage();
            }
        }

        /// <summary>
        /// The dialog gets this instance as DataContext, so its edits go into the same properties;
        /// ShowDialog blocks until it is closed.
        /// </summary>
        public void AdvancedTeachSettings(Window parent)
        {
            ViewWindowAdvancedTeachSettings viewWindowAdvancedTeachSettings = new ViewWindowAdvancedTeachSettings();
            viewWindowAdvancedTeachSettings.DataContext = this;
            viewWindowAdvancedTeachSettings.Owner = parent;
            viewWindowAdvancedTeachSettings.ShowDialog();
        }

        public void TeachFromImage()
        {
            // With a selection, ReduceDomain limits the image to that region and the local
            // variable then refers to the reduced image, so teaching looks only inside the drawn
            // shapes.
            HObject loadedImage = _halconViewAreaDrawService.GetLoadedImage();
            if (Selection != null)
            {
                HOperatorSet.ReduceDomain(loadedImage, Selection, out loadedImage);
            }
            if (ShapeModelCommand != null && loadedImage != null)
            {
                HalconExecuteImageProcessing.TeachShapeModel(loadedImage, ShapeModelCommand);
                // Success is judged only by whether TeachHalconExecuteImageProcessing left a
                // TeachedShapeModel on the model.
                if(ShapeModelCommand.TeachedShapeModel != null)
                {
                    Message = "Shape model from image has been taught succesfully.";
                    MessageColor = Brushes.Green;
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
                else
                {
                    Message = "Error while teaching shape model from image.";
                    MessageColor = Brushes.Red;
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
                
            }
        }

        public void TeachFromRegion()
        {
            // Teaches from the drawn region's shape alone; no image is used.
            if (ShapeModelCommand != null && Selection != null)
            {
                HalconExecuteImageProcessing.TeachShapeModelfromRegion(Selection, ShapeModelCommand);
                if (ShapeModelCommand.TeachedShapeModel != null)
                {

                    Message = "Shape model from region has been taught succesfully.";
                    MessageColor = Brushes.Green;
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }
                else
                {
                    Message = "Error while teaching shape model from region.";
                    MessageColor = Brushes.Red;
                    OnPropertyChanged("VisibleIfShapeModelAvailable");
                }

            }
        }

        public void ClearSelectionAndRedraw()
        {
            // Clearing Selection makes the next drag start a new region instead of adding to the
            // old one.
            if(Selection != null)
            {
                Selection = null;
            }

            _halconViewAreaDrawService.Redraw();
        }

        public void ShowShapeModel()
        {
            if(ShapeModelCommand != null)
            {
                
                // Nothing is shown when the model yields no contour.
                HXLDCont loadedContourFromShapeModel = HalconExecuteImageProcessing.ShapeModelToContour(ShapeModelCommand);
                if(loadedContourFromShapeModel != null)
                {
                    _halconViewAreaDrawService.ShowContour(loadedContourFromShapeModel, true);
                }
            }
        }

        /// <summary>
        /// Callers set HalconViewAreaViewModel.ImageFilePath before this; processing data is reset
        /// to null before the redraw.
        /// </summary>
        public void ShowImage()
        {
            _halconViewAreaDrawService.PrepareImage();
            _halconViewAreaDrawService.SetProcessingData(null);
            _halconViewAreaDrawService.Redraw();
        }

        /// <summary>
        /// Writes the loaded image into the model as HALCON-serialized bytes; does nothing when
        /// there is no model or no loaded image.
        /// </summary>
        public void StoreTeachImage()
        {
            if (ShapeModelCommand != null)
            {
                HObject loadedImage = _halconViewAreaDrawService.GetLoadedImage();
                if(loadedImage != null)
                {
                    using(System.IO.MemoryStream stream = new System.IO.MemoryStream())
                    {
                        loadedImage.Serialize(stream);
                        ShapeModelCommand.TeachImage = stream.ToArray();
                    }
                    
                }
            }
        }

        /// <summary>
        /// Setting TriggerDown or TriggerUp back to false below raises PropertyChanged again and
        /// re-enters this method; the checks on the flag values make that second call do nothing.
        /// </summary>
        private void MonitorMousePositionAndBrightness(string propName)
        {
            if (propName == "TriggerDown")
            {
                _halconViewAreaDrawService.SetColor(SelectedColor);
                if (HalconViewAreaViewModel.TriggerDown)
                {
                    // Records where the press happened; the release branch reads it back as the
                    // drag's start corner.
                    _halconViewAreaDrawService.SetMouseStartRecordingPosition();

                    HalconViewAreaViewModel.TriggerDown = false;
                }
            }
            else if (propName == "TriggerUp")
            {
                if (HalconViewAreaViewModel.TriggerUp)
                {
                    _halconViewAreaDrawService.SetColor(SelectedColor);
                    double startPositionRow;
                    double startPositionCol;
                    _halconViewAreaDrawService.GetMouseStartRecordingPosition(out startPositionRow, out startPositionCol);
                    // Clearing the start position makes a stray release without a new press fail
                    // the NaN check below.
                    _halconViewAreaDrawService.ClearMouseStartRecordingPosition();
                    HalconViewAreaViewModel.TriggerUp = false;

                    // NaN in the start or current position means no usable press or pointer
                    // position, and no shape is added.
                    if (!double.IsNaN(startPositionRow) && !double.IsNaN(startPositionCol) &&
                        !double.IsNaN(HalconViewAreaViewModel.MouseConRow) && !double.IsNaN(HalconViewAreaViewModel.MouseConCol))
                    {
                        // Corners are sorted so R1/C1 is the top-left and R2/C2 the bottom-right
                        // whatever the drag direction; e.g. press at (50,80) and release at
                        // (20,120) give R1=20, C1=80, R2=50, C2=120.
                        double rectR1 = (startPositionRow <= HalconViewAreaViewModel.MouseConRow) ? startPositionRow : HalconViewAreaViewModel.MouseConRow;
                        double rectC1 = (startPositionCol <= HalconViewAreaViewModel.MouseConCol) ? startPositionCol : HalconViewAreaViewModel.MouseConCol;
                        double rectR2 = (startPositionRow > HalconViewAreaViewModel.MouseConRow) ? startPositionRow : HalconViewAreaViewModel.MouseConRow;
                        double rectC2 = (startPositionCol > HalconViewAreaViewModel.MouseConCol) ? startPositionCol : HalconViewAreaViewModel.MouseConCol;

                        HObject rectangle = null;
                        HOperatorSet.GenRectangle1(out rectangle, rectR1, rectC1, rectR2, rectC2);

                        if (!DrawRectangle)
                        {
                            // The ellipse fills the dragged box: centre from AreaCenter, phi 0,
                            // radii half the width and half the height; e.g. a 40 by 30 box gives
                            // radii 20 and 15. A box with zero width or height keeps the
                            // rectangle.
                            double helpFactorX = rectC2 - rectC1;
                            double helpFactorY = rectR2 - rectR1;

                            if (helpFactorX > 0 && helpFactorY > 0)
                            {
                                HTuple rectArea, rectCenterRow, rectCenterCol;
                                HOperatorSet.AreaCenter(rectangle, out rectArea, out rectCenterRow, out rectCenterCol);
                                HOperatorSet.GenEllipse(out rectangle, rectCenterRow, rectCenterCol, 0, helpFactorX / 2, helpFactorY / 2);
                            }
                        }
                        
                        if (rectangle != null)
                        {
                            // The first shape becomes the selection; later shapes are merged with
                            // Union2, so several drags form one region.
                            if(Selection == null)
                            {
                                Selection = rectangle;
                            }
                            else
                            {
                                HOperatorSet.Union2(Selection, rectangle, out rectangle);
                                Selection = rectangle;
                            }
                            // Redraw runs before ShowRegion, so the region is drawn last, in the
                            // selected color, over the redrawn view.
                            _halconViewAreaDrawService.Redraw();
                            _halconViewAreaDrawService.ShowRegion(rectangle, SelectedColor);
                        }
                    }
                }
            }
        }
    }
}
