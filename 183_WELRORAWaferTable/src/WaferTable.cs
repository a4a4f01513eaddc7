using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferTable.Properties;

namespace WELRORA.WaferTable
{
    /// <summary>
    /// Base of the wafer tables (MarkI): the manual control on top of the table's I/O and sequences.
    /// </summary>
    public abstract class WaferTable : WaferTableCore
    {
        public abstract UIElement UIElementManualControl { get; }
    }

    /// <summary>
    /// The wafer table without its WPF control: the 12" workholder with its vacuum, the wafer
    /// lifting pins with their vacuum, and the checks a wafer loader needs. The program wires the
    /// pins by function name ("&lt;TypeName&gt;.&lt;Function&gt;") through SetDigitalInputs and
    /// SetDigitalOutputs. Inputs ending in "Inv" are active low: VacuumDetect1Inv true means no
    /// vacuum. One vacuum sensor (vacuum 1) sees the vacuum of the workholder and of the lifting pins.
    /// </summary>
    public abstract class WaferTableCore : SimpleINotifyPropertyChangedImplementation, IWaferTable,
                                       IDigitalInputConsumer, IDigitalIOPortConsumer, IIOPortConsumer, IInputConsumer,
                                       IDigitalOutputConsumer, IOutputConsumer
    {
        /// <summary>
        /// Seconds to wait for the vacuum sensor and for the lifting pins to reach their end position.
        /// </summary>
        private const double MaxWaitTimeVacuum = 2.0;
        private const double MaxWaitTimePins = 10.0;
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(0.1);

        private static readonly string[] InputNames = { "VacuumDetect1Inv", "VacuumDetect2Inv", "WaferLiftingPinsDownInv", "WaferLiftingPinsUpInv", "WaferDetect12Inch" };
        private static readonly string[] OutputNames = { "VacuumChuck12Inch", "VacuumWaferLiftingPins", "MoveWaferLiftingPinsUp" };

        private IWaferTableHost _vacuumDetectSwitchActionProvider;
        private bool _vacuum1Detected;
        private bool _vacuum2Detected;
        private bool _waferPinsUp;
        private bool _waferPinsDown;
        private bool _wafer12InchOnWorkholder;

        public event EventHandler IOStatusChanged;

        public virtual string Name => "Wafer table";

        public string TypeName => GetType().Name;

        #region I/O

        public IDigitalInput VacuumDetect1Inv { get; private set; }
        public IDigitalInput VacuumDetect2Inv { get; private set; }
        public IDigitalInput WaferLiftingPinsDownInv { get; private set; }
        public IDigitalInput WaferLiftingPinsUpInv { get; private set; }
        public IDigitalInput WaferDetect12Inch { get; private set; }

        public IDigitalOutput VacuumChuck12Inch { get; private set; }
        public IDigitalOutput VacuumWaferLiftingPins { get; private set; }
        public IDigitalOutput MoveWaferLiftingPinsUp { get; private set; }

        public bool Vacuum1Detected { get => _vacuum1Detected; private set => SetIOState(ref _vacuum1Detected, value); }
        public bool Vacuum2Detected { get => _vacuum2Detected; private set => SetIOState(ref _vacuum2Detected, value); }
        public bool WaferPinsUp { get => _waferPinsUp; private set => SetIOState(ref _waferPinsUp, value); }
        public bool WaferPinsDown { get => _waferPinsDown; private set => SetIOState(ref _waferPinsDown, value); }
        public bool Wafer12InchOnWorkholder { get => _wafer12InchOnWorkholder; private set => SetIOState(ref _wafer12InchOnWorkholder, value); }

        /// <summary>
        /// With the wafer detect bypassed this always reports a wafer, whatever the sensor reads.
        /// </summary>
        public virtual bool AnyWaferOnWorkholder => BypassAnyWaferOnWorkholder || Wafer12InchOnWorkholder;

        #endregion

        #region Settings

        public virtual bool BypassAnyWaferOnWorkholder => ByPass12InchWaferDetectedOnWorkholder;
        public bool ByPass12InchWaferDetectedOnWorkholder => Settings.Default.ByPass12InchWaferDetectedOnWorkholder;
        public bool ByPassVacuum1Detection => Settings.Default.ByPassVacuum1Detection;
        public bool SkipVacuumDetectionLiftingPins => Settings.Default.SkipVacuumDetectionLiftingPins;
        public bool CleanWaferTableBeforeLoad => Settings.Default.CleanWaferTableBeforeLoad;
        /// <summary>
        /// True when the workholder vacuum valve is active low.
        /// </summary>
        public bool VacuumOutputInverted => Settings.Default.VacuumOutputInverted;

        #endregion

        #region IDigitalInputConsumer, IDigitalOutputConsumer

        /// <summary>
        /// Lists the base functions only; a derived table adds its own.
        /// </summary>
        public virtual IEnumerable<string> GetAssociatedFunctions()
        {
            var functions = new List<string>();
            foreach (string name in InputNames) functions.Add(TypeName + "." + name);
            foreach (string name in OutputNames) functions.Add(TypeName + "." + name);
            return functions;
        }

        public virtual IList<string> GetNamesOfInputs()
        {
            return new List<string>(InputNames);
        }

        public IList<string> GetNamesOfOutputs()
        {
            return new List<string>(OutputNames);
        }

        public virtual void ClearDigitalInputs()
        {
            foreach (IDigitalInput pin in new[] { VacuumDetect1Inv, VacuumDetect2Inv, WaferLiftingPinsDownInv, WaferLiftingPinsUpInv, WaferDetect12Inch })
            {
                if (pin != null) pin.DigitalInputChanged -= Input_DigitalInputChanged;
            }
        }

        public void SetDigitalInputs(IList<IDigitalInput> pins)
        {
            // Unhooking first keeps a repeated call from subscribing twice.
            ClearDigitalInputs();
            foreach (IDigitalInput pin in pins)
            {
                SetDigitalInput(pin);
            }
        }

        /// <summary>
        /// An unknown function is reported, not thrown, so the other pins are still assigned. The
        /// state is seeded from the pin at once, as the change event only reports later changes.
        /// </summary>
        public virtual void SetDigitalInput(IDigitalInput pin)
        {
            switch (pin.Function)
            {
                case nameof(VacuumDetect1Inv): VacuumDetect1Inv = pin; break;
                case nameof(VacuumDetect2Inv): VacuumDetect2Inv = pin; break;
                case nameof(WaferLiftingPinsDownInv): WaferLiftingPinsDownInv = pin; break;
                case nameof(WaferLiftingPinsUpInv): WaferLiftingPinsUpInv = pin; break;
                case nameof(WaferDetect12Inch): WaferDetect12Inch = pin; break;
                default:
                    Utils.ReportError(new WaferTableException("Function '" + pin.Function + "' unknown in '" + TypeName + "'", ApplicationErrors.ConfigurationErrorDigitalIO));
                    return;
            }
            pin.DigitalInputChanged += Input_DigitalInputChanged;
            UpdateIOState(pin.Function, pin.Value);
        }

        public void SetDigitalOutputs(IList<IDigitalOutput> pins)
        {
            foreach (IDigitalOutput pin in pins)
            {
                switch (pin.Function)
                {
                    case nameof(VacuumChuck12Inch): VacuumChuck12Inch = pin; break;
                    case nameof(VacuumWaferLiftingPins): VacuumWaferLiftingPins = pin; break;
                    case nameof(MoveWaferLiftingPinsUp): MoveWaferLiftingPinsUp = pin; break;
                    default:
                        Utils.ReportError(new WaferTableException("Function '" + pin.Function + "' unknown in '" + TypeName + "'", ApplicationErrors.ConfigurationErrorDigitalIO));
                        break;
                }
            }
        }

        /// <summary>
        /// A raw write: no wait and no check.
        /// </summary>
        public void ExecuteOutputFunction(string function, bool value)
        {
            GetOutput(function).Write(value);
        }

        private void Input_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
        {
            // The pin raising the change carries its own function.
            if (sender is IDigitalInput pin)
            {
                UpdateIOState(pin.Function, e.Value);
            }
        }

        private void UpdateIOState(string function, bool value)
        {
            switch (function)
            {
                case nameof(VacuumDetect1Inv): Vacuum1Detected = !value; break;
                case nameof(VacuumDetect2Inv): Vacuum2Detected = !value; break;
                case nameof(WaferLiftingPinsDownInv): WaferPinsDown = !value; break;
                case nameof(WaferLiftingPinsUpInv): WaferPinsUp = !value; break;
                case nameof(WaferDetect12Inch): Wafer12InchOnWorkholder = value; break;
            }
        }

        private void SetIOState(ref bool field, bool value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if (field == value) return;
            field = value;
            LogReceive($"{name,-24} = {value}");
            OnPropertyChanged(name);
            OnIOStatusChanged();
        }

        protected void OnIOStatusChanged()
        {
            IOStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private IDigitalOutput GetOutput(string function)
        {
            IDigitalOutput pin;
            switch (function)
            {
                case nameof(VacuumChuck12Inch): pin = VacuumChuck12Inch; break;
                case nameof(VacuumWaferLiftingPins): pin = VacuumWaferLiftingPins; break;
                case nameof(MoveWaferLiftingPinsUp): pin = MoveWaferLiftingPinsUp; break;
                default: throw new WaferTableException("Function '" + function + "' unknown in '" + TypeName + "'", ApplicationErrors.ConfigurationErrorDigitalIO);
            }
            return pin ?? throw new WaferTableException("Wafer table has been configured but its IO '" + function + "' has not been assigned properly (do you need to configure an IO extension?)", ApplicationErrors.ConfigurationErrorDigitalIO);
        }

        #endregion

        #region Vacuum and pins

        public void RegisterVacuumDetectSwitchActionProvider(IWaferTableHost vacuumDetectSwitchActionProvider)
        {
            _vacuumDetectSwitchActionProvider = vacuumDetectSwitchActionProvider;
        }

        /// <summary>
        /// Vacuum on the workholder. With check, holding waits for the vacuum sensor; releasing never
        /// waits, as the pins may still hold vacuum on the same sensor.
        /// </summary>
        public virtual void HoldWaferToWorkholder(bool hold = true, bool check = true, CancellationToken cancellationToken = default)
        {
            LogSend($"{nameof(HoldWaferToWorkholder)}(hold: {hold}, check: {check})");
            Hold12InchWaferToWorkholder(hold);
            if (hold && check)
            {
                WaitVacuum1("workholder", cancellationToken);
            }
            GuaranteeVacuum();
        }

        public void Hold12InchWaferToWorkholder(bool hold)
        {
            LogSend($"{nameof(Hold12InchWaferToWorkholder)}(hold: {hold})");
            GetOutput(nameof(VacuumChuck12Inch)).Write(hold);
        }

        /// <summary>
        /// Vacuum on the lifting pins; the check is skipped when SkipVacuumDetectionLiftingPins is set.
        /// </summary>
        public virtual void HoldWaferToPins(bool hold = true, bool check = true, CancellationToken cancellationToken = default)
        {
            LogSend($"{nameof(HoldWaferToPins)}(hold: {hold}, check: {check})");
            GetOutput(nameof(VacuumWaferLiftingPins)).Write(hold);
            if (hold && check && !SkipVacuumDetectionLiftingPins)
            {
                WaitVacuum1("wafer lifting pins", cancellationToken);
            }
            GuaranteeVacuum();
        }

        public void EjectWaferPins(bool eject = true, bool check = true, CancellationToken cancellationToken = default)
        {
            EjectWaferPins(eject, check, false, false, cancellationToken);
        }

        /// <summary>
        /// Moves the lifting pins up (eject) or down; with check it waits for the end position.
        /// isAsync returns at once and moves on a background task that handles its own failure;
        /// quiet reports no progress while waiting (the duration test reports its own).
        /// </summary>
        public void EjectWaferPins(bool eject, bool check, bool isAsync, bool quiet, CancellationToken cancellationToken)
        {
            LogSend($"{nameof(EjectWaferPins)}(eject: {eject}, check: {check}, isAsync: {isAsync})");
            if (isAsync)
            {
                Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask(this, "Move wafer lifting pins", nameof(EjectWaferPins));
                    try
                    {
                        EjectWaferPins(eject, check, false, quiet, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        Utils.HandleException(e);
                    }
                });
                return;
            }
            GetOutput(nameof(MoveWaferLiftingPinsUp)).Write(eject);
            if (check)
            {
                WaitPins(eject, quiet, cancellationToken);
            }
        }

        /// <summary>
        /// The pins take the wafer over from the workholder (vacuum on the pins, workholder vented)
        /// and, with liftWafer, lift it for the loader.
        /// </summary>
        public virtual void PrepareToReleaseWafer(bool liftWafer, CancellationToken cancellationToken = default)
        {
            LogSend($"{nameof(PrepareToReleaseWafer)}(liftWafer: {liftWafer})");
            HoldWaferToPins(true, false, cancellationToken);
            HoldWaferToWorkholder(false, false, cancellationToken);
            if (liftWafer)
            {
                EjectWaferPins(true, true, cancellationToken);
            }
        }

        /// <summary>
        /// Nothing to switch in the base table; tables with their own vacuum mechanism override this.
        /// </summary>
        public virtual void ConfigureForAutomaticOperation(bool automaticOperation)
        {
        }

        /// <summary>
        /// The base table has no position sensors to verify.
        /// </summary>
        public virtual void PerformLoadpositionVerification()
        {
        }

        /// <summary>
        /// Arms the host's abort of motions on a lost vacuum while any vacuum holds the wafer.
        /// </summary>
        private void GuaranteeVacuum()
        {
            bool anyVacuumOn = (VacuumChuck12Inch?.Value ?? false) || (VacuumWaferLiftingPins?.Value ?? false);
            _vacuumDetectSwitchActionProvider?.EnableAbortOnVacuumDetectFailure(anyVacuumOn);
        }

        private void WaitVacuum1(string holder, CancellationToken cancellationToken)
        {
            if (ByPassVacuum1Detection)
            {
                return;
            }
            DateTime timeLimit = DateTime.Now + TimeSpan.FromSeconds(MaxWaitTimeVacuum);
            while (!Vacuum1Detected)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (DateTime.Now > timeLimit)
                {
                    throw new TimeoutWaitingForVacuum1Exception(string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0} [s] for vacuum on the {1}", MaxWaitTimeVacuum, holder));
                }
                Thread.Sleep(PollInterval);
            }
        }

