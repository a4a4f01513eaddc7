/*
 * Wraps the controller's system alarm, output and input words as typed SigmaTek objects. Each
 * Update casts the raw uint to its flags enum, and each Value setter raises PropertyChanged only
 * when the value changes. The three differ in what else happens on an update: alarms are traced
 * only on a change, outputs and inputs are traced on every update, and inputs are also forwarded
 * to an optional change handler.
 */
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.SigmaTek.Base;



namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public class SigmaTekObjectSystemAlarms : SigmaTekObject
    {

        private tSystemAlarms _value = tSystemAlarms.NoAlarm;

        public tSystemAlarms Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    // The trace sits inside the change check, so repeated identical alarm words
                    // produce no log line.
                    Trace.WriteLine($"SystemAlarms = {Value}");
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public SigmaTekObjectSystemAlarms()
        {
            Type = typeof(tSystemAlarms);
        }

        public override void Update(uint uiData)
        {
            Value = (tSystemAlarms)uiData;
        }

        /// <summary>
        /// 0x%08X (= %s)
        /// 
        /// Returns the SigmaTek data type in a human readable form.
        /// </summary>
        public override string ToString()
        {
            // The raw value is printed as eight zero-padded hex digits, followed by the enum's
            // text; for example, 0x10 appears as 0x00000010.
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }

    public class SigmaTekObjectSystemOutputs : SigmaTekObject
    {
        private tSystemOutputs _value = tSystemOutputs.None;

        public tSystemOutputs Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public SigmaTekObjectSystemOutputs()
        {
            Type = typeof(tSystemOutputs);
        }

        public override void Update(uint value)
        {
            Value = (tSystemOutputs)value;
            // Traced on every update, even when the outputs did not change.
            Trace.WriteLine($"{this.GetType().Name} {"tSystemOutputs"}: 0x{(uint)value:X08} {Value}");
        }

        /// <summary>
        /// 0x%08X (= %s)
        /// 
        /// Returns the SigmaTek data type in a human readable form.
        /// </summary>
        public override string ToString()
        {
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }

    public class SigmaTekObjectSystemInputs : SigmaTekObject
    {
        /// <summary>
        /// Optional; it is set only through the second constructor.
        /// </summary>
        private readonly ISystemInputsOrOutputsChangedEventHandler systemInputsChangedEventHandler;
        private tSystemInputs _value = tSystemInputs.None;

        public tSystemInputs Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Without a handler, updates only store and trace the value.
        /// </summary>
        public SigmaTekObjectSystemInputs()
        {
            Type = typeof(tSystemInputs);
        }

        public SigmaTekObjectSystemInputs(ISystemInputsOrOutputsChangedEventHandler systemInputsChangedEventHandler)
            : this()
        {
            this.systemInputsChangedEventHandler = systemInputsChangedEventHandler;
        }

        public override void Update(uint value)
        {
            Value = (tSystemInputs)value;
            Trace.WriteLine($"{this.GetType().Name} {"tSystemInputs"}: 0x{(uint)value:X08} {Value}");

            // The handler is called on every update, changed or not, and is skipped when the
            // instance was built without one.
            systemInputsChangedEventHandler?.HandleSystemInputsChanged(Value);
        }

        /// <summary>
        /// 0x%08X (= %s)
        /// 
        /// Returns the SigmaTek data type in a human readable form.
        /// </summary>
        public override string ToString()
        {
            return $"0x{(uint)Value:X08} (= {Value})";
        }
    }

}
