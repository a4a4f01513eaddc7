using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WELRORA.CameraService.UI.ViewModels;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CameraService.UI.Views
{
    /// <summary>
    /// The camera preview with the tool outline and extra elements drawn over it; a double click
    /// moves the tester to the clicked point.
    /// </summary>
    public partial class UserControlCameraWithOverlay : UserControl
    {
        private readonly ViewModelCameraWithOverlay _viewmodel;

        public UserControlCameraWithOverlay()
        {
            InitializeComponent();

            _viewmodel = new ViewModelCameraWithOverlay();
            DataContext = _viewmodel;
        }

        public void Initialize(ICameraServiceUi camera, ITester tester, bool moveTesterOnDoubleClick = true, List<UIElement> additionalOverlayUiElements = null, IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null, IAngleProvider angleProvider = null, Brush toolColor = null, ViewModelCameraPreview cameraPreview = null)
        {
            _viewmodel.Initialize(camera, tester, moveTesterOnDoubleClick, additionalOverlayUiElements, fiducialRecognitionHostWindow, angleProvider, toolColor, cameraPreview);
        }

        public void Deinitialize()
        {
            _viewmodel.DeInitialize();
        }

        public void SetOverlayElements(List<UIElement> additionalOverlayUiElements, Brush toolColor)
        {
            _viewmodel.SetAdditionalUIElementsAndToolColor(additionalOverlayUiElements, toolColor);
        }

        public ViewModelCameraPreview GetViewModelCameraPreview()
        {
            return _viewmodel.GetViewModelCameraPreview();
        }

        /// <summary>
        /// Size of the container the preview is shown in; the overlay is scaled to it.
        /// </summary>
        public Size? ContainerSize
        {
            get => _viewmodel.ContainerSize;
            set => _viewmodel.ContainerSize = value;
        }

        private async void CameraPreview_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Relative to ToolOverlay, whose centre the view model measures the offset from.
            var p = e.GetPosition(_viewmodel.ToolOverlay);
            await _viewmodel.MoveTesterToScreenCoordinate(p.X, p.Y);
        }
    }
}