        private void WaitPins(bool up, bool quiet, CancellationToken cancellationToken)
        {
            string endState = up ? "wafer lifting pins up" : "wafer lifting pins down";
            DateTime timeLimit = DateTime.Now + TimeSpan.FromSeconds(MaxWaitTimePins);
            while (up ? !WaferPinsUp : !WaferPinsDown)
            {
                cancellationToken.ThrowIfCancellationRequested();
                TimeSpan timeLeft = timeLimit - DateTime.Now;
                if (timeLeft < TimeSpan.Zero)
                {
                    throw new TimeoutWhileMovingPinsUpException(string.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0} [s] for {1} detection", MaxWaitTimePins, endState),
                                                                up ? ApplicationErrors.TimeoutWhileMovingPinsUp : ApplicationErrors.TimeoutWhileMovingPinsDown);
                }
                if (!quiet)
                {
                    Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "Waiting max {0,4:F1} [s] for {1}", timeLeft.TotalSeconds, endState));
                }
                Thread.Sleep(PollInterval);
            }
            if (!quiet)
            {
                Utils.ReportProgress(endState);
            }
        }

        #endregion

        #region Conditions for the wafer loader

        public virtual void CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition(CancellationToken cancellationToken = default)
        {
            AssertWaferPinsDown();
        }

        public virtual void CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition()
        {
            AssertNoWaferOnWorkholder(SubstrateLoadingErrors.DetectedWaferOnTable);
        }

        public virtual void CheckConditionsForAcceptingAWafer()
        {
            AssertWaferPinsDown();
            AssertNoWaferOnWorkholder(SubstrateLoadingErrors.DetectedWaferOnTable);
        }

        public virtual void CheckConditionsForGiveControlToWaferLoader(bool ignoreWaferPresent)
        {
            AssertWaferPinsDown();
            if (!ignoreWaferPresent)
            {
                AssertNoWaferOnWorkholder(SubstrateLoadingErrors.CannotGiveControlToWaferLoader);
            }
        }

        /// <summary>
        /// Before the unload sequence (which may clean the wafer) the pins must be down.
        /// </summary>
        public virtual void PreCheckConditionsForUnloadingAWafer()
        {
            AssertWaferPinsDown();
        }

        /// <summary>
        /// The loader may take the wafer only when the workholder no longer holds it.
        /// </summary>
        public virtual void CheckConditionsForUnloadingAWafer()
        {
            if (VacuumChuck12Inch?.Value ?? false)
            {
                throw new WaferTableException("The workholder still holds the wafer with vacuum", ApplicationErrors.WorkholderVacuumStillOn);
            }
        }

        public virtual void CheckConditionsForExecuteRecipe()
        {
            AssertWaferPinsDown();
            if (!AnyWaferOnWorkholder)
            {
                throw new WaferLoaderRelatedException("No wafer detected on the workholder", SubstrateLoadingErrors.NoSubstratePresent);
            }
        }

        public virtual void WaferHasBeenRemoved()
        {
            AssertNoWaferOnWorkholder(SubstrateLoadingErrors.DetectedWaferOnTable);
        }

        private void AssertWaferPinsDown()
        {
            if (!WaferPinsDown)
            {
                throw new WaferTableException("The wafer lifting pins are not down", ApplicationErrors.WaferPinsNotDown);
            }
        }

        /// <summary>
        /// Bypassing the wafer detect skips this check.
        /// </summary>
        private void AssertNoWaferOnWorkholder(SubstrateLoadingErrors error)
        {
            if (!BypassAnyWaferOnWorkholder && Wafer12InchOnWorkholder)
            {
                throw new WaferLoaderRelatedException("A wafer is detected on the workholder", error);
            }
        }

        #endregion

        protected static void LogSend(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " > WaferTable." + msg);
        }

        protected static void LogReceive(string msg)
        {
            Trace.WriteLine(Utils.Timestamp + " < WaferTable." + msg);
        }
    }
}
