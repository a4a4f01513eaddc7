/*
 * Records four Z heights (safe, alignment, lower limit and sample) from the current tool tip
 * position, drives the stage back to any of them, and moves the stage between the forward position
 * and the default camera position. Each Refresh method reads a height through GetHeight and stores
 * it in a bound property that raises a change notification. Each matching GoTo method passes the
 * stored value to GoToHeight. Both helpers correct for the sensor-specific tool-to-camera offset
 * in opposite directions, so a stored height leads back to the same tip Z. All hardware calls go
 * through _tester inside Task.Run.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.CameraService.Common;
using WELRORA.BaseClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.ViewModels
{
    public class ViewModelInsertEasyAutomation : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Only the constructor guards against a null tester; every other member dereferences
        /// _tester directly.
        /// </summary>
        private WELRORA.SharedClasses.ITester _tester;


        /// <summary>
        /// All four are 0 until a Refresh call stores a reading, so GoTo before Refresh targets tip
        /// Z equal to the offset alone.
        /// </summary>
        private double _safeHeight, _alignmentHeight, _lowerLimit, _sampleHeight;

        private bool _pull = true;
        /// <summary>
        /// Matches the default _pull of true, but the constructor always overwrites both through
        /// the Pull setter.
        /// </summary>
        private string _goToCameraPositionStepNr = "7";

        public ViewModelInsertEasyAutomation(WELRORA.SharedClasses.ITester tester)
        {
            _tester   = tester;
            // A null tester, a missing sensor assembly or a non-pull sensor all give false, which
            // sets the step number to "6".
            Pull = _tester?.CurrentlyActiveSensorAssembly?.Sensor is IPullSensor;
        }

        /// <summary>
        /// ForwardPosition is also the target of GoToToolPosition, so this is true right after that
        /// move succeeds.
        /// </summary>
        public bool CurrentStagePositionIsMicroscope =>
            _tester.CurrentStagePosition == StagePosition.ForwardPosition;

        /// <summary>
        /// True only when the current stage position has a camera and that same camera instance
        /// appears in the computer-vision camera list.
        /// </summary>
        public bool CurrentStagePositionIsValid
        {
            get
            {
                WELRORA.NuGet.CameraService.Common.ServiceUI.ICameraServiceUi camera =
                    _tester.CameraFromStagePosition(_tester.CurrentStagePosition);
                if (camera != null)
                {
                    System.Collections.Generic.IEnumerable<WELRORA.SharedClasses.CameraStagePositionPair> enumerableCameraStagePositionPair =
                        _tester.GetAllCamerasUsedForComputerVision();
                    if (enumerableCameraStagePositionPair != null && enumerableCameraStagePositionPair.Count() > 0 &&
                        enumerableCameraStagePositionPair.FirstOrDefault(c => c.Camera == camera) != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool Pull
        {
            get { return _pull; }
            set
            {
                _pull = value;
                // The step number is updated and announced before "Pull" itself is announced.
                GoToCameraPositionStepNr = value ? "7" : "6";
                OnPropertyChanged("Pull");
            }
        }


        public double SafeHeight
        {
            get { return _safeHeight; }
            set
            {
                _safeHeight = value;
                OnPropertyChanged("SafeHeight");
            }
        }

        public double AlignmentHeight
        {
            get { return _alignmentHeight; }
            set
            {
                _alignmentHeight = value;
                OnPropertyChanged("AlignmentHeight");
            }
        }

        public double LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                _lowerLimit = value;
                OnPropertyChanged("LowerLimit");
            }
        }

        public double SampleHeight
        {
            get { return _sampleHeight; }
            set
            {
                _sampleHeight = value;
                OnPropertyChanged("SampleHeight");
            }
        }

        public string GoToCameraPositionStepNr
        {
            get { return _goToCameraPositionStepNr; }
            set
            {
                _goToCameraPositionStepNr = value;
                OnPropertyChanged("GoToCameraPositionStepNr");
            }
        }

        /// <summary>
        /// Exceptions from the move are not caught here, so they reach the awaiting caller, unlike
        /// GoToDefaultCameraPosition.
        /// </summary>
        public async Task GoToToolPosition(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask("Go to tool position");
                _tester.PerformAction(() => { _tester.ToStagePosition(StagePosition.ForwardPosition); },
                    cancellationToken);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Failures are passed to HandleException and swallowed, so the returned task completes
        /// normally.
        /// </summary>
        public async Task GoToDefaultCameraPosition(CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                Utils45.LogStartBackgroundTask("Go to camera position");
                try
                {
                    _tester.PerformAction(
                        () => { _tester.ToStagePosition(_tester.GetDefaultCameraStagePosition()); },
                        cancellationToken);
                }
                catch (Exception ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Because of ConfigureAwait(false), the property assignment and its notification may run
        /// on a thread-pool thread rather than the caller's.
        /// </summary>
        public async Task RefreshSafeHeight()
        {
            Utils45.LogFunctionCall(this);
            double toolZPosition = await GetHeight().ConfigureAwait(false);
            
            SafeHeight = toolZPosition;
        }

        public async Task GoToSafeHeight()
        {
            Utils45.LogFunctionCall(this);
            await GoToHeight(SafeHeight).ConfigureAwait(false);
        }

        public async Task RefreshAlignmentHeight()
        {
            Utils45.LogFunctionCall(this);
            double toolZPosition = await GetHeight().ConfigureAwait(false);
            AlignmentHeight = toolZPosition;
        }

        public async Task GoToAlignmentHeight()
        {
            Utils45.LogFunctionCall(this);
            await GoToHeight(AlignmentHeight).ConfigureAwait(false);
        }

        public async Task RefreshLowerLimit()
        {
            Utils45.LogFunctionCall(this);
            double toolZPosition = await GetHeight().ConfigureAwait(false);
            
            LowerLimit = toolZPosition;
        }

        public async Task GoToLowerLimit()
        {
            Utils45.LogFunctionCall(this);
            await GoToHeight(LowerLimit).ConfigureAwait(false);
        }

        public async Task RefreshSampleHeight()
        {
            Utils45.LogFunctionCall(this);
            double toolZPosition = await GetHeight().ConfigureAwait(false);
            
            SampleHeight = toolZPosition;
        }

        public async Task GoToSampleHeight()
        {
            Utils45.LogFunctionCall(this);
            await GoToHeight(SampleHeight).ConfigureAwait(false);
        }

        /// <summary>
        /// Swallows exceptions after handling them, so awaiting GoTo callers cannot tell a failed
        /// move from a successful one.
        /// </summary>
        private async Task GoToHeight(double height)
        {
            await Task.Run(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask();
                    // X and Y come from the current tip position unchanged, so only Z moves.
                    Position currentTipPosition = _tester.GetPosition(false);
                    var offsetTipCam = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(
                        _tester.CurrentStagePosition, currentTipPosition, true);
                    // Inverse of GetHeight: with offset z 2.0, stored height 10.5 gives target tip
                    // z 12.5.
                    currentTipPosition.z = height + offsetTipCam.z;   
                    _tester.WrapAroundJoyStick(() => { _tester.GotoPositionMaxSpeed(currentTipPosition); }, true, true,
                        false);
                }
                catch (Exception ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                }
            }).ConfigureAwait(false);
        }

        private async Task<double> GetHeight()
        {
            // Exceptions are handled here and then rethrown, so a failed read stores no height.
            double height = new double();
            await Task.Run(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask();
                    Position currentTipPosition = _tester.GetPosition(false);
                    var offsetTipCam = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(
                        _tester.CurrentStagePosition, currentTipPosition, true);
                    // Example: tip z 12.5 with offset z 2.0 gives a stored height of 10.5.
                    height = currentTipPosition.z - offsetTipCam.z;
                }
                catch (Exception ex)
                {
                    WELRORA.UtilsManaged.Utils.HandleException(ex, false);
                    throw;
                }
            }).ConfigureAwait(false);
            // Read only after the awaited task finishes, so the value written inside the lambda is
            // complete.
            return height;
        }
    }
}
