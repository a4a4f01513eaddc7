/*
 * Drives a single axis through a SigmaTek server by writing numeric codes to a command object and
 * reading back axis status flags. Home and MoveAbs write their commands, then block by polling
 * AxisState until the wanted flag state appears, the deadline passes or the token is cancelled.
 * Status changes keep MustBeHomed current for bindings. A timeout raises a module exception that
 * carries a fixed error category and a numeric error code. A WPF converter scales integer
 * positions by a factor of 1/1000 for display and editing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Data;

using static WELRORA.UtilsManaged45.Utils45;

using SigmaTekObject      = WELRORA.SigmaTek.Base.SigmaTekObject                        ;
using SigmaTekObjectInt   = WELRORA.SigmaTek.Base.SigmaTekObjectInt                     ;
using UtilsManaged        = WELRORA.UtilsManaged.Utils                                  ;
using WELRORAApplicationException = WELRORA.UtilsManaged.WELRORAApplicationException      ;
using FormattingConverterHelper  = WELRORA.UtilsManaged.FormattingConverterHelper       ;

namespace WELRORA.LeadframeIndexerWithSigmatek
{
    public class Control : WELRORA.SigmaTek.Base.SigmaTekServer
    {
        /// <summary>
        /// Connection used for every Write and for the AxisState refresh, kept from the
        /// constructor.
        /// </summary>
        private readonly WELRORA.SigmaTek.Base.SigmaTekBase sigmaTek                                                     ;

        public       SigmaTekObject               Cmd               { get; private set; }
        /// <summary>
        /// Bit flags of the axis. MustBeHomed and every wait loop read its Value.
        /// </summary>
        public       SigmaTekObjectLmcAxisStatus  AxisState         { get; private set; }
        public       SigmaTekObjectInt            ActPos            { get; private set; }
        public       SigmaTekObjectInt            TrackWidth        { get; private set; }
        public       SigmaTekObjectInt            SetSpeedDrive     { get; private set; }
        public       SigmaTekObjectInt            SetAccDrive       { get; private set; }

        /// <summary>
        /// The handler keeps MustBeHomed in step with AxisState from here on. Initialize sets the
        /// starting value.
        /// </summary>
        public Control(WELRORA.SigmaTek.Base.SigmaTekBase sigmaTek)
        {
            this.sigmaTek = sigmaTek;
            AxisState.PropertyChanged += AxisState_PropertyChanged;
        }

        /// <summary>
        /// Each read builds a new manual-control view bound to this instance.
        /// </summary>
        public override  UIElement                  UIElementManualControl { get { return new UserControlControl(sigmaTek, this); } }

        private bool _mustBeHomed;
        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so repeated equal status
        /// updates stay silent.
        /// </summary>
        public         bool MustBeHomed { get => _mustBeHomed; set { if (_mustBeHomed != value) { _mustBeHomed = value; OnPropertyChanged(); } } }

        /// <summary>
        /// True while the IsReferenced bit is clear. For example, a status without that bit makes
        /// MustBeHomed true.
        /// </summary>
        private void AxisState_PropertyChanged(object sender, PropertyChangedEventArgs e) => MustBeHomed = (AxisState.Value & tLmcAxisStatus.IsReferenced) == 0;

        public override void Initialize(WELRORA.SigmaTek.Base.SigmaTekBase sigmaTekBase, string format)
        {
            base.Initialize(sigmaTekBase, format);

            // Sets MustBeHomed from whatever status is already present, in case AxisState does not
            // change again and the handler never runs.
            MustBeHomed = (AxisState.Value & tLmcAxisStatus.IsReferenced) == 0;
        }

        public void Home(CancellationToken cancellationToken)
        {
            // The command codes are sent in this order: 3 first, then 1.
            sigmaTek.Write(Cmd, 3); // Clear
            sigmaTek.Write(Cmd, 1); // Home

            try
            {
                // Blocks for up to 60 s until IsReferenced is set.
                WaitAxisState(tLmcAxisStatus.IsReferenced, true, maxWaitTime: 60, cancellationToken: cancellationToken);
            }
            catch (LeadframeHandlingModuleTimeoutException ex)
            {
                UtilsManaged.Utils.ReportError(ex, showInMessageBox: true);
                System.Diagnostics.Trace.WriteLine($"Assume the workholder has been replaced, for example with a waffle tray. Homing will never finish. Switch off the motor");
                // This is the same code EnableMotor(false) writes, so the motor is switched off
                // before the timeout is passed on.
                sigmaTek.Write(Cmd, 4);
                // Rethrows the original timeout so the caller still sees the failure after the
                // report.
                throw;
            }
        }

        /// <summary>
        /// Reads TrackWidth, the object MoveAbs writes its target to, rather than the measured
        /// ActPos.
        /// </summary>
        internal double GetTrackWidthInInternalUnits() => TrackWidth.Value;

        /// <summary>
        /// Code 3 enables the motor and code 4 disables it. Home and Dispose use the same values.
        /// </summary>
        internal void EnableMotor(bool enable) => sigmaTek.Write(Cmd, (enable ? 3u : 4u));

        internal void MoveAbs(int newPositionInInternalUnits, CancellationToken cancellationToken)
        {
            LogFunctionCall($"{nameof(newPositionInInternalUnits)}: {newPositionInInternalUnits} [I.U.]");
            // The unchecked cast keeps the bit pattern, so a negative target such as -1 is written
            // as 4294967295.
            sigmaTek.Write(TrackWidth, (uint)newPositionInInternalUnits);
            sigmaTek.Write(Cmd, 2); // Move absolute
            // When the target differs from the actual position, InPosition must first clear so a
            // flag left over from the previous stop does not end the wait before the motion.
            if (ActPos.Value != newPositionInInternalUnits)
            {
                WaitAxisState(tLmcAxisStatus.InPosition, false, maxWaitTime: 60, cancellationToken);
            }
            WaitAxisState(tLmcAxisStatus.InPosition, true, maxWaitTime: 60, cancellationToken);
        }

        /// <summary>
        /// Hands every received value to UpdateObject together with the connection from the
        /// constructor.
        /// </summary>
        public override void Parse(string format, string variableName, string objectName, uint value) => UpdateObject(sigmaTek, format, variableName, objectName, value);

        /// <summary>
        /// Refreshes AxisState without its own log line, then logs the refreshed value once through
        /// the given format.
        /// </summary>
        internal void UpdateMustBeHomed(WELRORA.SigmaTek.Base.SigmaTekBase sigmaTekBase, string format)
        {
            AxisState.Update(sigmaTek, logMessage: false);

            sigmaTekBase.LogReceive(String.Format(format, $"'{AxisState.FullName}'", AxisState.ToString()));
        }

        /// <summary>
        /// Polls AxisState about every 0.1 s. The loop only reads the value, so it ends only when
        /// the status is updated from outside. It throws a timeout exception after maxWaitTime
        /// seconds, or OperationCanceledException on cancellation.
        /// </summary>
        private void WaitAxisState(tLmcAxisStatus axisState, bool expectedValue, double maxWaitTime, CancellationToken cancellationToken)
        {
            // If the flag already matches, the call returns at once, even when the token is
            // already cancelled.
            if (AxisState.Value.HasFlag(axisState) == expectedValue)
            {
                return;
            }

            // The deadline is wall-clock time. With 60 s and 0.1 s steps, the loop makes at most
            // about 600 checks.
            var endTime = DateTime.Now + TimeSpan.FromSeconds(maxWaitTime);
            while (AxisState.Value.HasFlag(axisState) != expectedValue)
            {
                if (endTime - DateTime.Now < TimeSpan.FromSeconds(0))
                {
                    throw new LeadframeHandlingModuleTimeoutException(String.Format(CultureInfo.InvariantCulture, "{0}: Timeout while waiting {1:F1} [s] for {2} = {3}", "LeadframeHandlingModuleWithSigmatekImpl", maxWaitTime, axisState.ToString(), expectedValue), ApplicationErrors.TimeoutWhileWaitingForAxisState);
                }

                // Waiting on the token's handle instead of sleeping lets a cancellation wake the
                // loop at once.
                cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.1));
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// The guard flag means a second Dispose sends nothing. The motor is disabled only on an
        /// explicit Dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    EnableMotor(false);
                }
                _disposed = true;
                base.Dispose(disposing);
            }
        }
        private bool _disposed;

        /// <summary>
        /// Wraps the raw status word as a flags enum so that its bits can be tested with HasFlag.
        /// </summary>
        public class SigmaTekObjectLmcAxisStatus : SigmaTekObject
        {
            private tLmcAxisStatus _value;
            public tLmcAxisStatus Value { get => _value; set { if (_value != value) { _value = value; OnPropertyChanged(); } } }

            public SigmaTekObjectLmcAxisStatus() => Type = typeof(tLmcAxisStatus);

            /// <summary>
            /// The raw word is cast straight to the enum. Bits with no named member are kept as
            /// they are.
            /// </summary>
            public override void Update(uint value) => Value = (tLmcAxisStatus)value;
            /// <summary>
            /// Shows the raw word as eight hex digits, for example 10 as 0x0000000A, followed by
            /// the enum's own text.
            /// </summary>
            public override string ToString() => $"0x{(uint)Value:X08} (= {Value})";
        }
    }

    [Serializable()]
    public class LeadframeHandlingModuleException : WELRORAApplicationException
    {
        private const WELRORA.UtilsManaged.ErrorCategory errorCategory = WELRORA.UtilsManaged.ErrorCategory.WELRORA_LeadframeHandlingModuleWithSigmatek;

        public LeadframeHandlingModuleException() : base() { }
        /// <summary>
        /// Every instance gets the same error category. The error enum is stored as its int value.
        /// </summary>
        public LeadframeHandlingModuleException(string message, ApplicationErrors error) : base(message, WELRORA.UtilsManaged.ErrorCategory.WELRORA_LeadframeHandlingModuleWithSigmatek, (int)error) { }
        public LeadframeHandlingModuleException(string message, ApplicationErrors error, Exception inner) : base(message, WELRORA.UtilsManaged.ErrorCategory.WELRORA_LeadframeHandlingModuleWithSigmatek, (int)error, inner) { }
        protected LeadframeHandlingModuleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Deriving from the module exception lets handlers for the base type also catch timeouts.
    /// </summary>
    [Serializable()]
    public class LeadframeHandlingModuleTimeoutException : LeadframeHandlingModuleException
    {
        public LeadframeHandlingModuleTimeoutException(string message, ApplicationErrors error) : base(message, error) { }
    }

    [ValueConversion(typeof(int), typeof(string))]
    public class FormattingConverterInternalUnitsToMillimeters : IValueConverter
    {
        private const double factor = 1.0 / 1000; // This factor is for converting mm to internal units. According to Sigmatek internal unit is 1 μm for SD122E stepper motor

        /// <summary>
        /// A null value yields Binding.DoNothing, so the target keeps its current text. Any other
        /// value must be a boxed int.
        /// </summary>
        public object Convert        ( object   value, Type targetType, object        parameter, CultureInfo culture) => value == null ? Binding.DoNothing : FormattingConverterHelper.Convert    ((double)(int)value, targetType, parameter as string, culture, factor);
        /// <summary>
        /// Math.Round uses banker's rounding, so a parsed 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public object ConvertBack    ( object   value, Type targetType, object        parameter, CultureInfo culture) =>                  (int)Math.Round(FormattingConverterHelper.ConvertBack(value as string, targetType, parameter as string, culture, factor));
    }
}
