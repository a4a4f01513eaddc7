using System;
using System.Windows;
using System.Windows.Input;
using WELRORA.AutoFocus.Models;
using WELRORA.CameraService.UI.Helper;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;

namespace WELRORA.CameraService.UI.ViewModels
{
    /// <summary>
    /// The view model for selecting a drawing tool and drawing an area of interest (Focus Area) or a fiducial.
    /// Can be shared among different views to synchronize the focus area.
    /// There should be only one ViewModelCameraPreview per ViewModelDrawingTools.
    /// </summary>
    public class ViewModelDrawingTools : BindableBase
    {
        private ViewModelCameraPreview _cameraPreviewViewModel;
        private DrawingTool _drawingTool;
        private FocusArea _focusArea;
        private bool _canSelectFiducial;
        private bool _canDrawFocusArea;

        /// <summary>
        /// Gets or sets the selected drawing tool.
        /// </summary>
        public DrawingTool DrawingTool
        {
            get => _drawingTool;
            set
            {
                // update only if there is a difference
                if (_drawingTool != value)
                {
                    _drawingTool = value;
                    RaisePropertyChanged(nameof(DrawingTool));
                    UpdateDrawingTool();
                }
            }
        }

        /// <summary>
        /// Gets or sets the focus area.
        /// </summary>
        public FocusArea FocusArea
        {
            get => _focusArea;
            set
            {
                // update only if there is a difference
                if (_focusArea != value)
                {
                    _focusArea = value;
                    RaisePropertyChanged(nameof(FocusArea));
                    // Raised after the property notification, so handlers read the new area.
                    FocusAreaChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the fiducial can be selected in this view.
        /// </summary>
        public bool CanSelectFiducial
        {
            get => _canSelectFiducial;
            set
            {
                if (_canSelectFiducial != value)
                {
                    _canSelectFiducial = value;
                    RaisePropertyChanged(nameof(CanSelectFiducial));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Focus Area can be drawn in the camera preview.
        /// </summary>
        public bool CanDrawFocusArea
        {
            get => _canDrawFocusArea;
            set
            {
                if (_canDrawFocusArea != value)
                {
                    _canDrawFocusArea = value;
                    RaisePropertyChanged(nameof(CanDrawFocusArea));
                }
            }
        }

        /// <summary>
        /// Gets the command to clear the rectangle with the focus area/fiducial.
        /// </summary>
        public ICommand ClearFocusAreaCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelDrawingTools"/> class.
        /// </summary>
        /// <param name="drawingTool">The drawing tool to choose initially.</param>
        /// <param name="canSelectFiducial">If specified true the fiducial can be chosen. Default is false.</param>
        /// <param name="canDrawFocusArea">If specified true the focus area can be drawn. Default is true.</param>
        public ViewModelDrawingTools(DrawingTool drawingTool = DrawingTool.MeasuringRectangle, bool canSelectFiducial = false, bool canDrawFocusArea = true)
        {
            // No preview is attached yet, so this only stores the tool; SetCameraPreview pushes it
            // later.
            DrawingTool = drawingTool;
            CanSelectFiducial = canSelectFiducial;
            CanDrawFocusArea = canDrawFocusArea;

            InitializeCommands();
        }

        /// <summary>
        /// Sets the ViewModelCameraPreview that can enhances the synchronization with other views.
        /// </summary>
        /// <param name="viewModelCameraPreview">The camera preview view model to synchronize with.</param>
        public void SetCameraPreview(ViewModelCameraPreview viewModelCameraPreview)
        {
            if (viewModelCameraPreview == null)
            {
                return;
            }

            _cameraPreviewViewModel = viewModelCameraPreview;
            _cameraPreviewViewModel.SelectedDrawingTool = DrawingTool;
            // Removing before adding keeps the handler subscribed only once when the same preview
            // is set again.
            _cameraPreviewViewModel.RemoveOnFocusAreaChangedHandler(OnFocusAreaPropertyChanged);
            _cameraPreviewViewModel.AddOnFocusAreaChangedHandler(OnFocusAreaPropertyChanged);
            // The preview takes the area held here, so every view sharing this instance shows the
            // same area.
            _cameraPreviewViewModel.EvaluateFocusArea(FocusArea);
        }

        /// <summary>
        /// Add an event handler when the focus area property has changed. Focus area can also be drawn and changed in the camera preview.
        /// </summary>
        /// <param name="onFocusAreaChanged">The event handler to call.</param>
        public void AddOnFocusAreaChangedHandler(EventHandler onFocusAreaChanged)
        {
            FocusAreaChanged += onFocusAreaChanged;
        }

        /// <summary>
        /// Removes an event handler when the focus area property has changed. Focus area can also be drawn and changed in camera preview.
        /// </summary>
        /// <param name="onFocusAreaChanged">The event handler to call.</param>
        public void RemoveOnFocusAreaChangedHandler(EventHandler onFocusAreaChanged)
        {
            FocusAreaChanged -= onFocusAreaChanged;
        }

        /// <summary>
        /// Unsets a camera preview. This method should be called when the camera preview is either invisible or should not be shown.
        /// </summary>
        public void UnsetCameraPreview()
        {
            // The preview reference is kept, so clearing the area or changing the tool afterwards
            // still reaches this preview.
            _cameraPreviewViewModel?.RemoveOnFocusAreaChangedHandler(OnFocusAreaPropertyChanged);
        }

        /// <summary>
        /// The event when the focus area property changes.
        /// </summary>
        public event EventHandler FocusAreaChanged;

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            ClearFocusAreaCommand = new RelayCommand(ClearFocusArea);
        }

        private void OnFocusAreaPropertyChanged(object sender, EventArgs e)
        {
            // Becomes null if no preview is set; the equality check in the setter stops echo loops
            // between views.
            FocusArea = _cameraPreviewViewModel?.FocusArea;
        }

        private void ClearFocusArea()
        {
            // An empty focus area stands for cleared, not null, so handlers still get an object.
            FocusArea = new FocusArea();
            _cameraPreviewViewModel?.EvaluateFocusArea(FocusArea);
            _cameraPreviewViewModel?.FocusAreaRedrawCompleted();
        }

        private void UpdateDrawingTool()
        {
            if (_cameraPreviewViewModel != null)
            {
                _cameraPreviewViewModel.SelectedDrawingTool = _drawingTool;
                // The preview's own area is evaluated again so it is redrawn with the new tool.
                _cameraPreviewViewModel.EvaluateFocusArea(_cameraPreviewViewModel.FocusArea);
            }
        }
    }
}
