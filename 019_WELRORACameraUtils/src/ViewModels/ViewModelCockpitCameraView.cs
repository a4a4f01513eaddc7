/*
 * Drives one of the cockpit's camera panels by offering "None" plus the stage positions that have
 * a camera. Each selection rewires the camera preview, the stage position control and the camera
 * settings control. The constructor makes sure the shared preview-position list exists, then
 * applies this panel's saved entry by calling SelectedStagePositionChanged directly. Every
 * selection change writes the choice back to the settings at this panel's index, and Unloaded
 * releases the preview.
 */
namespace WELRORA.CameraUtils.ViewModels
{
    using Properties;
    using SigmaInterfaces;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Views;
    using Wpf.MVVM;
    using CondorSigma;

    public sealed class ViewModelCockpitCameraView : ViewModelBase
    {
        /// <summary>
        /// Index of this panel in the saved CockpitCameraPreviewStagePositions list.
        /// </summary>
        private readonly int _position;
        private readonly ITester _tester;
        private readonly IUserRightsEvaluator _userRightsEvaluator;
        private readonly IList<IStagePositionWithCamera> _stagePositionsWithCamera;
        private readonly Dictionary<StagePosition, UserControl> _userControlsSetStagePosition;
        private UserControl _userControlSetStagePosition;
        private UIElement _userControlCameraSettings;
        private ICameraApi _camera;


        #region Overridden ViewModelBase Methods 
        public ICommand SelectedStagePositionChangedCommand { get; private set; }

        public ICommand UnloadedCommand { get; private set; }

        public override void InitCommands()
        {
            string className = nameof(ViewModelCockpitCameraView);
            SelectedStagePositionChangedCommand = new RelayCommand(SelectedStagePositionChanged, className + ".SelectedStagePositionChanged");
            UnloadedCommand = new RelayCommand(Unloaded, className + ".Unloaded");
        }
        #endregion


        public List<string> StagePositions { get; private set; }
        /// <summary>
        /// Plain auto-property with no change notification; the panel updates only when
        /// SelectedStagePositionChangedCommand runs.
        /// </summary>
        public string SelectedStagePosition { get; set; }
        public UserControlCameraWithOverlay CameraPreview { get; private set; }
        public UserControl UserControlSetStagePosition
        {
            get
            {
                return _userControlSetStagePosition;
            }
            private set
            {
                _userControlSetStagePosition = value;
                OnPropertyChanged(nameof(UserControlSetStagePosition));
            }
        }
        public UIElement UserControlCameraSettings
        {
            get
            {
                return _userControlCameraSettings;
            }
            private set
            {
                _userControlCameraSettings = value;
                OnPropertyChanged(nameof(UserControlCameraSettings));
            }
        }
        public ICameraApi Camera
        {
            get
            {
                return _camera;
            }
            set
            {
                _camera = value;
                OnPropertyChanged(nameof(Camera));
            }
        }


        public ViewModelCockpitCameraView(
            ITester tester,
            IUserRightsEvaluator userRightsEvaluator,
            IList<IStagePositionWithCamera> stagePositionsWithCamera,
            Dictionary<StagePosition, UserControl> userControlsSetStagePosition,
            int position)
        {
            InitCommands();

            // Runs before the saved entry is read below, so a missing list is first replaced with
            // six "None" entries.
            InitCockpitCameraPreviewStagePositions();

            CameraPreview = new UserControlCameraWithOverlay();

            _tester = tester;
            _userRightsEvaluator = userRightsEvaluator;
            _stagePositionsWithCamera = stagePositionsWithCamera;
            _userControlsSetStagePosition = userControlsSetStagePosition;
            _position = position;
            
            // Only stage positions that have a camera are offered, named by their ToString text,
            // which is also the key that SelectedStagePositionChanged matches on.
            StagePositions = stagePositionsWithCamera.Where(sp => sp.Camera != null).
                Select(sp => sp.StagePosition.ToString()).ToList();
            StagePositions.Insert(0, "None");

            // The handler is called directly because setting the property raises no command; this
            // call also stores the same value straight back to the settings.
            SelectedStagePosition = Settings.Default.CockpitCameraPreviewStagePositions[position];
            SelectedStagePositionChanged();
        }

        private void InitCockpitCameraPreviewStagePositions()
        {
            if (Settings.Default.CockpitCameraPreviewStagePositions == null)
            {
                Settings.Default.CockpitCameraPreviewStagePositions = new System.Collections.Specialized.StringCollection { "None", "None", "None", "None", "None", "None" };
                Settings.Default.Save();
            }
        }

        // Called by code-behind for SizeChanged event of each camera preview view to inform view model when size changes
        public void SizeChanged(Size size)
        {
            CameraPreview.ContainerSize = size;
        }

        private void SelectedStagePositionChanged()
        {
            // Retrieve the stage position and camera corresponding to the drop-down combo
            var stagePositionWithCamera = _stagePositionsWithCamera.FirstOrDefault(sp => sp.StagePosition.ToString() == SelectedStagePosition);
            // The lookup above covers all stage positions, not only the offered ones; a selection
            // that matches none, such as a stored name no longer present, leaves the result and
            // Camera null.
            Camera = stagePositionWithCamera?.Camera;

            // The previous camera's preview is torn down before the new camera, which may be null,
            // is attached.
            CameraPreview.Deinitialise();
            CameraPreview.Initialise(Camera, this._tester);
            
            // Update the track tool UIE
            UserControlSetStagePosition = null;
            // The stage position control comes from the shared dictionary and is cleared first, so
            // a position with no entry shows no control.
            if (stagePositionWithCamera != null)
            {
                var stagePosition = stagePositionWithCamera.StagePosition;
                if (_userControlsSetStagePosition.ContainsKey(stagePosition))
                {
                    UserControlSetStagePosition = _userControlsSetStagePosition[stagePosition];
                }
            }

            // Update the tool UIE for the camera settings
            UserControlCameraSettings = null;
            // The settings control needs a camera, so a matched position whose Camera is null
            // still gets its stage control but no settings control.
            if (stagePositionWithCamera?.Camera != null)
            {
                UserControlCameraSettings = _tester.GetUserControlCombinedCameraTesterTools(
                    stagePositionWithCamera.Camera, this._userRightsEvaluator);
            }
                
            // Store the newly selected stage position for use next time
            Settings.Default.CockpitCameraPreviewStagePositions[_position] = SelectedStagePosition;
            // Saved on every change, including the constructor's initial call.
            Settings.Default.Save();
        }

        private void Unloaded()
        {
            // Releases the preview when the view unloads; a later selection change initialises it
            // again.
            CameraPreview.Deinitialise();
        }
    }
}
