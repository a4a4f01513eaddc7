/*
 * Runs an alignment wizard that steps the tester's X and Y linear axes, compares how far an axis
 * was commanded to move with the fiducial offset read afterwards, and derives an encoder
 * calibration factor from each such measurement. Initialize must run after construction and before
 * any command, because every command reads TableMapAlignmentModel and the joystick speed lists
 * that Initialize fills. Each axis keeps its own start position, the signed distance moved by
 * pitch steps since that start, and its list of measurements. IsXAxisSelected picks which axis the
 * save, go-to-start, refresh and measure commands act on. Saving a factor for an axis clears that
 * axis's start position, distance and measurements.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TableMapSetupWizard.Models;
using WELRORA.Wpf.MVVM;
using RelayCommand = WELRORA.NuGet.MVVM.Commands.RelayCommand;
using DelegateCommand = WELRORA.NuGet.MVVM.Commands.DelegateCommand;
using AsyncRelayCommand = WELRORA.NuGet.MVVM.Commands.AsyncRelayCommand;

namespace WELRORA.TableMapSetupWizard.ViewModels
{
    /// <summary>
    /// View model bound by the wizard window; most motion calls go through
    /// tester.WrapAroundJoyStick and cast the tester to the interface each call needs.
    /// </summary>
    public class ViewModelTableMapAlignment : BindableBase
    {
        /// <summary>
        /// Passed to SaveEncoderCalibrationFactor so it replaces the bound factor of the selected
        /// axis instead of using it.
        /// </summary>
        private const double
            ConstantEncoderFactorOne =
                1.0; //sets calibration factor to one -> when encoder reads array has moved one micron without calibration factor

        /// <summary>
        /// Joystick speeds read from the tester at setup; reassigning them unblocks all directions.
        /// </summary>
        private IList<double> _rememberedJoystickSpeeds;
        /// <summary>
        /// Copy of the remembered speeds with index 0 zeroed, assigned to block X; left unset when
        /// fewer than two speeds were returned.
        /// </summary>
        private IList<double> _blockedXJoystickSpeeds;
        /// <summary>
        /// Copy of the remembered speeds with index 1 zeroed, assigned to block Y.
        /// </summary>
        private IList<double> _blockedYJoystickSpeeds;
        /// <summary>
        /// Signed sum of X pitch steps since the start position; MeasureAlignment uses it as the
        /// expected distance, and goto, refresh and save reset it to zero.
        /// </summary>
        private double _distanceToStartPositionX;
        private double _distanceToStartPositionY;

        public TableMapModel TableMapAlignmentModel { get; private set; }

        /// <summary>
        /// X measurements in the order taken; each add recomputes DeltaOffset over the whole list.
        /// </summary>
        public DispatchedObservableCollection<AlignmentMeasurement> AlignmentMeasurementsX { get; } =
            new DispatchedObservableCollection<AlignmentMeasurement>();

        public DispatchedObservableCollection<AlignmentMeasurement> AlignmentMeasurementsY { get; } =
            new DispatchedObservableCollection<AlignmentMeasurement>();

        public bool XDirectionJoysticksBlocked
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool YDirectionJoysticksBlocked
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        /// <summary>
        /// True routes save, goto, refresh and measure to X; false routes them to Y.
        /// </summary>
        public bool IsXAxisSelected
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        /// <summary>
        /// Step size of the X pitch commands; Initialize sets it to 0.01.
        /// </summary>
        public double XMovePitch
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public bool IsXStartPositionSet
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool IsYStartPositionSet
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        /// <summary>
        /// Absolute X position captured by RefreshPosition and targeted by GotoPosition; stays 0
        /// until captured and is reset to 0 when an X factor is saved.
        /// </summary>
        public double XStartPosition
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public double YStartPosition
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public double YMovePitch
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        /// <summary>
        /// Loaded from the tester's first linear axis in Initialize, editable through binding, and
        /// written back by the save commands.
        /// </summary>
        public double EncoderCalibrationFactorX
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public double EncoderCalibrationFactorY
        {
            get => GetProperty<double>();
            set => SetProperty(value);
        }

        public CameraVacuumSelectionViewModel CameraVacuumSelectionViewModel
        {
            get => GetProperty<CameraVacuumSelectionViewModel>();
            set => SetProperty(value);
        }

        public ICommand AllDirectionsForJoysticksAllowedCommand { get; private set; }

        public ICommand BlockXDirectionForJoysticksCommand { get; private set; }

        public ICommand BlockYDirectionForJoysticksCommand { get; private set; }

        public ICommand CloseTableMapAlignmentWizardCommand { get; private set; }

        public ICommand MoveToBackWithSetDistanceCommand { get; private set; }

        public ICommand MoveToFrontWithSetDistanceCommand { get; private set; }

        public ICommand MoveToLeftWithSetDistanceCommand { get; private set; }

        public ICommand MoveToRightWithSetDistanceCommand { get; private set; }

        public ICommand SelectedCameraStagePositionChangedCommand { get; private set; }

        public ICommand ZeroRelativePositionsCommand { get; private set; }

        public ICommand SetEncoderCalibrationFactorToOneCommand { get; private set; }

        public ICommand SaveEncoderCalibrationFactorCommand { get; private set; }

        public ICommand GoToStartPositionCommand { get; private set; }

        public ICommand RefreshStartPositionCommand { get; private set; }

        public ICommand RefreshYPositionCommand { get; private set; }

        public ICommand MoveXAxisToLeftWithPitchCommand { get; private set; }

        public ICommand MoveXAxisToRightWithPitchCommand { get; private set; }

        public ICommand MoveYAxisToBackWithPitchCommand { get; private set; }

        public ICommand MoveYAxisToFrontWithPitchCommand { get; private set; }

        public ICommand MeasureAlignmentCommand { get; private set; }

        /// <summary>
        /// Commands exist from construction, but they dereference TableMapAlignmentModel, so they
        /// only work once Initialize has run.
        /// </summary>
        public ViewModelTableMapAlignment()
        {
            InitCommands();
        }

        /// <summary>
        /// Assumes tester.AxesLinear has at least two entries, index 0 being X and index 1 Y. The
        /// model must be created before JoystickSpeedSetup, which reads
        /// TableMapAlignmentModel.Tester.
        /// </summary>
        public void Initialize(ITester tester, IEnumerable<IStagePositionWithCamera> stagePositionsWithCamera,
            IUserRightsEvaluator userRightsEvaluator)
        {
            TableMapAlignmentModel = new TableMapModel(tester, stagePositionsWithCamera, userRightsEvaluator);

            IsXAxisSelected = true;
            XMovePitch = 0.01;
            YMovePitch = 0.01;

            EncoderCalibrationFactorX = tester.AxesLinear[0].CalibrationFactor;
            EncoderCalibrationFactorY = tester.AxesLinear[1].CalibrationFactor;

            JoystickSpeedSetup();

            CameraVacuumSelectionViewModel = new CameraVacuumSelectionViewModel(TableMapAlignmentModel);
        }

        /// <summary>
        /// SaveEncoderCalibrationFactorCommand saves the bound factor, while
        /// SetEncoderCalibrationFactorToOneCommand forces 1.0; both act on the selected axis only.
        /// </summary>
        protected virtual void InitCommands()
        {
            AllDirectionsForJoysticksAllowedCommand = new RelayCommand(AllDirectionsForJoysticksAllowed);
            BlockXDirectionForJoysticksCommand = new RelayCommand(BlockXDirectionForJoysticks);
            BlockYDirectionForJoysticksCommand = new RelayCommand(BlockYDirectionForJoysticks);
            // CloseTableMapAlignmentWizard is called here once to obtain the action; the command
            // parameter reaches that action at execution.
            CloseTableMapAlignmentWizardCommand = new DelegateCommand(CloseTableMapAlignmentWizard());

            MoveToLeftWithSetDistanceCommand = new AsyncRelayCommand(MoveToLeftWithSetDistance);
            MoveToRightWithSetDistanceCommand = new AsyncRelayCommand(MoveToRightWithSetDistance);
            MoveToBackWithSetDistanceCommand = new AsyncRelayCommand(MoveToBackWithSetDistance);
            MoveToFrontWithSetDistanceCommand = new AsyncRelayCommand(MoveToFrontWithSetDistance);

            SelectedCameraStagePositionChangedCommand = new AsyncRelayCommand(SelectedCameraStagePositionChanged);
            ZeroRelativePositionsCommand = new RelayCommand(ZeroRelativePositions);
            SetEncoderCalibrationFactorToOneCommand = new AsyncRelayCommand(SetEncoderCalibrationFactorToOne);
            SaveEncoderCalibrationFactorCommand = new AsyncRelayCommand(SetEncoderCalibrationFactor);
            GoToStartPositionCommand = new AsyncRelayCommand(GotoPosition);
            RefreshStartPositionCommand = new AsyncRelayCommand(RefreshPosition);

            MeasureAlignmentCommand = new AsyncRelayCommand(MeasureAlignment);

            MoveXAxisToLeftWithPitchCommand = new AsyncRelayCommand(MoveXAxisToLeftWithPitch);
            MoveXAxisToRightWithPitchCommand = new AsyncRelayCommand(MoveXAxisToRightWithPitch);
            MoveYAxisToBackWithPitchCommand = new AsyncRelayCommand(MoveYAxisToBackWithPitch);
            MoveYAxisToFrontWithPitchCommand = new AsyncRelayCommand(MoveYAxisToFrontWithPitch);
        }

        /// <summary>
        /// The lists are built with new List so zeroing a blocked copy leaves the remembered speeds
        /// untouched; for example speeds [5, 5, 3] give blocked X [0, 5, 3] and blocked Y [5, 0,
        /// 3].
        /// </summary>
        protected virtual void JoystickSpeedSetup()
        {
            _rememberedJoystickSpeeds = ((ILinearMoveApi) TableMapAlignmentModel.Tester).GetCurrentJoystickSpeeds();
            if (_rememberedJoystickSpeeds != null && _rememberedJoystickSpeeds.Count >= 2)
            {
                _blockedXJoystickSpeeds = new List<double>(_rememberedJoystickSpeeds);
                _blockedXJoystickSpeeds[0] = 0;

                _blockedYJoystickSpeeds = new List<double>(_rememberedJoystickSpeeds);
                _blockedYJoystickSpeeds[1] = 0;
            }
        }

        /// <summary>
        /// Restores the speeds captured at setup, undoing either block.
        /// </summary>
        protected virtual void AllDirectionsForJoysticksAllowed()
        {
            ((IGeneralControlApi) TableMapAlignmentModel.Tester).AssignProperJoystickSpeeds(_rememberedJoystickSpeeds);
        }

        protected virtual void BlockXDirectionForJoysticks()
        {
            ((IGeneralControlApi) TableMapAlignmentModel.Tester).AssignProperJoystickSpeeds(_blockedXJoystickSpeeds);
        }

        protected virtual void BlockYDirectionForJoysticks()
        {
            ((IGeneralControlApi) TableMapAlignmentModel.Tester).AssignProperJoystickSpeeds(_blockedYJoystickSpeeds);
        }

        /// <summary>
        /// Acts only when the parameter is a Window; joystick speeds are restored before closing so
        /// the tester is not left with one direction blocked.
        /// </summary>
        protected virtual Action<object> CloseTableMapAlignmentWizard()
        {
            return x =>
            {
                if (x is Window window)
                {
                    AllDirectionsForJoysticksAllowed();
                    window.Close();
                }
            };
        }

        /// <summary>
        /// Sign convention for these and the pitch moves: left is negative X, right positive X,
        /// back positive Y, front negative Y. Set-distance moves do not add to the
        /// distance-to-start sums, so they do not count toward a measurement.
        /// </summary>
        protected virtual void MoveToLeftWithSetDistance()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() => ((ILinearMoveApi) tester).LinearAxisMoveRelative(LinearAxis.X,
                -TableMapAlignmentModel.TravelDistance, TableMapAlignmentModel.MovementSpeed));
        }

        protected virtual void MoveToRightWithSetDistance()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() => ((ILinearMoveApi) tester).LinearAxisMoveRelative(LinearAxis.X,
                TableMapAlignmentModel.TravelDistance, TableMapAlignmentModel.MovementSpeed));
        }

        protected virtual void MoveToBackWithSetDistance()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() => ((ILinearMoveApi) tester).LinearAxisMoveRelative(LinearAxis.Y,
                TableMapAlignmentModel.TravelDistance, TableMapAlignmentModel.MovementSpeed));
        }

        protected virtual void MoveToFrontWithSetDistance()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() => ((ILinearMoveApi) tester).LinearAxisMoveRelative(LinearAxis.Y,
                -TableMapAlignmentModel.TravelDistance, TableMapAlignmentModel.MovementSpeed));
        }

        /// <summary>
        /// Moves the stage to the stage position currently selected in the model.
        /// </summary>
        protected virtual void SelectedCameraStagePositionChanged()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() =>
                ((ICameraControl) tester).SetStagePosition(TableMapAlignmentModel.SelectedStagePosition.StagePosition));
        }

        /// <summary>
        /// Resets the tester's relative positions; the stored start positions and distance sums
        /// here are unchanged.
        /// </summary>
        protected virtual void ZeroRelativePositions()
        {
            ((IResetRelativePositions) TableMapAlignmentModel.Tester).ResetRelativePositions();
        }

        /// <summary>
        /// Writes the X factor to the tester, then drops the X start position, distance and
        /// measurements so later measurements are not mixed with ones taken under the previous
        /// factor.
        /// </summary>
        private void SaveCalibrationFactorForXAxis(ITester tester, double encoderCalibrationFactorX)
        {
            tester.SetCalibrationFactorAxis(LinearAxis.X, encoderCalibrationFactorX);
            XStartPosition = 0;
            _distanceToStartPositionX = 0;
            AlignmentMeasurementsX.Clear();
        }

        /// <summary>
        /// Same as the X variant, for Y.
        /// </summary>
        private void SaveCalibrationFactorForYAxis(ITester tester, double encoderCalibrationFactorY)
        {
            tester.SetCalibrationFactorAxis(LinearAxis.Y, encoderCalibrationFactorY);
            YStartPosition = 0;
            _distanceToStartPositionY = 0;
            AlignmentMeasurementsY.Clear();
        }

        protected virtual void SetEncoderCalibrationFactorToOne()
        {
            SaveEncoderCalibrationFactor(ConstantEncoderFactorOne);
        }

        protected virtual void SetEncoderCalibrationFactor()
        {
            SaveEncoderCalibrationFactor();
        }

        /// <summary>
        /// A null factor keeps the bound value, so only the tester is updated; a given factor also
        /// overwrites the bound property first. StoreConfiguration runs after the wrapped block for
        /// either axis.
        /// </summary>
        protected virtual void SaveEncoderCalibrationFactor(double? factor = null)
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() =>
            {
                if (IsXAxisSelected)
                {
                    EncoderCalibrationFactorX = factor ?? EncoderCalibrationFactorX;
                    SaveCalibrationFactorForXAxis(tester, EncoderCalibrationFactorX);
                }
                else
                {
                    EncoderCalibrationFactorY = factor ?? EncoderCalibrationFactorY;
                    SaveCalibrationFactorForYAxis(tester, EncoderCalibrationFactorY);
                }
            });
            tester.StoreConfiguration();
        }

        /// <summary>
        /// Absolute move to the stored start of the selected axis; if no start was captured that
        /// target is 0. The distance sum is zeroed so pitch steps count from the start again.
        /// </summary>
        protected virtual void GotoPosition()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() =>
            {
                if (IsXAxisSelected)
                {
                    ((ILinearMoveApi) tester).LinearAxisMoveAbsolute(LinearAxis.X, XStartPosition,
                        TableMapAlignmentModel.MovementSpeed);
                    _distanceToStartPositionX = 0;
                }
                else
                {
                    ((ILinearMoveApi) tester).LinearAxisMoveAbsolute(LinearAxis.Y, YStartPosition,
                        TableMapAlignmentModel.MovementSpeed);
                    _distanceToStartPositionY = 0;
                }
            });
        }

        /// <summary>
        /// Captures the current position of the selected axis as its start and zeroes its distance
        /// sum, marking the start as set.
        /// </summary>
        protected virtual void RefreshPosition()
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() =>
            {
                if (IsXAxisSelected)
                {
                    XStartPosition = ((ILinearMoveApi) tester).LinearAxisGetPosition(LinearAxis.X);
                    _distanceToStartPositionX = 0;
                    IsXStartPositionSet = true;
                }
                else
                {
                    YStartPosition = ((ILinearMoveApi) tester).LinearAxisGetPosition(LinearAxis.Y);
                    _distanceToStartPositionY = 0;
                    IsYStartPositionSet = true;
                }
            });
        }

        /// <summary>
        /// Pitch moves use the same sign convention as the set-distance moves but step by
        /// XMovePitch or YMovePitch.
        /// </summary>
        protected virtual void MoveXAxisToLeftWithPitch()
        {
            MoveAxisWithPitch(LinearAxis.X, -XMovePitch);
        }

        protected virtual void MoveXAxisToRightWithPitch()
        {
            MoveAxisWithPitch(LinearAxis.X, XMovePitch);
        }

        protected virtual void MoveYAxisToBackWithPitch()
        {
            MoveAxisWithPitch(LinearAxis.Y, YMovePitch);
        }

        protected virtual void MoveYAxisToFrontWithPitch()
        {
            MoveAxisWithPitch(LinearAxis.Y, -YMovePitch);
        }

        /// <summary>
        /// The distance is added after the move call returns. Example: starting at zero, three
        /// right steps of 0.01 give 0.03, and one left step then gives 0.02.
        /// </summary>
        private void MoveAxisWithPitch(LinearAxis axis, double distance)
        {
            var tester = TableMapAlignmentModel.Tester;
            tester.WrapAroundJoyStick(() =>
            {
                ((ILinearMoveApi) tester).LinearAxisMoveRelative(axis, distance,
                    TableMapAlignmentModel.MovementSpeed);
                if (axis == LinearAxis.X)
                {
                    _distanceToStartPositionX += distance;
                }
                else if (axis == LinearAxis.Y)
                {
                    _distanceToStartPositionY += distance;
                }
            });
        }

        /// <summary>
        /// Takes the fiducial offset of the selected axis at this moment and pairs it with that
        /// axis's distance moved since start.
        /// </summary>
        protected virtual void MeasureAlignment()
        {
            if (IsXAxisSelected)
            {
                AddAlignmentMeasurement(AlignmentMeasurementsX, _distanceToStartPositionX,
                    TableMapAlignmentModel.FiducialoffsetProvider.OffsetX);
            }
            else
            {
                AddAlignmentMeasurement(AlignmentMeasurementsY, _distanceToStartPositionY,
                    TableMapAlignmentModel.FiducialoffsetProvider.OffsetY);
            }
        }

        /// <summary>
        /// Ratio of measured to expected distance; for example expected 0.03 and measured 0.0303
        /// give 1.01. The caller never passes an expected distance within 0.000001 of zero.
        /// </summary>
        private double CalculateEncoderCalibrationFactor(double expectedDistance, double measuredDistance)
        {
            return measuredDistance / expectedDistance;
        }

        /// <summary>
        /// Measured distance is expected distance plus offset; for example expected 0.02 and offset
        /// 0.0004 give 0.0204 and factor 1.02.
        /// </summary>
        private void AddAlignmentMeasurement(DispatchedObservableCollection<AlignmentMeasurement> alignmentMeasurements,
            double expectedDistance, double offset)
        {
            // Any expected distance whose magnitude is below this is skipped, which ignores
            // measurements taken at the start position and avoids dividing by a near-zero value.
            var threshold = 0.000001;
            if (expectedDistance >= 0 && expectedDistance < threshold)
            {
                return;
            }
            else if (expectedDistance < 0 && expectedDistance > -threshold)
            {
                return;
            }

            var absoluteDistance = expectedDistance + offset;

            alignmentMeasurements.Add(new AlignmentMeasurement
            {
                Distance = expectedDistance,
                Offset = offset,
                MeasuredDistance = absoluteDistance,
                EncoderCalibrationFactor = CalculateEncoderCalibrationFactor(expectedDistance, absoluteDistance)
            });

            // Deltas are recomputed over the whole list after each add.
            UpdateDeltaOffsets(alignmentMeasurements);
        }

        /// <summary>
        /// Each DeltaOffset is the change from the previous measurement's offset, and the first
        /// takes its own offset; offsets [0.0004, 0.0009, 0.0011] give deltas [0.0004, 0.0005,
        /// 0.0002].
        /// </summary>
        private void UpdateDeltaOffsets(DispatchedObservableCollection<AlignmentMeasurement> alignmentMeasurements)
        {
            if (alignmentMeasurements == null || alignmentMeasurements.Count == 0)
            {
                return;
            }

            // Holds the offset of the element before the current one while the loop walks the
            // list.
            var previousOffsetOfPreviousMeasurement = 0.0;

            for (var i = 0; i < alignmentMeasurements.Count; i++)
            {
                var measurement = alignmentMeasurements[i];
                if (i == 0)
                {
                    measurement.DeltaOffset = measurement.Offset;
                }
                else
                {
                    measurement.DeltaOffset = measurement.Offset - previousOffsetOfPreviousMeasurement;
                }

                previousOffsetOfPreviousMeasurement = measurement.Offset;
            }
        }
    }
}
