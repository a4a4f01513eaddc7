/*
 * Central model of the table map wizard: it owns the table, record and corner settings, the
 * tester, its stage positions and IO rules, and the camera for the chosen stage position. Choosing
 * a stage position selects its camera. A camera change rebuilds the camera preview control and
 * copies the camera's serial number and focus distances into RecordSettings. The constructor
 * creates the settings objects first because the camera setter writes into RecordSettings, and it
 * attaches the focus service to RecordSettings last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows;
using WELRORA.Wpf.MVVM;
using System.Windows.Threading;
using System.Windows.Controls;

namespace WELRORA.TableMapSetupWizard.Models
{
    public class TableMapModel : BindableBase
    {
        #region Properties

        IUserRightsEvaluator _userRightsEvaluator;

        public ITester Tester { get; private set; } // tester controlling the process

        IEnumerable<IStagePositionWithCamera> _stagePositionsWithCamera; // set of the available stage positions of the tester

        IEnumerable<IOConnectionRule> _ioConnectionRules;

        IStagePositionWithCamera _selectedStagePosition;

        ICameraServiceUi _selectedCamera;

        /// <summary>
        /// Set from the preview control each time that control is rebuilt. It is null when no
        /// camera is selected or when the control does not implement the interface.
        /// </summary>
        public IFiducialOffsetProvider FiducialoffsetProvider { get; private set; }  // read access to the fiducial parameters of the selected camera

        public TableSettings TableSettings { get { return GetProperty<TableSettings>(); } set { SetProperty(value); } }
        public RecordSettings RecordSettings { get { return GetProperty<RecordSettings>(); } set { SetProperty(value); } }

        public bool Vacuum2Available { get { return GetProperty<bool>(); } set { SetProperty(value); } }

        public CornerPositions CornerPositions { get { return GetProperty<CornerPositions>(); } set { SetProperty(value); } }
        #endregion

        #region Bindable Properties

        /// <summary>
        /// Assigned once by the constructor, after the initial selection, and raises no change
        /// notification.
        /// </summary>
        public IEnumerable<IStagePositionWithCamera> StagePositionsWithcamera
        {
            get { return _stagePositionsWithCamera; }
            private set
            {
                _stagePositionsWithCamera = value;
            }
        }

        public IEnumerable<IOConnectionRule> IOConnectionRules
        {
            get { return _ioConnectionRules; }
            private set
            {
                _ioConnectionRules = value;
            }
        }

        public IStagePositionWithCamera SelectedStagePosition
        {
            get { return _selectedStagePosition; }
            set
            {
                // Only a different position starts the cascade, and passing null clears the camera
                // as well.
                if (_selectedStagePosition != value)
                {
                    _selectedStagePosition = value;
                    RaisePropertyChanged();
                    SelectedCamera = _selectedStagePosition?.Camera;             // camera selection depends on stage position selection
                }
            }
        }

        public IOConnectionRule IOConnectionRuleBoundToVacuumButton1 { get { return GetProperty<IOConnectionRule>(); } set { SetProperty(value); } }
        public IOConnectionRule IOConnectionRuleBoundToVacuumButton2 { get { return GetProperty<IOConnectionRule>(); } set { SetProperty(value); } }

        public double TravelDistance { get { return GetProperty<double>(); } set { SetProperty(value); } }

        public double MovementSpeed { get { return GetProperty<double>(); } set { SetProperty(value); } }

        public string DistanceUnitWithBrackets { get; private set; }
        public string SpeedUnitWithBrackets { get; private set; }

        public ICameraServiceUi SelectedCamera
        {
            get { return _selectedCamera; }
            set
            {
                // Three transitions rebuild the preview: none to one, one to none, and one camera
                // to a camera with another serial number. A new instance with the same serial
                // number leaves the old instance in the field, and null replacing null does
                // nothing.
                if (_selectedCamera == null && value != null)    // from nothing to something
                {
                    _selectedCamera = value;
                    RaisePropertyChanged();
                    SetCameraPreviewFromSelectedCamera();
                }
                else if (_selectedCamera != null && value == null)   // from something to nothing
                {
                    _selectedCamera = value;
                    RaisePropertyChanged();
                    SetCameraPreviewFromSelectedCamera();
                }
                else if (_selectedCamera != null && _selectedCamera.GetSerialNumber() != value.GetSerialNumber())   // from something to something else
                {
                    _selectedCamera = value;
                    RaisePropertyChanged();
                    SetCameraPreviewFromSelectedCamera();
                }

                // This part runs on every assignment, even when the camera did not change, and
                // re-reads the focus distances; a missing tester or focus service yields 0.
                var cameraSerialNumber = _selectedCamera?.GetSerialNumber();

                if (cameraSerialNumber != null)
                {
                    RecordSettings.CameraSerialNumber = cameraSerialNumber;

                    // These writes go through RecordSettings' setters, which forward to its
                    // FocusService. During construction FocusService is still null, so nothing is
                    // forwarded.
                    RecordSettings.TravelDistance = Tester?.CameraFocusService?.GetMaximumSearchDistance(cameraSerialNumber) ?? 0;
                    RecordSettings.FrameDistance = Tester?.CameraFocusService?.GetDistanceBetweenConsecutiveFrames(cameraSerialNumber) ?? 0;
                }
            }
        }

        UIElement _cameraPreview;

        public UIElement CameraPreview
        {
            get { return _cameraPreview; }
            set
            {
                _cameraPreview = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The preview control and the provider cast from it are assigned together inside one
        /// delegate passed to TaskServices.PerformInvokeDispatcherAction, so both are updated in
        /// the same step.
        /// </summary>
        internal void SetCameraPreviewFromSelectedCamera()
        {
            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                CameraPreview = GetUserControlCameraAndFiducialRecognitionParameters();

                FiducialoffsetProvider = CameraPreview as IFiducialOffsetProvider;
            }, nameof(SetCameraPreviewFromSelectedCamera), true);
        }

        internal UIElement GetUserControlCameraAndFiducialRecognitionParameters()
        {
            // With no camera there is no preview, and the provider becomes null as well.
            if (SelectedCamera != null)
            {
                return Tester.GetUserControlCameraAndFiducialRecognitionParameters(_userRightsEvaluator, SelectedCamera, null,
                    true, true, false, true, true, false, true, null);
            }

            return null;
        }

        #endregion

        #region Constructor
        public TableMapModel(ITester tester, IEnumerable<IStagePositionWithCamera> stagePositionsWithCamera, IUserRightsEvaluator userRightsEvaluator)
        {
            TableSettings = new TableSettings();

            RecordSettings = new RecordSettings();

            CornerPositions = new CornerPositions();

            _userRightsEvaluator = userRightsEvaluator;

            Tester = tester;

            // Only the X and Y maxima are used. The slower axis bounds the default movement speed,
            // so 0.2 and 0.15 give 0.15.
            Tester.GetMaxSpeeds(out var maximalSpeedX, out var maximalSpeedY, out var maximalSpeedZ);

            MovementSpeed = Math.Min(maximalSpeedX, maximalSpeedY);


            // Picks the entry whose stage position equals the tester's current one, or null if
            // none does. This runs the selection cascade, so RecordSettings must already exist.
            SelectedStagePosition = stagePositionsWithCamera.FirstOrDefault(s => s.StagePosition == tester.CurrentStagePosition);

            StagePositionsWithcamera = stagePositionsWithCamera;

            IOConnectionRules = tester.IOConnectionRules;

            // The first IO rule drives vacuum button 1. A second rule, if present, drives button 2
            // and enables it; otherwise Vacuum2Available keeps its default false and button 2
            // stays null.
            IOConnectionRuleBoundToVacuumButton1 = IOConnectionRules?.FirstOrDefault();

            if (IOConnectionRules?.Count() > 1)
            {
                IOConnectionRuleBoundToVacuumButton2 = IOConnectionRules.ElementAt(1);
                Vacuum2Available = true;
            }

            DistanceUnitWithBrackets = UnitLengthPreset.UnitInBrackets;
            // For a length unit of mm and a time unit of s this reads [mm/s].
            SpeedUnitWithBrackets = "[" + UnitLengthPreset.Unit + "/" + UnitTimePreset.Unit + "]";

            RecordSettings.FocusService = tester.CameraFocusService;
        }
        #endregion
    }
}
