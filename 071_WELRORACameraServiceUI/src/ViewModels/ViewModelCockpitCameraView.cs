using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WELRORA.CameraService.UI.Views;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.MVVM;

namespace WELRORA.CameraService.UI.ViewModels
{
    /// <summary>
    /// The view model of the view ViewCockpitCameraView.
    /// </summary>
    public sealed class ViewModelCockpitCameraView : BindableBase
    {
        private readonly int _position;
        private readonly IUserRightsEvaluator _userRightsEvaluator;
        private readonly IList<IStagePositionWithCamera> _stagePositionsWithCamera;
        private readonly Dictionary<StagePosition, UserControl> _userControlsSetStagePosition;
        private ITester _tester;
        private UserControl _userControlSetStagePosition;
        private UIElement _userControlCameraSettings;
        private ICameraServiceUi _camera;

        /// <summary>
        /// Constructor of ViewModelCockpitCameraView.
        /// </summary>
        /// <param name="tester">Proxy to communicate with the tester.</param>
        /// <param name="userRightsEvaluator">The user rights evaluator.</param>
        /// <param name="stagePositionsWithCamera">The stage positions with a camera.</param>
        /// <param name="userControlsSetStagePosition">The user controls for the particular stage positions.</param>
        /// <param name="position">The index of the position in a list of cameras.</param>
        public ViewModelCockpitCameraView(ITester tester, IUserRightsEvaluator userRightsEvaluator,
            IList<IStagePositionWithCamera> stagePositionsWithCamera,
            Dictionary<StagePosition, UserControl> userControlsSetStagePosition, int position)
        {
            // Commands are created before anything else so the bindings find them even if later
            // steps throw.
            InitCommands();
            // The settings list must exist before the indexer below reads the entry for this
            // position.
            InitCockpitCameraPreviewStagePositions();

            CameraPreview = new UserControlCameraWithOverlay();
            Tester = tester;
            _userRightsEvaluator = userRightsEvaluator;
            _stagePositionsWithCamera = stagePositionsWithCamera;
            _userControlsSetStagePosition = userControlsSetStagePosition;
            _position = position;

            // init stage positions list with available cameras
            StagePositions = new List<string>(stagePositionsWithCamera.Where(sp => sp.Camera != null)
                .Select(sp => sp.StagePosition.ToString()));
            // add an empty stage position as the first value
            StagePositions.Insert(0, "None");

            // The saved choice is read by index, so position must lie within the stored list; a
            // fresh list holds six entries, 0 to 5.
            SelectedStagePosition = Properties.Settings.Default.CockpitCameraPreviewStagePositions[position];
            // Called directly because assigning SelectedStagePosition raises no notification and
            // runs no command.
            SelectedStagePositionChanged();
        }

        /// <summary>
        /// Proxy to communicate with the tester.
        /// </summary>
        public ITester Tester
        {
            get => _tester;
            private set => SetProperty(ref _tester, value);
        }

        /// <summary>
        /// List with the stage positions for a dropdown menu.
        /// </summary>
        public List<string> StagePositions { get; private set; }

        /// <summary>
        /// The selected stage position of StagePositions.
        /// </summary>
        public string SelectedStagePosition { get; set; }

        /// <summary>
        /// The camera preview.
        /// </summary>
        public UserControlCameraWithOverlay CameraPreview { get; private set; }

        /// <summary>
        /// The user control to set the chosen stage position.
        /// </summary>
        public UserControl UserControlSetStagePosition
        {
            get => _userControlSetStagePosition;
            private set => SetProperty(ref _userControlSetStagePosition, value);
        }

        /// <summary>
        /// The user control with the camera settings.
        /// </summary>
        public UIElement UserControlCameraSettings
        {
            get => _userControlCameraSettings;
            private set => SetProperty(ref _userControlCameraSettings, value);
        }

        /// <summary>
        /// The command to be executed when the combo box for the stage positions fires a SelectionChanged event.
        /// </summary>
        public ICommand SelectedStagePositionChangedCommand { get; private set; }
        
        /// <summary>
        /// The command to be executed when the user control is unloaded.
        /// </summary>
        public ICommand UnloadedCommand { get; private set; }

        /// <summary>
        /// The chosen camera to show its camera stream in the preview.
        /// </summary>
        public ICameraServiceUi Camera
        {
            get => _camera;
            set => SetProperty(ref _camera, value);
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        public void InitCommands()
        {
            var className = nameof(ViewModelCockpitCameraView);

            SelectedStagePositionChangedCommand = new RelayCommand(SelectedStagePositionChanged,
                className + "." + nameof(SelectedStagePositionChanged));
            UnloadedCommand = new RelayCommand(Unloaded, className + "." + nameof(Unloaded));
        }

        private void InitCockpitCameraPreviewStagePositions()
        {
            if (Properties.Settings.Default.CockpitCameraPreviewStagePositions == null)
            {
                Properties.Settings.Default.CockpitCameraPreviewStagePositions = new System.Collections.Specialized.StringCollection();
                // Six slots, one per preview position, all starting as "None" so no camera is
                // opened until the user picks one.
                foreach (var position in Enumerable.Repeat("None", 6))
                {
                    Properties.Settings.Default.CockpitCameraPreviewStagePositions.Add(position);
                }

                Properties.Settings.Default.Save();
            }
        }
        
        /// <summary>
        /// Is called when the size of this user control changes.
        /// </summary>
        /// <param name="size">The container size of the camera preview.</param>
        public void SizeChanged(Size size)
        {
            CameraPreview.ContainerSize = size;
        }

        private void SelectedStagePositionChanged()
        {
            // get chosen camera per its stage position
            var camera = _stagePositionsWithCamera.FirstOrDefault(sp => sp.StagePosition.ToString() == SelectedStagePosition);
            Camera = camera?.Camera;

            // update camera preview image
            CameraPreview.Deinitialize();
            CameraPreview.Initialize(Camera, Tester);
            
            // update user control for setting a stage position
            UserControlSetStagePosition = null;
            if (camera != null && _userControlsSetStagePosition.ContainsKey(camera.StagePosition))
            {
                UserControlSetStagePosition = _userControlsSetStagePosition[camera.StagePosition];
            }
            
            // update user control with camera settings
            UserControlCameraSettings = null;
            if (camera?.Camera != null)
            {
                // The tester is cast to ICameraControl here; this throws if the tester does not
                // implement it.
                UserControlCameraSettings = ((ICameraControl)Tester).GetUserControlCombinedCameraTesterTools(camera.Camera, GetViewModelCameraPreview(), _userRightsEvaluator);
            }

            // Writing the selection back means the same position reopens on the next start; "None"
            // is stored as well.
            Properties.Settings.Default.CockpitCameraPreviewStagePositions[_position] = SelectedStagePosition;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Get the view model of the camera preview.
        /// </summary>
        /// <returns>The view model of the camera preview.</returns>
        private ViewModelCameraPreview GetViewModelCameraPreview()
        {
            // Walks the overlay's data context to the inner preview control; any missing link
            // yields null rather than an exception.
            return ((CameraPreview?.DataContext as ViewModelCameraWithOverlay)?.CameraPreviewControl as FrameworkElement)?.DataContext as ViewModelCameraPreview;
        }

        private void Unloaded()
        {
            // deinitialize last camera
            CameraPreview.Deinitialize();
        }
    }
}
