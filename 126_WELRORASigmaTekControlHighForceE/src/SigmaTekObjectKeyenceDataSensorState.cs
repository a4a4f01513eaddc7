/*
 * Holds the Keyence sensor output word read from the PLC. When the EnableKeyence setting is on,
 * each update reports whether the high-active output flag is set, so the handler receives every
 * update, repeats included, while PropertyChanged fires only on change.
 */
namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using WELRORA.SigmaTek.Base;

    /// <summary>
    /// Contains and updates current keyence-extended sensor-output-state.
    /// </summary>
    public class SigmaTekObjectKeyenceDataSensorState : SigmaTekObject
    {
        private readonly IKeyenceDataEventHandler keyenceDataEventHandler;

        private KeyenceOutputs _value;

        public KeyenceOutputs Value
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

        public SigmaTekObjectKeyenceDataSensorState(in IKeyenceDataEventHandler keyenceDataEventHandler)
        {
            this.keyenceDataEventHandler = keyenceDataEventHandler;
            Type = typeof(KeyenceOutputs);
        }

        public override void Update(uint nData)
        {
            Value = (KeyenceOutputs)nData;

            // With the setting off, Value is still updated for display but no event reaches the
            // handler.
            if (Properties.Settings.Default.EnableKeyence)
            {
                keyenceDataEventHandler?.HandleEventOutputHighSet(Value.HasFlag(KeyenceOutputs.KeyenceOutputsHighActive));
            }
        }

        public override string ToString()
        {
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }
}
