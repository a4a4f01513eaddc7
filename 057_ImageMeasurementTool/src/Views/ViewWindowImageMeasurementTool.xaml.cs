/*
 * Forwards the window's buttons and mouse input to the view model, which holds the tool, shapes,
 * zoom and saving. The constructor fills in the current field of view width, and calibration turns
 * an edited width into a new pixel size. A drag is one down, any number of moves and one up, all
 * measured against ItemsControlShapes while it holds mouse capture.
 */
namespace ImageMeasurementTool.Views
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using ImageMeasurementTool.Shapes;
    using ImageMeasurementTool.ViewModels;

    /// <summary>
    /// The measurement tool window: draws and edits shapes on an image through its view model.
    /// </summary>
    public partial class ViewWindowImageMeasurementTool : Window
    {
        private readonly ViewModelImageMeasurementTool _viewModel;

        public ViewWindowImageMeasurementTool(ViewModelImageMeasurementTool viewModel)
        {
            _viewModel = viewModel;
            // Set before InitializeComponent so the bindings it creates find the view model at
            // once.
            DataContext = viewModel;
            InitializeComponent();
            // Needs the text box built by InitializeComponent; the width shown is pixel size times
            // image width, e.g. 0.5 × 2000 = 1000, written in the culture calibration parses with.
            TextBoxFoVWidth.Text = (viewModel.PixelSize * viewModel.ImageWidth).ToString(CultureInfo.CurrentCulture);
        }

        private void ButtonSelection_Click(object sender, RoutedEventArgs e) => _viewModel.SelectedTool = DrawingTool.Selection;
        private void ButtonLine_Click(object sender, RoutedEventArgs e) => _viewModel.SelectedTool = DrawingTool.Line;
        private void ButtonRectangle_Click(object sender, RoutedEventArgs e) => _viewModel.SelectedTool = DrawingTool.Rectangle;
        private void ButtonEllipse_Click(object sender, RoutedEventArgs e) => _viewModel.SelectedTool = DrawingTool.Ellipse;
        private void ButtonDelete_Click(object sender, RoutedEventArgs e) => _viewModel.DeleteSelection();
        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e) => _viewModel.ZoomIn();
        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e) => _viewModel.ZoomOut();
        private void ButtonZoomNative_Click(object sender, RoutedEventArgs e) => _viewModel.SetZoomNativeSize();
        private void ButtonSave_Click(object sender, RoutedEventArgs e) => _viewModel.Save();

        /// <summary>
        /// The pixel size follows from the field of view width entered, over the image width.
        /// </summary>
        private void ButtonCalibrate_Click(object sender, RoutedEventArgs e)
        {
            // Text that does not parse changes nothing, so the pixel size stays as it was.
            if (double.TryParse(TextBoxFoVWidth.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double foVWidth))
            {
                // Starts from the current pixel size and image width and overrides only the width;
                // saving comes before the view model takes the resulting PixelSize.
                var settings = new ViewModelSettings(_viewModel.PixelSize, _viewModel.ImageWidth) { FoVWidth = foVWidth };
                settings.Save();
                _viewModel.ApplySettings(settings.PixelSize);
            }
        }

        private void ScrollViewerImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The visible viewport is passed, not the scroll viewer's outer size.
            _viewModel.SizeChanged(ScrollViewerImage.ViewportWidth, ScrollViewerImage.ViewportHeight);
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(ItemsControlShapes);
            // Capture keeps moves and the release reaching these handlers if the pointer leaves
            // the control mid-drag.
            ItemsControlShapes.CaptureMouse();
            _viewModel.MouseDown(position.X, position.Y);
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(ItemsControlShapes);
            // Moves go through with or without a pressed button; the view model decides what they
            // do.
            _viewModel.MouseMove(position.X, position.Y);
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point position = e.GetPosition(ItemsControlShapes);
            ItemsControlShapes.ReleaseMouseCapture();
            // Null when the source is not a FrameworkElement or its data context is not a Shape.
            var shape = (e.OriginalSource as FrameworkElement)?.DataContext as Shape;
            _viewModel.MouseUp(shape, position.X, position.Y);
        }
    }
}
