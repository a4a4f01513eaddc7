/*
 * View model for the change-tool dialog. It exposes the tool and an optional rotational axis to
 * bindings, plus commands for homing, resetting relative position indicators, taking the axis
 * offset from the encoder, saving, and running concentricity wizards. At construction and after
 * each store, it takes a snapshot of the tool's name, limits and dimensions and of the axis offset
 * and concentricity values. UnsavedChanges compares the live values with that snapshot, and Cancel
 * writes the snapshot back. The save and wizard commands expect the hosting window as their
 * command parameter and do nothing for any other parameter.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WELRORA.Wpf.MVVM;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.CondorSigma;
using WELRORA.CondorSigmaSensor;
using WELRORA.SensorAssemblies.Views;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.SensorAssemblies.ViewModels
{
    public class ViewModelChangeTool : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Save stores it only when it implements ISelfStorable.
        /// </summary>
        private readonly ISensorAssembly _sensorAssembly;
        /// <summary>
        /// Used only by the homing command, which skips Home when this is null.
        /// </summary>
        private readonly IMeasurementUnit measurementUnit;

        
        // Store the original values so we can restore them if the user cancels this:
        private string _orgToolName;
        private double _orgToolMaxValue;
        private double _orgToolCollisionDetectForce;
        private double _orgToolWidth;
        private double _orgToolDepth;

        /// <summary>
        /// When Axis is null these keep their defaults (0.0 and null), and UnsavedChanges compares
        /// them against 0.0 and null, so a missing axis never counts as a change.
        /// </summary>
        private double _orgAxisRotationalOffset;
        private double _orgAxisConcentricityCorrectionRotVelocityFactor;
        private BaseXYVector _orgAxisConcentricityCorrectionVector;

        //###################################################################################
        #region UI binded properties
        // Variables need for foce unit display
        public string UnitLengthInBrackets => UnitLengthPreset.UnitInBrackets;

        public string UnitAngleInBrackets => UnitAnglePreset.UnitInBrackets;

        public string UnitForceInBrackets => UnitForcePreset.UnitInBrackets;


        // Commands:
        public ICommand CommandHome { get; private set; }
        /// <summary>
        /// All six commands are assigned once, in InitCommands.
        /// </summary>
        public ICommand CommandResetRelativePositionIndicators { get; private set; }
        public ICommand CommandRefreshAxis { get; private set; }
        public ICommand CommandSave { get; private set; }
        public ICommand CommandSetConcentricityCorrection { get; private set; }
        public ICommand CommandConcentricityToolHolderWizard { get; private set; }

        // Store a refernce to UserRightEvaluator for Advanced Display Controls
        IUserRightsEvaluator _userRightsEvaluator;
        /// <summary>
        /// Raises PropertyChanged only when a different evaluator is assigned.
        /// </summary>
        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return _userRightsEvaluator; }
            set
            {
                if (_userRightsEvaluator != value)
                {
                    _userRightsEvaluator = value;
                    OnPropertyChanged("UserRightsEvaluator");
                }
            }
        }

        /// <summary>
        /// For example, if Width is edited from 10 to 12, this returns true until a store retakes
        /// the snapshot or Cancel puts 10 back. WindowChangeTool reads it when closing.
        /// </summary>
        public bool UnsavedChanges
        {
            get
            {
                return (_orgToolName != Tool.Name
                    || _orgToolMaxValue != Tool.MaxValue
                    || _orgToolCollisionDetectForce != Tool.CollisionDetectForce
                    || _orgToolWidth != Tool.Width
                    || _orgToolDepth != Tool.Depth
                    || _orgAxisRotationalOffset != (Axis?.RotationalOffset??0.0)
                    || _orgAxisConcentricityCorrectionRotVelocityFactor != (Axis?.ConcentricityCorrectionRotVelocityFactor??0.0)
                    || _orgAxisConcentricityCorrectionVector != Axis?.ConcentricityCorrectionVector);
            }
        }

        /// <summary>
        /// The commands cast it to ISimpleMoveApi or IResetRelativePositions as needed, and also
        /// read its concentricity algorithm and active assembly.
        /// </summary>
        public ITester Tester { get; private set; }

        private BaseTool _tool;
        /// <summary>
        /// The setter raises PropertyChanged even when the same instance is assigned again. The
        /// constructor fills it with an as-cast, so a tool that is not a BaseTool gives null, while
        /// the snapshot, comparison and Cancel all read its members.
        /// </summary>
        public BaseTool Tool
        {
            get { return _tool; }
            set
            {
                _tool = value;
                OnPropertyChanged("Tool");
            }
        }

        private RotationalAxisMeasurementUnit _axis;
        /// <summary>
        /// The concentricity correction command replaces this with the active sensor's axis after
        /// its wizard closes.
        /// </summary>
        public RotationalAxisMeasurementUnit Axis
        {
            get { return _axis; }
            set
            {
                _axis = value;
                OnPropertyChanged("Axis");
            }
        }

        #endregion



        //###################################################################################

        public ViewModelChangeTool(ITester tester, IMeasurementUnit measurementUnit, ISensorAssembly sensorAssembly, IUserRightsEvaluator userRightsEvaluator, RotationalAxisMeasurementUnit axis, UIElement concentricitywizard = null)
        {
            InitCommands();

            Tester = tester;
            this.measurementUnit = measurementUnit;
            this._sensorAssembly = sensorAssembly;
            this.UserRightsEvaluator = userRightsEvaluator;
            Tool = sensorAssembly.Tool as BaseTool;
            Axis = axis;


            // Must come after Tool and Axis are set, because it reads both to build the snapshot.
            StoreOriginalSettings();
        }

        private void InitCommands()
        {
            var nameToBeUsed = nameof(ViewModelChangeTool);

            this.CommandHome = new AsyncRelayCommand(new Action(PerformHoming_Cmd),nameToBeUsed + ".CommandHome");

            this.CommandRefreshAxis = new RelayCommand(new Action(RefreshAxis_Cmd), nameToBeUsed + ".RefreshAxis_Cmd", true);

            // Save_Cmd() is called here to build the action, so its OperatorLogSend runs once when
            // the command is built, not on each save. The same holds for
            // SetConcentricityCorrection_Cmd below.
            this.CommandSave = new DelegateCommand(Save_Cmd(), nameToBeUsed + ".Save_Cmd", true);

            this.CommandSetConcentricityCorrection = new DelegateCommand(SetConcentricityCorrection_Cmd(), nameToBeUsed + ".SetConcentricityCorrection_Cmd", true);

            this.CommandResetRelativePositionIndicators = new RelayCommand(new Action(ResetRelativePositionIndicators_Cmd), "CommandResetRelativePositionIndicators", true);

            this.CommandConcentricityToolHolderWizard = new DelegateCommand(ConcentricityToolHolderWizard(), nameToBeUsed + ".ConcentricityToolHolderWizard", true);
        }

        /// <summary>
        /// Tool values are always restored, and axis values only when an axis exists. They go into
        /// whatever Axis refers to now, which may be a different instance from the one in the
        /// snapshot if the correction command replaced it.
        /// </summary>
        public void Cancel()
        {
            Tool.Name = _orgToolName;
            Tool.MaxValue = _orgToolMaxValue;
            Tool.CollisionDetectForce = _orgToolCollisionDetectForce;
            Tool.Width = _orgToolWidth;
            Tool.Depth = _orgToolDepth;

            if (Axis!=null)
            {
                Axis.RotationalOffset = _orgAxisRotationalOffset;
                Axis.ConcentricityCorrectionRotVelocityFactor = _orgAxisConcentricityCorrectionRotVelocityFactor;
                Axis.ConcentricityCorrectionVector = _orgAxisConcentricityCorrectionVector;
            }
        }

        /// <summary>
        /// A null Tester skips the call because of ?.; a null measurementUnit makes the wrapped
        /// action do nothing.
        /// </summary>
        private void PerformHoming_Cmd()
        {
            Utils45.OperatorLogSend(this, "PerformHoming_Cmd");

            ((ISimpleMoveApi)Tester)?.WrapAroundJoyStick(() => measurementUnit?.Home(true), true, true, false);
        }

        private void ResetRelativePositionIndicators_Cmd()
        {
            Utils45.OperatorLogSend(this, "ResetRelativePositionIndicators_Cmd");

            // Any exception from the reset, including a failed cast of Tester, goes to the shared
            // handler instead of the command.
            try
            {
                ((IResetRelativePositions)Tester)?.ResetRelativePositions();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        /// <summary>
        /// Sets the offset to the current encoder position. A null Axis throws here, and the catch
        /// routes that to the shared handler.
        /// </summary>
        private void RefreshAxis_Cmd()
        {
            Utils45.OperatorLogSend(this, "RefreshAxis_Cmd");

            try
            {
                Axis.SetRotationalOffsetToCurrentEncoderPosition();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private Action<object> Save_Cmd()
        {
            Utils45.OperatorLogSend(this, "Save_Cmd");

            return new Action<object>(x =>
            {
                // The window is closed after doAction. If the window is WindowChangeTool and the
                // store retook the snapshot, its closing check finds no unsaved changes and does
                // not ask.
                if (x is Window w)
                {
                    new WindowModalPleaseWait(w, Properties.Resources.Please_wait_while_sensor_data_is_stored, null).doAction(() =>
                    {
                        // If the assembly is not ISelfStorable, nothing is stored and the snapshot
                        // stays old, so a following close with edits still asks for confirmation.
                        if (_sensorAssembly is ISelfStorable)
                        {
                            ((ISelfStorable)_sensorAssembly).Store();
                            StoreOriginalSettings();
                        }
                    });

                    w.Close();
                }
            });
        }

        /// <summary>
        /// Opens the tool holder wizard modally, with a new view model for the current tester,
        /// owned by the passed window. Unlike the other commands, it does no operator logging.
        /// </summary>
        private Action<object> ConcentricityToolHolderWizard()
        {
            return new Action<object>(x =>
            {
                if (x is Window w)
                {
                    var viewmodel = new ViewModelConcentricityToolHolder(Tester);

                    var wizard = new ViewWindowConcentricityToolHolder
                    {
                        DataContext = viewmodel,
                        Owner = w
                    };

                    wizard.ShowDialog();
                }                
            });
        }

        /// <summary>
        /// Picks a wizard in this order. No algorithm, or an algorithm without a Wizard, uses the
        /// default window. A Wizard that is a Window is shown as a dialog. Any other element is
        /// wrapped in a dialog titled "Concentricity Correction".
        /// </summary>
        private Action<object> SetConcentricityCorrection_Cmd()
        {
            Utils45.OperatorLogSend(this, "SetConcentricityCorrection_Cmd");

            return new Action<object>(x =>
            {
                if (x is Window w)
                {
                    try
                    {
                        IDetermineConcentricityCorrectionParameters determineConcentricityCorrectionParameters
                             = Tester.SelectedAlgorithmToDetermineConcentricityCorrectionParameters;
                        if (determineConcentricityCorrectionParameters != null)
                        {
                            if (determineConcentricityCorrectionParameters.Wizard == null)
                            {
                                // user defined wizard does not exist so we will use default:
                                UseDefaultConcentricityCorrection(w);
                            }
                            else
                            {
                                if (determineConcentricityCorrectionParameters.Wizard is Window userDefinedWindowWizard)
                                {
                                    WELRORA.Wpf.MVVM.UtilsParentWindowTracking.WrapAroundShowDialogWindow(userDefinedWindowWizard);
                                }
                                else
                                {
                                    WELRORA.Wpf.MVVM.UtilsParentWindowTracking.WrapWindowShowDialogAroundUIElement("Concentricity Correction", determineConcentricityCorrectionParameters.Wizard, true);
                                }
                            }
                        }
                        else
                        {
                            UseDefaultConcentricityCorrection(w);
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e, false);
                    }
                    finally
                    {
                        // Set Axis when wizard is closed:
                        if (Tester.CurrentlyActiveSensorAssembly?.IsValid() ?? false)
                        {
                            // This runs in the finally block, so Axis is refreshed even after a
                            // failed wizard, but only for a valid active assembly. A PullSensor or
                            // RotatingShearSensor supplies its axis; any other sensor type leaves
                            // Axis unchanged.
                            if (Tester.CurrentlyActiveSensorAssembly.Sensor is PullSensor pSensor)
                            {
                                Axis = pSensor.Axis;
                            }
                            if (Tester.CurrentlyActiveSensorAssembly.Sensor is RotatingShearSensor srSensor)
                            {
                                Axis = srSensor.Axis;
                            }
                        }
                    }

                    
                }
            });
        }

        /// <summary>
        /// The default wizard works on the current Axis and runs modally, owned by the calling
        /// window.
        /// </summary>
        void UseDefaultConcentricityCorrection(Window wx)
        {
            ViewModelSetConcentricityCorrection viewmodel = new ViewModelSetConcentricityCorrection(Tester, Axis);

            var w = new WindowSetConcentricityCorrection(viewmodel);

            w.Owner = wx;
            w.ShowDialog();
        }
        
        private void StoreOriginalSettings()
        {
            // Store the original values so we can restore them if the user cancels this:
            _orgToolName = Tool.Name;
            _orgToolMaxValue = Tool.MaxValue;
            _orgToolCollisionDetectForce = Tool.CollisionDetectForce;
            _orgToolWidth = Tool.Width;
            _orgToolDepth = Tool.Depth;

            // With a null Axis the axis fields keep their earlier values, so a previous snapshot
            // of an axis survives.
            if(Axis != null)
            {
                _orgAxisRotationalOffset = Axis.RotationalOffset;
                _orgAxisConcentricityCorrectionRotVelocityFactor = Axis.ConcentricityCorrectionRotVelocityFactor;
                _orgAxisConcentricityCorrectionVector = Axis.ConcentricityCorrectionVector;
            }
        }
    }
}
