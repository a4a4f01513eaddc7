using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses.Users;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;

namespace WELRORA.CameraUtils {
    /// <summary>
    ///     Interaction logic for UserControlCameraPreviewer.xaml
    /// </summary>
    public partial class UserControlCameraPreviewer: INotifyPropertyChanged, IUserControlWithAuthorisations {
        /// <summary>
        /// Frame cache keyed by camera serial number and shared by every instance of this control.
        /// Each inner dictionary is cleared before a frame is added, so after an update it holds
        /// exactly one frame, and it is locked while being read or replaced. Entries are created
        /// only by the constructor that takes a camera.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<DateTime, BitmapSource>> _cameraFrameCache = new Dictionary<string, Dictionary<DateTime, BitmapSource>>();
        #region Dependency Properties

        // Define the dependency property for MeasuringToolRectangleVisible
        public static readonly DependencyProperty MeasuringToolRectangleVisibleProperty = DependencyProperty.Register(
            nameof(MeasuringToolRectangleVisible), // Name of the dependency property
            typeof(bool), // Type of the dependency property
            typeof(UserControlCameraPreviewer), // Owner type
            new FrameworkPropertyMetadata()); // Default value

        // Define the dependency property for MeasuringToolText
        public static readonly DependencyProperty MeasuringToolTextProperty = DependencyProperty.Register(
            nameof(MeasuringToolText), // Name of the dependency property
            typeof(string), // Type of the dependency property
            typeof(UserControlCameraPreviewer), // Owner type
            new FrameworkPropertyMetadata()); // Default value

        /// <summary>
        ///     Gets or sets the camera whose frames are displayed on this control
        /// </summary>
        public static readonly DependencyProperty CameraProperty =
            DependencyProperty.Register("Camera", typeof (ICameraApi), typeof (UserControlCameraPreviewer),
                                        new FrameworkPropertyMetadata());

        #endregion

        /// <summary>
        /// Last UI update queued by Camera_NewBitmapArrived; while it has not completed, incoming
        /// frames are skipped.
        /// </summary>
        private DispatcherOperation dispatcherOperation;
        /// <summary>
        /// Current drag selection in image coordinates, normalised so X and Y are the top-left
        /// corner and Width and Height are never negative.
        /// </summary>
        private Rect selectedRectangle;
        /// <summary>
        /// Anchor point of the current drag, recorded at mouse down and used by every mouse move.
        /// </summary>
        private Point mouseLeftDownPoint;
        

        private readonly IFiducialRecognitionHostWindow fiducialRecognitionHostWindow;
        /// <summary>
        /// Fixed in the constructor: true only when a host window was supplied, and it gates frame
        /// analysis in Camera_NewBitmapArrived.
        /// </summary>
        private readonly bool fiducialRecognitionMode;
        /// <summary>
        /// Set at mouse-up after a candidate fiducial drag and cleared by the next frame, which
        /// passes the selection to the host instead of analysing it.
        /// </summary>
        private bool storeNextBitmapSelectionAsFiducial;

        private ICameraApi _camera;
        private SoftwareUserInterfaceAuthorisations softwareAuthorisations;

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Like the other notifying properties in this region, this raises PropertyChanged only
        /// when the value actually changes, so repeated assignments from mouse and frame handlers
        /// cause no redundant notifications.
        /// </summary>
        public bool CandidateFiducialVisible
        {
            get => _candidateFiducialVisible;
            set
            {
                if (_candidateFiducialVisible != value)
                {
                    _candidateFiducialVisible = value;
                    OnPropertyChanged(nameof(CandidateFiducialVisible));
                }
            }
        }



        public bool FocusAreaVisible
        {
            get => _focusAreaVisible;
            set
            {
                if (_focusAreaVisible != value)
                {
                    _focusAreaVisible = value;
                    OnPropertyChanged(nameof(FocusAreaVisible));
                }
            }
        }

        /// <summary>
        /// When true, EvaluateVisibilityRectangles never chooses candidate fiducial mode, and on
        /// release a drag becomes the camera's focus area.
        /// </summary>
        public bool SetFocusAreaMode
        {
            get => _setFocusAreaMode;
            set
            {
                if (_setFocusAreaMode != value)
                {
                    _setFocusAreaMode = value;
                    OnPropertyChanged(nameof(SetFocusAreaMode));
                }
            }
        }

