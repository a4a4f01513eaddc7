/*
 * Runs a two-step dialog that measures a rotational axis's concentricity correction. The user
 * records a position at 0 degrees and then one at 90 degrees, and the XY shift between them
 * becomes a correction vector that is written into the axis. The two reference positions are the
 * step state: while the 0-degree one is null the dialog is at step one, once it is set the dialog
 * is at step two, and once both are set the measurement is finished. Next records the reading for
 * the current step, Back undoes the latest one, and SetRotationAsync drives the axis to the
 * current step's angle. SetupFor0Degrees and SetupFor90Degrees swap the texts, image and button
 * labels and clear the error.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.CondorSigmaSensor;
using WELRORA.MoveApi;
using WELRORA.SensorAssemblies.Views;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.SensorAssemblies.ViewModels
{
    /// <summary>
    /// Every property setter raises PropertyChanged even when the value is unchanged.
    /// </summary>
    public class ViewModelSetConcentricityCorrection : SimpleINotifyPropertyChangedImplementation
    {
        private readonly ITester _tester;
        /// <summary>
        /// Receives the computed correction vector and rotation velocity factor in Next.
        /// </summary>
        private RotationalAxisMeasurementUnit _axis;

        /// <summary>
        /// Null until a 0-degree reading within tolerance is recorded. Together with
        /// _refPosisionAt90 it selects the current step.
        /// </summary>
        private Position _refPosisionAt0 = null;
        private Position _refPosisionAt90 = null;
        private BaseXYVector _concentricityCorrectionVector;
        /// <summary>
        /// Value returned by the corrective rotation. It is copied to the axis only when that
        /// rotation does not throw.
        /// </summary>
        private double _concentricityCorrectionRotVelocityFactor;

        public ICommand CommandResetRelativePositionIndicators { get; private set; }

        #region Properties for the View

        // help text describing the action done
        private string _helpText;
        public string HelpText
        {
            get { return _helpText; }
            set
            {
                _helpText = value;
                this.OnPropertyChanged("HelpText");
            }
        }

		// help image showing what happens. Needs the full path/filename
        private string _helpImage;
        public string HelpImage
        {
            get { return _helpImage; }
            set
            {
                _helpImage = value;
                this.OnPropertyChanged("HelpImage");
            }
        }

        // text of the "Set Rotation at xxx" button, which will do different things at different steps
        private string _setRotationText;
        public string SetRotationText
        {
            get { return _setRotationText; }
            set
            {
                _setRotationText = value;
                this.OnPropertyChanged("SetRotationText");
            }
        }

        // text of the "Back / Cancel button", which will do different things at different steps
        private string _btnBackText;
        public string BtnBackText
        {
            get { return _btnBackText; }
            set
            {
                _btnBackText = value;
                this.OnPropertyChanged("BtnBackText");
            }
        }

        // text of the "Next / Done button", which will do different things at different steps
        private string _btnNextText;
        public string BtnNextText
        {
            get { return _btnNextText; }
            set
            {
                _btnNextText = value;
                this.OnPropertyChanged("BtnNextText");
            }
        }

        // visualizes the displayed error to the user
        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                this.OnPropertyChanged("ErrorText");
            }
        }

        #endregion

        public ViewModelSetConcentricityCorrection(ITester tester, RotationalAxisMeasurementUnit axis)
        {
            this._tester = tester;
            this._axis = axis;

            InitCommands();
            // Starts at the 0-degree step with both reference positions null.
            SetupFor0Degrees();
        }

        public async Task SetRotationAsync()
        {
            try
            {
                // Checked before the task starts, so a disallowed move throws here and its message
                // ends up in ErrorText.
                _tester.CheckIfAllMovesAreAllowed();
                await TaskServices.RunTask("ViewModelSetConcentricityCorrection.SetRotationAsync", delegate
                {
                    _tester.WrapAroundJoyStick(delegate
                    {
                        // Keeps the current value of every axis and replaces only p, so the only
                        // target that changes is the rotation.
                        Position pos = _tester.GetPosition(true);

                        // The target is 0 while no 0-degree reference exists, otherwise 90. After
                        // both references are recorded it still targets 90.
                        pos.p = _refPosisionAt0 == null ? 0 : 90;
                        // ApplyConcentricityCorrection is off for this move, so the correction
                        // currently stored does not shift the position being measured.
                        _tester.GotoPosition(new PositionWithEnabledAxes(pos) {ApplyConcentricityCorrection = false});
                    });
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Exceptions are shown in ErrorText and reported, not rethrown, so the awaited
                // task completes normally.
                ErrorText = ex.Message;
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// step back: depending on the step, either cancel action, clear position of 0 or return to 0 position
        /// </summary>
        /// <returns></returns>
        public bool Back()
        {
            if (_refPosisionAt0 == null)
            {
                // Cancel
                return false;
            }

            // At the 90-degree step: drop the 0-degree reading and go back to step one.
            if (_refPosisionAt90 == null)
            {
                _refPosisionAt0 = null;
                SetupFor0Degrees();
            }
            else
            {
                // Both readings are set: clear only the 90-degree one and show step two again.
                _refPosisionAt90 = null;
                SetupFor90Degrees();
            }
            return true;
        }

        /// <summary>
        /// Returns true only when the 90-degree step ends with a corrective rotation that does not
        /// throw. Recording the 0-degree reading, a rejected reading, or a call after both readings
        /// are set all return false.
        /// </summary>
        public async Task<bool> Next()
        {
            if (_refPosisionAt0 == null)
            {
                await TaskServices.RunTask("ViewModelSetConcentricityCorrection.Next, reference position is null", delegate
                {
                    // Get 0 degrees position
                    _refPosisionAt0 = _tester.GetPosition(true);

                    // Accepts the reading only if p is within 1 of 0. For example, p = -0.8
                    // passes, while p = 1.5 clears the reference and shows ErrorReference0.
                    if (Math.Abs(_refPosisionAt0.p) > 1)
                    {
                        _refPosisionAt0 = null;
                        ErrorText = Views.WindowSetConcentricityCorrectionResources.ErrorReference0;
                    }
                    else
                    {
                        SetupFor90Degrees();
                    }

                }).ConfigureAwait(false);
            }
            else if (_refPosisionAt90 == null)
            {
                var success = false;

                await TaskServices.RunTask("ViewModelSetConcentricityCorrection.Next, , reference position is not null", delegate
                {
                    //Get 90 degrees position
                    _refPosisionAt90 = _tester.GetPosition(true);

                    // Uses the same tolerance of 1 around 90. For example, p = 89.2 passes and p =
                    // 91.3 is rejected.
                    if (Math.Abs(_refPosisionAt90.p - 90) > 1)
                    {
                        _refPosisionAt90 = null;
                        ErrorText = Views.WindowSetConcentricityCorrectionResources.ErrorReference90;
                    }
                    else
                    {
                        // calculate concentricity correction
                        var sign = _tester.AxesLinear[0].MovesHead ? 1 : -1;
                        // XY displacement between the 90-degree and the 0-degree readings.
                        var d = new BaseXYVector
                        {
                            x = ((BaseXYVector)_refPosisionAt90).x - ((BaseXYVector)_refPosisionAt0).x,
                            y = ((BaseXYVector)_refPosisionAt90).y - ((BaseXYVector)_refPosisionAt0).y
                        };
                        // Turns the displacement direction by 45 degrees, clockwise or
                        // counter-clockwise depending on whether the first linear axis moves the
                        // head, then turns it a further 180 degrees.
                        var angle = d.Angle + (sign*Math.PI/4.0) + Math.PI;
                        // A 90-degree turn moves a point on a circle by a chord of radius times
                        // the square root of 2, so the radius is d.Length times sin 45°. For
                        // example, d.Length = 2 gives about 1.414.
                        var radius = d.Length * Math.Sin(Math.PI/4.0);

                        _concentricityCorrectionVector = new BaseXYVector();
                        // Polar to Cartesian. For example, radius 1.414 at angle pi gives x =
                        // -1.414 and y ≈ 0.
                        _concentricityCorrectionVector.x = radius * Math.Cos(angle);
                        _concentricityCorrectionVector.y = radius * Math.Sin(angle);
                        _axis.ConcentricityCorrectionVector = _concentricityCorrectionVector;

                        // after this we need to End the Dialog
                        _tester.WrapAroundJoyStick(delegate
                        {
                            // we want the current vector measured, so we need to rotat another 90 degrees.
                            try
                            {
                                // Rotates by -90 relative to the 90-degree reading, using the new
                                // vector and 1 as the next argument. The returned value is the
                                // velocity factor.
                                _concentricityCorrectionRotVelocityFactor = _tester.RotationalAxisMoveRelative(-90, _concentricityCorrectionVector, 1, true);
                            }
                            catch (Exception ex)
                            {
                                // note: vector is set into axis no matter what here
                                Utils.HandleException(ex);
                                // Clearing the 90-degree reading leaves the dialog at step two, so
                                // the user can call Next again.
                                _refPosisionAt90 = null;
                                ErrorText = ex.Message;
                                return;
                            }
                            // Only reached when the rotation succeeded, so the factor is fresh.
                            _axis.ConcentricityCorrectionRotVelocityFactor = _concentricityCorrectionRotVelocityFactor;
                            success = true;

                        });
                    }

                }).ConfigureAwait(false);
                // Stays false after a rejected reading or a rotation that threw.
                return success;
            }
            // Reached when both readings are already set; nothing is measured.
            return false;
        }

        /// <summary>
        /// set the UI up for the step to set the 0 degree position
        /// </summary>
        private void SetupFor0Degrees()
        {
            HelpText = Views.WindowSetConcentricityCorrectionResources.ConcentricityCorrectionHelp0Degrees;
            HelpImage = @"..\Resources\concentricity_correction_position_0.png";
            SetRotationText = Views.WindowSetConcentricityCorrectionResources.SetRotation0;
            // Clears any earlier error, including when Back returns to this step.
            ErrorText = null;
            BtnBackText = Views.WindowSetConcentricityCorrectionResources.Cancel;
            BtnNextText = Views.WindowSetConcentricityCorrectionResources.Next;
        }

        /// <summary>
        /// set the UI up for the step to set the 90 degree position
        /// </summary>
        private void SetupFor90Degrees()
        {
            HelpText = Views.WindowSetConcentricityCorrectionResources.ConcentricityCorrectionHelp90Degrees;
            HelpImage = @"..\Resources\concentricity_correction_position_90.png";
            SetRotationText = Views.WindowSetConcentricityCorrectionResources.SetRotation90;
            ErrorText = null;
            BtnBackText = Views.WindowSetConcentricityCorrectionResources.Back;
            BtnNextText = Views.WindowSetConcentricityCorrectionResources.Done;
        }

        #region commands and command actions

        private void InitCommands()
        {
            // The command runs synchronously on invocation.
            CommandResetRelativePositionIndicators = new RelayCommand(ResetRelativePositionIndicators_Command, "CommandResetRelativePositionIndicators");
        }

        private void ResetRelativePositionIndicators_Command()
        {
            // Logged before the attempt, so the request is recorded even if the reset fails.
            Utils45.OperatorLogSend(this,"ResetRelativePositionIndicators_Command");
            // A tester that does not implement IResetRelativePositions makes this command do
            // nothing.
            try
            {
                (this._tester as IResetRelativePositions)?.ResetRelativePositions();
            }
            catch (Exception ex)
            {
                // Errors here are only reported. ErrorText is left unchanged.
                Utils.HandleException(ex);
            }
        }
        #endregion

    }
}
