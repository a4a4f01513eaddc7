/*
 * Decodes the PLC's axis state word into a flags value and three booleans. Update stores the raw
 * word, then derives power, referencing and in-position from its bits. Each setter raises
 * PropertyChanged only when its value changes. The power and referencing setters also notify the
 * servo controller handler, so the handler sees transitions rather than every update.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System;
    using System.ComponentModel;

    using WELRORA.SigmaTek.Base;
    using WELRORA.UtilsManaged;

    /// <summary>
    /// Servocontroller extended objects.
    /// Parameter declaration, see
    /// ServoChip: servosim_pl.tex (PLC), section 3.2, p. 145, Tabelle 3.2-14
    /// </summary>
    public class SigmaTekObjectControlAxisState : SigmaTekObject
    {
        private readonly IServoControllerEventHandler servoControllerEventHandler;

        private AxisStateType _value;

        private bool _isPoweredOn;
        private bool _isReferenced;
        private bool _isInPosition;

        /// <summary>
        /// Gets or sets the current axis state.
        /// </summary>
        public AxisStateType Value
        {
            get
            {
                return _value;
            }

            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public bool IsPoweredOn
        {
            get
            {
                return _isPoweredOn;
            }

            private set
            {
                if (_isPoweredOn != value)
                {
                    _isPoweredOn = value;
                    OnPropertyChanged(nameof(IsPoweredOn));
                    // Like the other setters, this handler call allows a null handler.
                    this.servoControllerEventHandler?.OnServoControllerAxisPoweredOn(value);
                }
            }
        }

        public bool IsReferenced
        {
            get
            {
                return _isReferenced;
            }

            private set
            {
                if (_isReferenced != value)
                {
                    _isReferenced = value;
                    OnPropertyChanged(nameof(IsReferenced));
                    this.servoControllerEventHandler?.OnServoControllerIsReferenced(value);
                }
            }
        }

        public bool IsInPosition
        {
            get
            {
                return _isInPosition;
            }

            private set
            {
                if (_isInPosition != value)
                {
                    _isInPosition = value;
                    // In-position changes reach only PropertyChanged listeners; no handler call is
                    // made.
                    OnPropertyChanged(nameof(IsInPosition));
                }
            }
        }

        public SigmaTekObjectControlAxisState(in IServoControllerEventHandler servoControllerEventHandler)
        {
            this.servoControllerEventHandler = servoControllerEventHandler;
            Type = typeof(AxisStateType);
        }

        public override void Update(uint nData)
        {
            // Value is assigned first because the three flags are read back from it. Example:
            // nData 0x5 sets IsPoweredOn and IsInPosition and clears IsReferenced. Bits outside
            // the three defined flags stay in Value but affect none of the booleans.
            Value = (AxisStateType)nData;
            IsPoweredOn = Value.HasFlag(AxisStateType.PowerOn);
            IsReferenced = Value.HasFlag(AxisStateType.IsReferenced);
            IsInPosition = Value.HasFlag(AxisStateType.InPosition);
        }

        public override string ToString()
        {
            // Prints the word as eight hex digits followed by the flag names, e.g. 0x00000003 (=
            // PowerOn, IsReferenced).
            return $"0x{(uint)Value:X08} (= {Value})";
        }

        /// <summary>
        /// Type of axis state flags.
        /// </summary>
        [TypeConverterAttribute(typeof(CustomEnumTypeConverter<AxisStateType>))]
        [Flags]
        public enum AxisStateType : uint
        {
            [Description("Power on")]
            PowerOn = 0x00000001,

            [Description("Is referenced")]
            IsReferenced = 0x00000002,

            [Description("Is on target position")]
            InPosition = 0x00000004
        }
    }
}