        /// <summary>
        /// Written by Camera_NewBitmapArrived from the host's analysis; a value above zero, with a
        /// non-zero fiducial size, makes the queued UI update draw the recognised fiducial.
        /// </summary>
        public double RecognitionCertainty
        {
            get => _recognitionCertainty;
            set
            {
                if (_recognitionCertainty != value)
                {
                    _recognitionCertainty = value;
                    OnPropertyChanged(nameof(RecognitionCertainty));
                }
            }
        }

        public bool FiducialRecognized
        {
            get => _fiducialRecognized;
            set
            {
                if (_fiducialRecognized != value)
                {
                    _fiducialRecognized = value;
                    OnPropertyChanged(nameof(FiducialRecognized));
                }
            }
        }

        public double FiducialLocationXInPixels
        {
            get => _fiducialLocationXInPixels;
            set
            {
                if (_fiducialLocationXInPixels != value)
                {
                    _fiducialLocationXInPixels = value;
                    OnPropertyChanged(nameof(FiducialLocationXInPixels));
                }
            }
        }

        public double FiducialLocationYInPixels
        {
            get => _fiducialLocationYInPixels;
            set
            {
                if (_fiducialLocationYInPixels != value)
                {
                    _fiducialLocationYInPixels = value;
                    OnPropertyChanged(nameof(FiducialLocationYInPixels));
                }
            }
        }

        private bool _candidateFiducialVisible;
        private bool _focusAreaVisible;
        private bool _setFocusAreaMode;
        private double _recognitionCertainty;
        private bool _fiducialRecognized;
        private double _fiducialLocationXInPixels;
        private double _fiducialLocationYInPixels;
        private IAngleProvider _angleProvider;

        public IAngleProvider AngleProvider
        {
            get => _angleProvider;
            set
            {
                if (_angleProvider != value)
                {
                    _angleProvider = value;
                    OnPropertyChanged(nameof(AngleProvider));
                }
            }
        }

