/*
 * Holds the state of one AOI sample overview: the picture with its size and pixel size, the zoom,
 * and the display settings that each ViewModelAOIMeasurement reads through
 * IContainAOIOverviewInformation and watches through PropertyChanged. Most display settings and
 * the zoom factor are static fields, so every instance in the process shares them. The
 * PropertyChanged event, however, is raised only by the instance whose setter ran. The picture
 * constructor reads the image dimensions, and the second constructor then adds one view model per
 * measurement. GetChangedMeasurements writes edited percentages back into their measurements, and
 * SaveControlAsImage combines a screen capture of the view with the picture.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.IO;
using WELRORA.CondorSigma;
using System.Windows;
using System.Windows.Media;
using WELRORA.SharedClasses.AOIOverView.Views;
using System;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses.AOIOverView.ViewModels
{
    public class ViewModelAOIOverView : SimpleINotifyPropertyChangedImplementation, IContainAOIOverviewInformation
    {
        /// <summary>
        /// Set only in LoadMeasurements. When only a picture is given, TitleString shows no method
        /// name and GetChangedMeasurements returns null.
        /// </summary>
        private IMethod _method;
        private int _sampleNr;
        private string _picturePath;

        public string PicturePath
        {
            get { return _picturePath; }
            set
            {
                if (_picturePath != value)
                {
                    _picturePath = value;
                    OnPropertyChanged("PicturePath");
                }
            }
        }
        
        /// <summary>
        /// Filled on first read with every public static property of Brushes, keyed by property
        /// name such as "Red". It is shared by all instances.
        /// </summary>
        private static readonly Dictionary<string, Brush> _availableBrushes = new Dictionary<string, Brush>();
        public Dictionary<string, Brush> AvailableBrushes
        {
            get
            {
                if (_availableBrushes.Count == 0)
                {
                    PropertyInfo[] properties = typeof(System.Windows.Media.Brushes).GetProperties(BindingFlags.Static | BindingFlags.Public);
                    foreach (PropertyInfo pi in properties)
                    {
                        // Looks the property up again by name, which returns the same property
                        // that pi holds.
                        Brush b = (System.Windows.Media.Brush)typeof(System.Windows.Media.Brushes).GetProperty(pi.Name).GetValue(null, null);
                        if (b != null) _availableBrushes.Add(pi.Name, b);
                    }
                }
                return _availableBrushes;
            }
        }

        private static readonly Dictionary<string, FontWeight> _availableFontWeights = new Dictionary<string, FontWeight>();
        public Dictionary<string, FontWeight> AvailableFontWeights
        {
            get
            {
                if (_availableFontWeights.Count == 0)
                {
                    // Filled lazily in the same way as the brushes, with every public static
                    // FontWeights property keyed by name.
                    PropertyInfo[] properties = typeof(FontWeights).GetProperties(BindingFlags.Static | BindingFlags.Public);
                    foreach (PropertyInfo pi in properties)
                    {
                        FontWeight fw = (FontWeight)typeof(FontWeights).GetProperty(pi.Name).GetValue(null, null);
                        _availableFontWeights.Add(pi.Name, fw);
                    }
                }
                return _availableFontWeights;
            }
        }

        /// <summary>
        /// Static, so a font weight chosen in one overview carries over to overviews opened later
        /// in the same process.
        /// </summary>
        private static FontWeight _fontWeight = FontWeights.Normal;
        public FontWeight UsedFontWeight
        {
            get { return _fontWeight; }
            set
            {
                if (_fontWeight != value)
                {
                    _fontWeight = value;
                    OnPropertyChanged("UsedFontWeight");
                }
            }
        }

        private static double _fontSize = 10;
        public double FontSize
        {
            get { return _fontSize; }
            set
            {
                if (_fontSize != value)
                {
                    _fontSize = value;
                    OnPropertyChanged("FontSize");
                }
            }
        }

        /// <summary>
        /// Measurement and result view models listen for this property name to refresh their
        /// borders; the default is green.
        /// </summary>
        private static System.Windows.Media.Brush _borderBrushPassColor = System.Windows.Media.Brushes.Green;
        public System.Windows.Media.Brush BorderBrushPassColor
        {
            get { return _borderBrushPassColor; }
            set
            {
                if (_borderBrushPassColor != value)
                {
                    _borderBrushPassColor = value;
                    OnPropertyChanged("BorderBrushPassColor");
                }
            }
        }

        private static System.Windows.Media.Brush _borderBrushFailColor = System.Windows.Media.Brushes.Red;
        public System.Windows.Media.Brush BorderBrushFailColor
        {
            get { return _borderBrushFailColor; }
            set
            {
                if (_borderBrushFailColor != value)
                {
                    _borderBrushFailColor = value;
                    OnPropertyChanged("BorderBrushFailColor");
                }
            }
        }

        private static System.Windows.Media.Brush _fontBrushColor = System.Windows.Media.Brushes.White;
        public System.Windows.Media.Brush FontBrushColor
        {
            get { return _fontBrushColor; }
            set
            {
                if (_fontBrushColor != value)
                {
                    _fontBrushColor = value;
                    OnPropertyChanged("FontBrushColor");
                }
            }
        }

        private static bool _showAOIMeasurementResults = true;
        public bool ShowAOIMeasurementResults
        {
            get { return _showAOIMeasurementResults; }
            set
            {
                if (_showAOIMeasurementResults != value)
                {
                    _showAOIMeasurementResults = value;
                    OnPropertyChanged("ShowAOIMeasurementResults");
                }
            }
        }

        /// <summary>
        /// Created on first read as five uniform thicknesses from 1 to 5.
        /// </summary>
        private static List<System.Windows.Thickness> _availableBorderThicknesses = null;
        public List<System.Windows.Thickness> AvailableBorderThicknesses
        {
            get
            {
                if (_availableBorderThicknesses == null)
                {
                    _availableBorderThicknesses = new List<Thickness>(5) { new Thickness(1d), new Thickness(2d), new Thickness(3d), new Thickness(4d), new Thickness(5d) };
                }
                return _availableBorderThicknesses;
            }
        }

        private static System.Windows.Thickness _borderThickNess = new Thickness(2);
        public System.Windows.Thickness BorderThickness
        {
            get { return _borderThickNess; }
            set
            {
                // Thickness is a struct, so the comparison uses value equality.
                if (!_borderThickNess.Equals(value))
                {
                    _borderThickNess = value;
                    OnPropertyChanged("BorderThickness");
                }
            }
        }

        /// <summary>
        /// Each measurement view model multiplies its measurement size by this factor and
        /// recomputes when this property is announced. For example, 1.5 draws a 20-pixel-wide area
        /// as 30.
        /// </summary>
        private static double _sizeFactor = 1.0;
        public double SizeFactor
        {
            get { return _sizeFactor; }
            set
            {
                if (_sizeFactor != value)
                {
                    _sizeFactor = value;
                    OnPropertyChanged("SizeFactor");
                }
            }
        }

        /// <summary>
        /// Pixel count from the picture's first frame; it stays 0 when no picture file was found.
        /// </summary>
        private double _imageWidth;
        public double ImageWidth
        {
            get { return _imageWidth; }
            set
            {
                if (_imageWidth != value)
                {
                    _imageWidth = value;
                    OnPropertyChanged("ImageWidth");
                }
            }
        }

        private double _imageHeight;
        public double ImageHeight
        {
            get { return _imageHeight; }
            set
            {
                if (_imageHeight != value)
                {
                    _imageHeight = value;
                    OnPropertyChanged("ImageHeight");
                }
            }
        }

        /// <summary>
        /// Taken from UtilsBitmaps for the picture file and passed to SaveCompositeImage when
        /// combining images.
        /// </summary>
        private double _pixelSize;
        public double PixelSize
        {
            get { return _pixelSize; }
            set
            {
                if (_pixelSize != value)
                {
                    _pixelSize = value;
                    OnPropertyChanged("PixelSize");
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances. A change also announces the zoomed sizes and the
        /// percentage text, because all three are derived from it.
        /// </summary>
        private static double _zoomFactor = 1.0;
        public double ZoomFactor
        {
            get { return _zoomFactor; }
            set
            {
                if (_zoomFactor != value)
                {
                    _zoomFactor = value;
                    OnPropertyChanged("ZoomFactor");
                    OnPropertyChanged("ZoomedWidth");
                    OnPropertyChanged("ZoomedHeight");
                    OnPropertyChanged("ZoomPercentageText");
                }
            }
        }

        public string ZoomPercentageText
        {
            get
            {
                FormatterPercentageToUserPreference fppup = new FormatterPercentageToUserPreference();
                // The factor is shown as a percentage, e.g. 0.25 is formatted as 25 with the
                // user's percentage preferences and unit.
                return string.Format(WELRORA.SharedClasses.Resources.AOI_Sample_Overview_ZoomPercentage, fppup.Convert(100 * ZoomFactor, typeof(string), null, UnitPercentagePreset.Culture), UnitPercentagePreset.UnitInBrackets);
            }
        }

        public double ZoomedWidth
        {
            get
            {
                // For example, zoom 0.5 on a 2048-pixel-wide image gives 1024.
                return _zoomFactor * ImageWidth;
            }
        }

        public double ZoomedHeight
        {
            get
            {
                return _zoomFactor * ImageHeight;
            }
        }

        public string TitleString
        {
            get
            {
                // Shows sample number 0 and no method name when no measurements were loaded.
                return string.Format(WELRORA.SharedClasses.Resources.AOI_Sample_Overview, _sampleNr, _method?.Name);
            }
        }

        private static bool _showRotation = false;
        public bool ShowRotation
        {
            get { return _showRotation; }
            set
            {
                if (_showRotation != value)
                {
                    _showRotation = value;
                    OnPropertyChanged("ShowRotation");
                }
            }
        }

        public List<ViewModelAOIMeasurement> ViewModelAOIMeasurements { get; } = new List<ViewModelAOIMeasurement>();
        
        /// <summary>
        /// Per instance, unlike the zoom itself. Zoom100Percent stores the current zoom here and
        /// RestoreZoomFactor returns to it. Before the first Zoom100Percent it is 1.0. From zoom 2,
        /// one call stores 2, but a second call stores 1, so Restore then gives 1.
        /// </summary>
        private double oldzoomfactor = 1.0;

        public ViewModelAOIOverView(string picturePath)
        {
            // A null or missing file leaves PicturePath null and all sizes at 0;
            // SaveControlAsImage then does nothing.
            if (picturePath != null && File.Exists(picturePath))
            {
                PicturePath = picturePath;
                GetImageSizeFromFileName(picturePath, out double width, out double height, out double pixelsize);
                ImageWidth = width;
                ImageHeight = height;
                PixelSize = pixelsize;
            }
        }

        /// <summary>
        /// Chaining runs the picture constructor first, so the image sizes are set before the
        /// measurements are built.
        /// </summary>
        public ViewModelAOIOverView(List<IMeasurementAOI> measurements, IMethodAOI method, User user, string picturePath) : this(picturePath)
        {
            LoadMeasurements(measurements, method, user);
        }

        /// <summary>
        /// Returns null unless the method is an AOI method with Percentage set; otherwise it
        /// returns a list that may be empty. Each changed measurement gets the edited value through
        /// UpdatePercentage before it is added to the list.
        /// </summary>
        public List<IMeasurementAOI> GetChangedMeasurements()
        {
            List<IMeasurementAOI> changedMeasurements = null;

            // The pattern test also fails when _method is null, so a picture-only overview returns
            // null.
            if (!(_method is IMethodAOI ma) || !ma.Percentage)
            {
                return changedMeasurements;
            }

            changedMeasurements = new List<IMeasurementAOI>();

            foreach (ViewModelAOIMeasurement v in ViewModelAOIMeasurements)
            {
                bool changed = v.ChangedPercentage();
                if (changed)
                {
                    IMeasurementAOI aoiM = v.GetMeasurementAOI();
                    var p = v.AOIMeasurementResults.FirstOrDefault(a => a.ResultType == TestResultType.Percentage);
                    if (aoiM != null && p != null)
                    {
                        aoiM.UpdatePercentage(p.Value);
                        changedMeasurements.Add(aoiM);
                    }
                }
            }

            return changedMeasurements;
        }

        /// <summary>
        /// A null or empty list, or a null method, leaves the earlier state untouched. The sample
        /// number is taken from the first measurement only.
        /// </summary>
        private void LoadMeasurements(List<IMeasurementAOI> measurements, IMethodAOI method, User user)
        {
            if (measurements == null || method == null || measurements.Count <= 0)
                return;

            _method = method;

            IMeasurementAOI m = measurements.FirstOrDefault();
            _sampleNr = m.SampleNr;

            ViewModelAOIMeasurements.Clear();
            foreach (IMeasurementAOI x in measurements)
            {
                // Passing this instance gives every measurement access to the shared display
                // settings and their change notifications.
                ViewModelAOIMeasurement viewModelAOIMeasurements = new ViewModelAOIMeasurement(this, x, method, user);
                ViewModelAOIMeasurements.Add(viewModelAOIMeasurements);
            }
        }

        public void Zoom100Percent()
        {
            oldzoomfactor = ZoomFactor;
            ZoomFactor = 1.0;
        }

        public void RestoreZoomFactor()
        {
            ZoomFactor = oldzoomfactor;
        }

        /// <summary>
        /// Doubles the zoom each call (1, 2, 4 and so on); ZoomOut halves it, and neither has a
        /// limit.
        /// </summary>
        public void ZoomIn()
        {
            ZoomFactor *= 2.0;
        }

        public void ZoomOut()
        {
            ZoomFactor *= 0.5;
        }

        /// <summary>
        /// Lets the user choose a PNG path starting in the picture's folder, then captures the
        /// target at 96 dpi. The capture is written to _temp.png in that folder, and the picture
        /// and capture are combined into the chosen file. The temporary file remains afterwards;
        /// the next save deletes and rewrites it.
        /// </summary>
        public void SaveControlAsImage(System.Windows.Media.Visual target)
        {
            if (PicturePath == null) return;

            string directory = Path.GetDirectoryName(PicturePath);
            if (string.IsNullOrEmpty(directory)) return;

            // get path
            string path = WELRORA.UtilsManaged.Utils.GetSaveFilePathDialogWithInitialDirectory(null, directory, "PNG images (.png)|*.png", "*.png");
            if (string.IsNullOrEmpty(path))
            {
                WELRORA.UtilsManaged.Utils.ReportProgress("AOI overview picture file path is empty. AOI overview picture not stored. Make sure to type a file name in the save file dialog and then click the Save button!");
                return;
            }


            // capture screenshot
            System.Windows.Media.Imaging.BitmapSource img = WELRORA.UtilsManaged.Utils.CaptureScreen(target, 96d, 96d, false);
            // If the capture yields nothing, no file is written and no message is reported.
            if (img != null)
            {
                // save screenshot as .png
                string capturePath = Path.Combine(directory, "_temp.png");
                if (File.Exists(capturePath))
                {
                    File.Delete(capturePath);
                }
                WELRORA.UtilsManaged.Utils.SaveBitmapSource(capturePath, img, 100);

                // combine
                Utils45.SaveCompositeImage(PicturePath, capturePath, path, PixelSize);

                WELRORA.UtilsManaged.Utils.ReportProgress("AOI overview picture saved as " + path);
            }
        }

        /// <summary>
        /// Opens a modal window whose view is bound to the given measurement view model; the call
        /// returns when that window closes.
        /// </summary>
        public void ShowMeasurementAOI(Window parent, ViewModelAOIMeasurement vmmeasaoi)
        {
            var w = WELRORA.UtilsManaged.Utils.GetSimpleWindowClose(WELRORA.SharedClasses.Resources.WindowMeasurementAOI_Title, new ViewAOIMeasurement() { DataContext = vmmeasaoi }, parent, false);
            w.ShowDialog();
        }

        /// <summary>
        /// Reads the pixel width and height of the first frame only, ignoring colour profiles. The
        /// pixel size comes from a separate helper that is given the file name.
        /// </summary>
        private void GetImageSizeFromFileName(string fileName, out double width, out double height, out double pixelsize)
        {
            // Out parameters must be assigned before the method returns, so all three start at 0.
            width = 0d;
            height = 0d;
            pixelsize = 0d;
            using (FileStream fileStream = File.OpenRead(fileName))
            {
                BitmapDecoder bitmapDecoder = BitmapDecoder.Create(fileStream, BitmapCreateOptions.IgnoreColorProfile, BitmapCacheOption.Default);
                height = bitmapDecoder.Frames[0].PixelHeight;
                width = bitmapDecoder.Frames[0].PixelWidth;
            }
            pixelsize = UtilsBitmaps.GetBitmapPixelSize(fileName);
        }
    }
}
