using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.WaferTable
{
    /// <summary>
    /// This class reflects the configuration of the wafer table MarkI.
    /// This wafer table has 1 workholder - 12 inch. The user control to operate the wafer table has base controls (applicable to all wafer table types) and a few more.
    /// </summary>
    public class WaferTableMarkI : WaferTable, IHasWaferHandle
    {
        /// <summary>
        /// Cached I/O handle; null until the string-based AssignNamesAndInitializeEventHandlers
        /// overload has found it through the connection rules.
        /// </summary>
        private IDigitalInput _waferHandleSafeInv;
        /// <summary>
        /// False: wafer handle is in a safe position
        /// </summary>
        public IDigitalInput WaferHandleSafeInv
        {
            get
            {
                return _waferHandleSafeInv;
            }
            set
            {
                if (_waferHandleSafeInv != value)
                {
                    _waferHandleSafeInv = value;
                    OnPropertyChanged("WaferHandleSafeInv");
                }
            }
        }

        /// <summary>
        /// The user control to operate this wafer table manually.
        /// </summary>
        public override UIElement UIElementManualControl
        {
            get
            {
                // A new control is built on every read, so callers should keep the instance rather
                // than read this property repeatedly.
                return new UserControlWaferTableMarkI(this, null);
            }
        }

        /// <summary>
        /// Updated only from the input's value at subscription time and from its change events, so
        /// it keeps its last value after the handlers are unsubscribed.
        /// </summary>
        private bool _waferHandleInPositionSafeForLoader;
        /// <summary>
        /// This is the inverse of WaferHandleSafeInv
        /// </summary>
        public bool WaferHandleInPositionSafeForLoader
        {
            get
            {
                return _waferHandleInPositionSafeForLoader;
            }
            private set
            {
                if (_waferHandleInPositionSafeForLoader != value)
                {
                    _waferHandleInPositionSafeForLoader = value;
                    OnPropertyChanged("WaferHandleInPositionSafeForLoader");
                }
            }
        }

        /// <summary>
        /// True: the check on the safe position of the wafer handle is bypassed. Persisted in the settings.
        /// </summary>
        public bool ByPassWaferPinsWaferHandleSafe
        {
            // The value lives in the application settings, so a bypass switched on once stays in
            // effect after a restart until it is switched off again.
            get { return Properties.Settings.Default.ByPassWaferPinsWaferHandleSafe; }
            internal set
            {
                if (Properties.Settings.Default.ByPassWaferPinsWaferHandleSafe != value)
                {
                    Properties.Settings.Default.ByPassWaferPinsWaferHandleSafe = value;
                    // Saved on every change so the persisted value never lags behind what the UI
                    // shows.
                    Properties.Settings.Default.Save();
                    OnPropertyChanged("ByPassWaferPinsWaferHandleSafe");
                }
            }
        }

        /// <summary>
        /// Creates the wafer table for the given host.
        /// </summary>
        /// <param name="vacuumDetectSwitchActionProvider"></param>
        public WaferTableMarkI(IWaferTableHost vacuumDetectSwitchActionProvider) : base(vacuumDetectSwitchActionProvider)
        {
        }

        /// <summary>
        /// Returns all digital inputs that apply to this wafer table only. They are added to the collection of digital inputs and available for assigning names or functions are connected.
        /// </summary>
        /// <returns>a list of WELRORA.SigmaInterfaces.IDigitalInput</returns>
        public override List<IDigitalInput> GetAllDigitalInputs()
        {
            List<IDigitalInput> digitalInputs = base.GetAllDigitalInputs();
            // Added even when still null, so callers of this list must allow for a null entry
            // before names have been assigned.
            digitalInputs.Add(WaferHandleSafeInv);

            return digitalInputs;
        }

        /// <summary>
        /// Connects I/O function names to digital inputs and outputs through this I/O connection rule:  "WaferTable.WaferHandleSafeInv". Then initializes the other function names (that apply to all wafer tables, the UI library).
        /// </summary>
        /// <param name="ioConnectionRules"></param>
        /// <param name="digitalInputs"></param>
        /// <param name="digitalOutputs"></param>
        public override void AssignNamesAndInitializeEventHandlers(IEnumerable<IOConnectionRule> ioConnectionRules, IEnumerable<IDigitalInput> digitalInputs, IEnumerable<IDigitalOutput> digitalOutputs)
        {
            // The base mappings are resolved first; the handle input is looked up afterwards with
            // the fully qualified name of this type.
            base.AssignNamesAndInitializeEventHandlers(ioConnectionRules, digitalInputs, digitalOutputs);

            // If no rule matches, the lookup result decides what happens here; the parameterless
            // overload below dereferences this input without a null check.
            WaferHandleSafeInv = IOConnectionRule.Find(IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "WaferHandleSafeInv"), ioConnectionRules, digitalInputs);

            // Calls the bool overload, which runs the base naming too, so the base naming runs
            // again after the base call above.
            AssignNamesAndInitializeEventHandlers(true);
        }

        /// <summary>
        ///  Assigns names to the I/Os that connect to functions at the PLC andivice-versa. Next initializes the event handlers.
        /// </summary>
        /// <param name="assign"></param>
        public override void AssignNamesAndInitializeEventHandlers(bool assign)
        {
            base.AssignNamesAndInitializeEventHandlers(assign);
            if (assign)
            {
                // Uses the same fully qualified name as the lookup so the I/O list shows which
                // function owns this input.
                WaferHandleSafeInv.DescriptionOfAssociatedFunction = IOConnectionRule.GetFullyQualifiedFunctionName(GetType(), "WaferHandleSafeInv");
            }
            else
            {
                WaferHandleSafeInv.DescriptionOfAssociatedFunction = string.Empty;
            }
            InitializeEventHandlers(assign);
        }

        /// <summary>
        /// If needed subscribes to event handlers to update the status of I/Os of the PLC.
        /// </summary>
        /// <param name="assign"></param>
        private void InitializeEventHandlers(bool assign)
        {
            // Unsubscribing first keeps repeated calls from attaching the handler twice; removing
            // a handler that was never attached has no effect.
            WaferHandleSafeInv.DigitalInputChanged -= WaferHandleSafeInv_DigitalInputChanged;
            if (assign)
            {
                WaferHandleSafeInv.DigitalInputChanged += WaferHandleSafeInv_DigitalInputChanged;
                // Seeds the state from the current input so it is right before the first change
                // event arrives; the input is inverted, so false means safe.
                WaferHandleInPositionSafeForLoader = !WaferHandleSafeInv.Value;

                // Applying vacuum runs on a worker thread so assigning names does not block the
                // caller; exceptions are handled inside because nothing observes this task.
                Task.Run(() =>
                {
                    try
                    {
                        ConfigureForAutomaticOperation(false);
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
                });
            }
        }

        /// <summary>
        ///  Handles I/O status changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaferHandleSafeInv_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            // May run on whatever thread raises the input event; the property change notification
            // is raised on that same thread.
            WaferHandleInPositionSafeForLoader = !e.Value;
        }

        /// <summary>
        /// This wafer table has a non-removable workholder with its own mechanism for vacuum.
        /// In manual mode it gets vacuum from the system so wafers can be loaded manually using the handle.
        /// </summary>
        /// <param name="automaticOperation">true: operate as if mission critical</param>
        public override void ConfigureForAutomaticOperation(bool automaticOperation)
        {
            if (!automaticOperation)
            {
                // Only the manual case applies vacuum; asking for automatic operation leaves the
                // workholder as it is.
                Trace.WriteLine("This system has a non-removable workholder (with its own mechanism for vacuum) that should get vacuum from the system at startup");
                Trace.WriteLine("Apply vacuum to workholder so wafers can be loaded manually as well (using the handle)");
                try
                {
                    // wait is false, so this returns without waiting for the vacuum to build up.
                    HoldWaferToWorkholder(true, false);
                }
                catch (WaferTableException e)
                {
                    // Only WaferTableException is caught here; any other exception reaches the
                    // catch around the Task.Run call above.
                    Utils.HandleException(e);
                }
            }
        }

        /// <summary>
        /// Prepare to release the wafer. Check a few condtions before, do core functionality and finally check a few conditions after.
        /// </summary>
        public override void PrepareToReleaseWafer()
        {
            // Checked before and after the base step because the handle can be moved while the
            // base step is running.
            AssertWaferHandleSafe();

            base.PrepareToReleaseWafer();

            AssertWaferHandleSafe();
        }

        /// <summary>
        /// Checks that the wafer handle is in the safe position, then checks the base conditions
        /// </summary>
        public override void CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition()
        {
            AssertWaferHandleSafe();

            base.CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition();
        }

        /// <summary>
        /// Checks that the wafer handle is in the safe position, then checks the base conditions
        /// </summary>
        public override void CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition()
        {
            AssertWaferHandleSafe();

            base.CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition();
        }

        /// <summary>
        /// Checks that the wafer handle is in the safe position, then checks the base conditions
        /// </summary>
        public override void CheckConditionsForAcceptingAWafer()
        {
            AssertWaferHandleSafe();

            base.CheckConditionsForAcceptingAWafer();
        }

        /// <summary>
        /// Checks that the wafer handle is in a safe position
        /// </summary>
        public override void CheckConditionsForExecuteRecipe()
        {
            AssertWaferHandleSafe();

            base.CheckConditionsForExecuteRecipe();
        }

        /// <summary>
        /// Checks that the wafer handle is in a safe position once the wafer has been removed from the wafer table
        /// </summary>
        public override void WaferHasBeenRemoved()
        {
            // Does not call the base method; the only check after removal here is the handle
            // position.
            AssertWaferHandleSafe();
        }

        /// <summary>
        /// Checks that the wafer handle is in a safe position
        /// </summary>
        public override void CheckConditionsForGiveControlToWaferLoader()
        {
            AssertWaferHandleSafe();

            base.CheckConditionsForGiveControlToWaferLoader();
        }

        /// <summary>
        /// Throws unless the bypass is set or the handle input reads safe; the bypass is tested
        /// first, so a bypassed table never throws here whatever the input shows.
        /// </summary>
        private void AssertWaferHandleSafe()
        {
            if (ByPassWaferPinsWaferHandleSafe)
            {
                return;
            }
            if (WaferHandleInPositionSafeForLoader)
            {
                return;
            }

            // "HU" is the two-letter abbreviation carried by this error; the message tells the
            // operator how to clear it by moving the handle.
            throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation("HU", "The Sigma's handle for manually operation of the work holder is in unsafe position. Move the handle towards you and retry", WaferLoaderRelatedErrors.Woc_WaferTable_HandleNotInSafePosition);
        }

        /// <summary>
        /// Adds the handle bypass to the base list so every active bypass can be shown together.
        /// </summary>
        public override List<string> GetBypasses()
        {
            List<string> bypasses = base.GetBypasses();
            if (ByPassWaferPinsWaferHandleSafe)
            {
                bypasses.Add("ByPassWaferPinsWaferHandleSafe");
            }

            return bypasses;
        }
    }

    /// <summary>
    /// Many mechanical wafer tables may have sensors to check whether the handle is in a safe position or not. Not to operate failsafe is always safe.
    /// </summary>
    public interface IHasWaferHandle
    {
        /// <summary>
        /// False if the handle is in a safe position
        /// </summary>
        IDigitalInput WaferHandleSafeInv { get; }
    }
}