        /// <summary>
        ///     Gets or sets whether the measuring tool rectangle is visible
        /// </summary>
        public bool MeasuringToolRectangleVisible {
            get {
                return (bool) GetValue(MeasuringToolRectangleVisibleProperty);
            }
            set { SetValue(MeasuringToolRectangleVisibleProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the text describing the measured dimensions
        /// </summary>
        public string MeasuringToolText {
            get {
                return (string) GetValue(MeasuringToolTextProperty);
            }
            set { SetValue(MeasuringToolTextProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the camera whose frames are displayed on this control
        /// </summary>
        public ICameraApi Camera {
            get {
                return (ICameraApi) GetValue(CameraProperty);
            }
            // Caches the camera in _camera for the handlers and refreshes the focus-area overlay;
            // the camera events themselves are attached in the Loaded handler, not here.
            set {
                SetValue(CameraProperty, value);
                _camera = value;
                EvaluateFocusArea();
            }
        }
        #endregion

        /// <summary>
        /// Wires the image's mouse handlers and gives the context menu this control's name scope,
        /// because a context menu sits outside the visual tree and would otherwise not resolve
        /// named elements.
        /// </summary>
        public UserControlCameraPreviewer() {
            InitializeComponent();
            SetFocusAreaMode = false;
            imCameraImage.MouseMove += ImCameraImage_MouseMove;
            imCameraImage.MouseLeftButtonDown += ImCameraImage_MouseLeftButtonDown;
            imCameraImage.MouseLeftButtonUp += ImCameraImage_MouseLeftButtonUp;
            foreach(var element in new FrameworkElement[] {contextMenuFocusArea}) {
                NameScope.SetNameScope(element, NameScope.GetNameScope(this));
            }
            // Removing each handler before adding it keeps a single subscription when the control
            // is loaded more than once; authorisations are looked up by this control's Name.
            this.Loaded += (s, e) => {
                if (_camera != null) {
                    _camera.NewBitmapArrived -= Camera_NewBitmapArrived;
                    _camera.NewBitmapArrived += Camera_NewBitmapArrived;
                    _camera.FocusAreaChanged -= Camera_FocusAreaChanged;
                    _camera.FocusAreaChanged += Camera_FocusAreaChanged;
                    if (softwareAuthorisations != null) {
                        SetUIElementsWithAuthorisations(((UserInterfaceAuthorisations) softwareAuthorisations).GetUserControlAuthorisations(Name));
                    }
                }
            };
            // Detaching on unload stops a removed control from receiving frames or focus-area
            // changes.
            this.Unloaded += (s, e) => {
                if (_camera != null) {
                    _camera.NewBitmapArrived -= Camera_NewBitmapArrived;
                    _camera.FocusAreaChanged -= Camera_FocusAreaChanged;
                }
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor for wiring, then sets the camera through the
        /// property so the focus area is evaluated. It also creates the shared cache entry for this
        /// camera's serial number if no other previewer already did.
        /// </summary>
        public UserControlCameraPreviewer(ICameraApi camera, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow, IAngleProvider angleProvider, ISoftwareUserInterfaceAuthorisations softwareAuthorisations): this() {
            Camera = camera;
            this.fiducialRecognitionHostWindow = fiducialRecognitionHostWindow;
            this.softwareAuthorisations = softwareAuthorisations as SoftwareUserInterfaceAuthorisations;
            this.fiducialRecognitionMode = fiducialRecognitionHostWindow != null;
            if (Camera != null && !_cameraFrameCache.ContainsKey(Camera.SerialNumber)) {
              _cameraFrameCache[Camera.SerialNumber] = new Dictionary<DateTime, BitmapSource>();
            }
        }

        /// <summary>
        /// Errors are routed to Utils.HandleException so a failing focus-area update cannot escape
        /// the camera's event.
        /// </summary>
        private void Camera_FocusAreaChanged(object sender, EventArgs e) {
            try {
                EvaluateFocusArea();
            }
            catch(Exception ex) {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Hides the focus overlay when there is no camera or no focus area; otherwise positions it
        /// with the System.Drawing overload of PositionRectangle.
        /// </summary>
        private void EvaluateFocusArea() {
            if(_camera?.FocusArea == null) {
                FocusAreaVisible = false;
                return;
            }
            FocusAreaVisible = true;
            PositionRectangle(focusArea, _camera.FocusArea.Value);
        }

        /// <summary>
        /// Callers pass the property name explicitly with nameof, so CallerMemberName only supplies
        /// the default when no name is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A drag starts only if the image does not already hold mouse capture. Capturing keeps
        /// moves and the release flowing to this image even when the pointer leaves it. The
        /// selection collapses to a zero-size rectangle at the press point, so the measuring
        /// rectangle starts hidden.
        /// </summary>
        private void ImCameraImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            try {
                var thisImage = imCameraImage;
                if (thisImage.IsMouseCaptured != true) {
                    mouseLeftDownPoint = e.GetPosition(thisImage);
                    thisImage.CaptureMouse();
                    selectedRectangle.X = (int) mouseLeftDownPoint.X;
                    selectedRectangle.Y = (int) mouseLeftDownPoint.Y;
                    selectedRectangle.Width = 0;
                    selectedRectangle.Height = 0;
                    // Chooses the drag mode now; if the field of view is not set, the exception it
                    // throws is handled by the catch below.
                    EvaluateVisibilityRectangles();
                }
            }
            catch(Exception exc) {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Decides the mode of the drag that is starting. If the host wants a fiducial shown and
        /// focus-area mode is off, the drag draws a candidate fiducial, and a camera without a set
        /// field of view raises an exception flagged to appear in a message box. Otherwise the
        /// measuring rectangle is shown only when the selection is at least 1 by 1.
        /// </summary>
        private void EvaluateVisibilityRectangles() {
            MeasuringToolRectangleVisible = false;
            CandidateFiducialVisible = false;
            if (fiducialRecognitionHostWindow?.ShowFiducial == true && !SetFocusAreaMode) {
                CandidateFiducialVisible = true;
                if(!_camera.FieldOfViewHasBeenSet()) {
                        var cameraFieldException = new CameraFieldOfViewException("The field of view for this camera has not been set, so we should not use it for fiducial recognition or measuring dimensions", SigmaInterfaceApplicationErrors.CameraFieldOfViewNotSet);
                        cameraFieldException.ShowInMessageBox = true;
                        throw cameraFieldException;
                }
            }
            else {
                MeasuringToolRectangleVisible = Math.Abs(selectedRectangle.Width) >= 1 && Math.Abs(selectedRectangle.Height) >= 1;
            }
        }

        /// <summary>
        /// Runs only while the image holds mouse capture, that is, during a drag. For example, a
        /// press at (50,40) and a pointer at (30,70) give X 30, Y 40, Width 20 and Height 30; the
        /// casts truncate fractional positions.
        /// </summary>
        private void ImCameraImage_MouseMove(object sender, MouseEventArgs e) {
            try {
                var thisImage = imCameraImage;
                if (thisImage.IsMouseCaptured != false) {
                    var currentPoint = e.GetPosition(thisImage);
                    selectedRectangle.X = (int) Math.Min(mouseLeftDownPoint.X, currentPoint.X);
                    selectedRectangle.Y = (int) Math.Min(mouseLeftDownPoint.Y, currentPoint.Y);
                    selectedRectangle.Width = (int) Math.Abs(mouseLeftDownPoint.X - currentPoint.X);
                    selectedRectangle.Height = (int) Math.Abs(mouseLeftDownPoint.Y - currentPoint.Y);
                    MeasuringToolRectangleVisible = Math.Abs(selectedRectangle.Width) >= 1 && Math.Abs(selectedRectangle.Height) >= 1;

                    // In candidate mode the fiducial box and crosshair follow the drag; otherwise
                    // the measuring rectangle does.
                    if (CandidateFiducialVisible) {
                        DrawCandidateFiducial(selectedRectangle);
                    }
                    else {
                        PositionRectangle(measuringToolRectangle, selectedRectangle);

                        // With Alt held, the stored selection is cut to a square of its shorter
                        // side, for example 30 by 20 becomes 20 by 20. The square is what the
                        // measurement text and any later mouse-up or fiducial storage use.
                        if (UtilsKeys.IsAltKeyPressed()) {
                            var sqr = Math.Min(selectedRectangle.Width, selectedRectangle.Height);
                            selectedRectangle.Width = sqr;
                            selectedRectangle.Height = sqr;
                        }
                    }
                    MeasuringToolText = GetMeasurementToolText(selectedRectangle);
                }
            }
            catch(Exception exc) {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Ends a drag only if this image holds capture. A candidate selection is not sent straight
        /// away; it is flagged so the next frame hands it to the host together with that bitmap. In
        /// focus-area mode the selection is snapped by OptimizeFocusRectangle, which gives null for
        /// a selection under 4 pixels on a side and so clears the focus area.
        /// </summary>
        private void ImCameraImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            var thisImage = imCameraImage;
            if (thisImage.IsMouseCaptured == true) {
                try {
                    thisImage.ReleaseMouseCapture();
                    if (CandidateFiducialVisible) {
                        storeNextBitmapSelectionAsFiducial=true;
                        CandidateFiducialVisible = false;
                    }
                    if (SetFocusAreaMode) {
                        _camera.FocusArea = OptimizeFocusRectangle(selectedRectangle);
                        MeasuringToolRectangleVisible = false;
                    }
                }
                catch(Exception exc) {
                    Utils.HandleException(exc);
                }
            }
        }

        #region Drawing Candidate and Recognized Fiducials

        /// <summary>
        /// Draws the candidate box plus three parallel horizontal and three parallel vertical
        /// lines, each one pixel apart, giving a three-pixel-thick cross through the centre of the
        /// box.
        /// </summary>
        private void DrawCandidateFiducial(Rect rect) {
            PositionRectangle(candidateFiducialRectangle, rect);
            PositionHorizontalCrossLine(candidateFiducialHorizontalCrossLine1, rect, -1);
            PositionHorizontalCrossLine(candidateFiducialHorizontalCrossLine, rect, 0);
            PositionHorizontalCrossLine(candidateFiducialHorizontalCrossLine2, rect, 1);
            PositionVerticalCrossLine(candidateFiducialVerticalCrossLine1, rect, -1);
            PositionVerticalCrossLine(candidateFiducialVerticalCrossLine, rect, 0);
            PositionVerticalCrossLine(candidateFiducialVerticalCrossLine2, rect, 1);
        }

        /// <summary>
        /// The canvas position is applied later through Dispatcher.BeginInvoke, while the size is
        /// set immediately, so the two may take effect at different moments.
        /// </summary>
        private void PositionRectangle(System.Windows.Shapes.Rectangle rectangle, Rect rect) {
            this.Dispatcher.BeginInvoke(new Action(() => { Canvas.SetLeft(rectangle, rect.X); Canvas.SetTop(rectangle, rect.Y); }));
            rectangle.Width = rect.Width;
            rectangle.Height = rect.Height;
        }

        /// <summary>
        /// Same as the overload above, but for the integer System.Drawing rectangle used for the
        /// camera's focus area.
        /// </summary>
        private void PositionRectangle(System.Windows.Shapes.Rectangle rectangle, Rectangle rect) {
            this.Dispatcher.BeginInvoke(new Action(() => { Canvas.SetLeft(rectangle, rect.X); Canvas.SetTop(rectangle, rect.Y); }));
            rectangle.Width = rect.Width;
            rectangle.Height = rect.Height;
        }

        /// <summary>
        /// The line spans the full width of the box at its vertical centre plus the offset; for Y
        /// 10 and Height 20, offsets -1, 0 and 1 give lines at Y 19, 20 and 21.
        /// </summary>
        private static void PositionHorizontalCrossLine(Line horizontalCrossLine, Rect rect, int offset) {
            horizontalCrossLine.X1 = rect.X;
            horizontalCrossLine.Y1 = rect.Y + (rect.Height / 2) + offset;
            horizontalCrossLine.X2 = rect.X + rect.Width;
            horizontalCrossLine.Y2 = horizontalCrossLine.Y1;
        }

        /// <summary>
        /// The line spans the full height of the box at its horizontal centre plus the offset,
        /// mirroring PositionHorizontalCrossLine.
        /// </summary>
        private static void PositionVerticalCrossLine(Line verticalCrossLine, Rect rect, int offset) {
            verticalCrossLine.X1 = rect.X + (rect.Width / 2) + offset;
            verticalCrossLine.Y1 = rect.Y;
            verticalCrossLine.X2 = verticalCrossLine.X1;
            verticalCrossLine.Y2 = rect.Y + rect.Height;
        }

        /// <summary>
        /// Builds a box of the given size centred on (X, Y) and rotates its corners about that
        /// centre by angle, which Matrix.RotateAt takes in degrees. The corners are ordered
        /// top-left, top-right, bottom-left and bottom-right. For X 100, Y 50, size 20 by 10 and
        /// angle 0, they are (90,45), (110,45), (90,55) and (110,55).
        /// </summary>
        private void DrawRecognizedFiducial(double X, double Y, double fiducialWidth, double fiducialHeight, double angle, double recognitionCertainty) {
            var rect = new Rect { X = X - fiducialWidth / 2, Y = Y - fiducialHeight / 2, Width = fiducialWidth, Height = fiducialHeight };

            Matrix mat = new Matrix();
            mat.RotateAt(angle, X, Y);
            Point[] pointsTransformed = new Point[] { new Point(rect.TopLeft.X, rect.TopLeft.Y),
                                            new Point(rect.TopRight.X, rect.TopRight.Y),
                                            new Point(rect.BottomLeft.X, rect.BottomLeft.Y),
                                            new Point(rect.BottomRight.X, rect.BottomRight.Y) };
            mat.Transform(pointsTransformed);

            // The upper edge joins corners 0 and 1, the lower edge joins 2 and 3, the left edge
            // joins 0 and 2, and the right edge joins 1 and 3.
            recognizedFiducialUpperHorizontal.X1 = pointsTransformed[0].X;
            recognizedFiducialUpperHorizontal.Y1 = pointsTransformed[0].Y;
            recognizedFiducialUpperHorizontal.X2 = pointsTransformed[1].X;
            recognizedFiducialUpperHorizontal.Y2 = pointsTransformed[1].Y;

            recognizedFiducialLowerHorizontal.X1 = pointsTransformed[2].X;
            recognizedFiducialLowerHorizontal.Y1 = pointsTransformed[2].Y;
            recognizedFiducialLowerHorizontal.X2 = pointsTransformed[3].X;
            recognizedFiducialLowerHorizontal.Y2 = pointsTransformed[3].Y;

            recognizedFiducialLeftVertical.X1 = pointsTransformed[0].X;
            recognizedFiducialLeftVertical.Y1 = pointsTransformed[0].Y;
            recognizedFiducialLeftVertical.X2 = pointsTransformed[2].X;
            recognizedFiducialLeftVertical.Y2 = pointsTransformed[2].Y;

            recognizedFiducialRightVertical.X1 = pointsTransformed[1].X;
            recognizedFiducialRightVertical.Y1 = pointsTransformed[1].Y;
            recognizedFiducialRightVertical.X2 = pointsTransformed[3].X;
            recognizedFiducialRightVertical.Y2 = pointsTransformed[3].Y;

            // The horizontal cross line joins the midpoints of the left and right edges and the
            // vertical one joins the midpoints of the top and bottom edges, so both follow the
            // rotation; in the unrotated example the horizontal line runs from (90,50) to
            // (110,50).
            recognizedFiducialHorizontalCrossLine.X1 = (pointsTransformed[0].X + pointsTransformed[2].X) / 2;
            recognizedFiducialHorizontalCrossLine.Y1 = (pointsTransformed[0].Y + pointsTransformed[2].Y) / 2;
            recognizedFiducialHorizontalCrossLine.X2 = (pointsTransformed[1].X + pointsTransformed[3].X) / 2;
            recognizedFiducialHorizontalCrossLine.Y2 = (pointsTransformed[1].Y + pointsTransformed[3].Y) / 2;

            recognizedFiducialVerticalCrossLine.X1 = (pointsTransformed[0].X + pointsTransformed[1].X) / 2;
            recognizedFiducialVerticalCrossLine.Y1 = (pointsTransformed[0].Y + pointsTransformed[1].Y) / 2;
            recognizedFiducialVerticalCrossLine.X2 = (pointsTransformed[2].X + pointsTransformed[3].X) / 2;
            recognizedFiducialVerticalCrossLine.Y2 = (pointsTransformed[2].Y + pointsTransformed[3].Y) / 2;

            // The extra cross lines are shifted one pixel in screen Y or X regardless of rotation,
            // which thickens the cross.
            recognizedFiducialHorizontalCrossLine1.X1 = recognizedFiducialHorizontalCrossLine.X1;
            recognizedFiducialHorizontalCrossLine1.Y1 = recognizedFiducialHorizontalCrossLine.Y1 - 1;
            recognizedFiducialHorizontalCrossLine1.X2 = recognizedFiducialHorizontalCrossLine.X2;
            recognizedFiducialHorizontalCrossLine1.Y2 = recognizedFiducialHorizontalCrossLine.Y2 - 1;

            recognizedFiducialHorizontalCrossLine2.X1 = recognizedFiducialHorizontalCrossLine.X1;
            recognizedFiducialHorizontalCrossLine2.Y1 = recognizedFiducialHorizontalCrossLine.Y1 + 1;
            recognizedFiducialHorizontalCrossLine2.X2 = recognizedFiducialHorizontalCrossLine.X2;
            recognizedFiducialHorizontalCrossLine2.Y2 = recognizedFiducialHorizontalCrossLine.Y2 + 1;

            recognizedFiducialVerticalCrossLine1.X1 = recognizedFiducialVerticalCrossLine.X1 - 1;
            recognizedFiducialVerticalCrossLine1.Y1 = recognizedFiducialVerticalCrossLine.Y1;
            recognizedFiducialVerticalCrossLine1.X2 = recognizedFiducialVerticalCrossLine.X2 - 1;
            recognizedFiducialVerticalCrossLine1.Y2 = recognizedFiducialVerticalCrossLine.Y2;

            recognizedFiducialVerticalCrossLine2.X1 = recognizedFiducialVerticalCrossLine.X1 + 1;
            recognizedFiducialVerticalCrossLine2.Y1 = recognizedFiducialVerticalCrossLine.Y1;
            recognizedFiducialVerticalCrossLine2.X2 = recognizedFiducialVerticalCrossLine.X2 + 1;
            recognizedFiducialVerticalCrossLine2.Y2 = recognizedFiducialVerticalCrossLine.Y2;
        }
        #endregion

        /// <summary>
        /// Drops the frame if the previous UI update has not finished, so slow rendering never
        /// builds a queue of frames. The sender is used as the camera, and it is what supplies the
        /// serial number for the cache lookup.
        /// </summary>
        private void Camera_NewBitmapArrived(object sender, NewBitmapEventArgs e) {
            if (dispatcherOperation != null && dispatcherOperation.Status != DispatcherOperationStatus.Completed) {
                return;
            }
            var camera = sender as ICameraApi;
            var bitmap = e.Bitmap;
            if (bitmap == null) {
                return;
            }
            try {
                double fiducialAngle = 0;
                int fiducialWidth = 0;
                int fiducialHeight = 0;
                // Fiducial work needs a fixed field of view that has been set and a host window.
                // The fiducial angle and size default to zero, so nothing is drawn when this
                // branch is skipped.
                if (camera.FixedFieldOfView && camera.FieldOfViewHasBeenSet() && fiducialRecognitionMode) {
                    if (storeNextBitmapSelectionAsFiducial) {
                        if (fiducialRecognitionHostWindow != null) {
                            // The selection is rounded to an integer rectangle and passed with
                            // this exact bitmap, so the template comes from the frame that follows
                            // the mouse release.
                            fiducialRecognitionHostWindow.SetFiducial(bitmap, new System.Drawing.Rectangle { X = (int) Math.Round(selectedRectangle.X), Y = (int) Math.Round(selectedRectangle.Y), Width = (int) Math.Round(selectedRectangle.Width), Height = (int) Math.Round(selectedRectangle.Height) });
                        }
                        storeNextBitmapSelectionAsFiducial = false;
                    }
                    else {
                        // The host analyses the frame with the camera's pixel sizes, and its
                        // results are stored in the notifying properties that the queued UI update
                        // reads.
                        camera.GetPixelSizes(out double pixelSizeX, out double pixelSizeY);
                        this.FiducialRecognized = fiducialRecognitionHostWindow.AnalyzeBitmap(bitmap, camera as WELRORA.NuGet.CameraService.Common.ServiceUI.ICameraServiceUi, pixelSizeX, pixelSizeY, out double fiducialLocationXInMicrons, out double fiducialLocationYInmicrons, out fiducialAngle, out double recognitionCertainty, out fiducialWidth, out fiducialHeight);
                        this.FiducialLocationXInPixels = fiducialLocationXInMicrons;
                        this.FiducialLocationYInPixels = fiducialLocationYInmicrons;
                        this.RecognitionCertainty = recognitionCertainty;
                    }
                }

                Bitmap bitmapClone = null;
                BitmapSource bitmapSource = null;


                var cameraFrameCache = _cameraFrameCache[camera.SerialNumber];
                lock (cameraFrameCache) {
                    var keys = cameraFrameCache.Keys;
                    // The frame is converted only if it is newer than every cached one. For
                    // example, with a cached frame at time 10, a frame at 12 replaces it, while a
                    // frame at 9 or 10 leaves the cached frame in use. Freezing lets the
                    // BitmapSource be used from the dispatcher's thread.
                    if (keys == null || !keys.Any(k => k >= e.TimeStamp)) {
                        bitmapClone = bitmap.CloneBitmap();
                        var newFrame = bitmapClone.ConvertBitmapToBitmapSource();
                        newFrame.Freeze();
                        cameraFrameCache.Clear();
                        cameraFrameCache[e.TimeStamp] = newFrame;
                    }

                    // This is the single remaining entry: either the frame just stored or the
                    // newer cached one.
                    bitmapSource = cameraFrameCache.Values.First();

                }

                // The returned DispatcherOperation is kept so the check at the top of this handler
                // can skip frames until this update completes. The lambda captures the fiducial
                // angle and size from this frame.
                dispatcherOperation = this.QueueInvoke(() => {
                                                           try {
                                                            imCameraImage.Source = bitmapSource;

                                                               if (this.RecognitionCertainty > 0 && fiducialWidth != 0 && fiducialHeight != 0) {
                                                                   DrawRecognizedFiducial(FiducialLocationXInPixels, FiducialLocationYInPixels, fiducialWidth, fiducialHeight, fiducialAngle, RecognitionCertainty);
                                                               }
                                                           }
                                                           catch(Exception c) {
                                                               Utils.HandleException(c);
                                                           }
                                                           finally {
                                                               // The clone is null when the cached frame was
                                                               // reused; otherwise it is disposed once the UI
                                                               // update has run, even if that update threw.
                                                               if(bitmapClone != null) {
                                                                   bitmapClone.Dispose();
                                                               }
                                                           }
                                                       }, DispatcherPriority.Normal);
            }
            catch(Exception exc) {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Snaps the selection down to multiples of 4 pixels by integer division; for example, X
        /// 13.7 and Width 10.2 become 12 and 8. A side under 4 gives null, which clears the
        /// camera's focus area when assigned.
        /// </summary>
        public static Rectangle? OptimizeFocusRectangle(Rect rect) {
            if (rect.Height < 4) return null;
            if (rect.Width < 4) return null;
            return new Rectangle {
                X = 4 * ((int) rect.X / 4),
                Y = 4 * ((int) rect.Y / 4),
                Width = 4 * ((int) rect.Width / 4),
                Height = 4 * ((int) rect.Height / 4)
            };
        }

        /// <summary>
        /// Formats the size in pixels and, when the camera gives pixel sizes, also in micrometres,
        /// treating those sizes as metres via the 1E6 factor. For example, 100 px at 2.5E-6 gives
        /// 250.0 µm. A CameraFieldOfViewException falls back to the text in pixels only.
        /// </summary>
        private string GetMeasurementToolText(Rect rect) {
            var width = rect.Width;
            var height = rect.Height;
            if (_camera != null) {
                try {
                    _camera.GetPixelSizes(out double pixelSizeX, out double pixelSizeY);
                    double dx = width * pixelSizeX;
                    double dy = height * pixelSizeY;
                    return string.Format(CultureInfo.InvariantCulture, "{0:F0} px X {1:F0} px = {2:F1} µm X {3:F1} µm", width, height, 1E6 * dx, 1E6 * dy);
                }
                catch(CameraFieldOfViewException) {
                }
            }
            return string.Format(CultureInfo.InvariantCulture, "{0:F0} px X {1:F0} px", width, height);
        }

        /// <summary>
        /// The click is written to the operator log before the camera's focus area is cleared.
        /// </summary>
        private void BtnClearFocusArea_Click(object sender, RoutedEventArgs e) {
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, "BtnClearFocusArea_Click");
            try {
                _camera.FocusArea = null;
            }
            catch(Exception exc) {
                Utils.HandleException(exc);
            }
        }

        #region IUserControlWithAuthorisations
        /// <summary>
        /// Reports the focus-area context menu as the only element here that authorisations
        /// control, listed under this control's Name in the "Cameras" group.
        /// </summary>
        public List<UIAuthorisation> GetUIElementsWithAuthorizations() {
            return UIAuthorisation.AddFrameworkElements(new List<FrameworkElement>() { contextMenuFocusArea}, this.Name, "Cameras");
        }

        /// <summary>
        /// Applies the given authorisations to this control; the Loaded handler calls it with the
        /// list looked up by Name.
        /// </summary>
        internal void SetUIElementsWithAuthorisations(List<UIAuthorisation> uiAuthorisations) {
            UIAuthorisation.SetUiElementsWithAuthorizations(this, uiAuthorisations);
        }


        #endregion
    }
}
